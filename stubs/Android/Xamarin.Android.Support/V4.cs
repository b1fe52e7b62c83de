// Stand-in for Xamarin.Android.Support.v4: support fragments, list fragments and fragment transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        private readonly FragmentManager supportFragmentManager;

        public FragmentActivity()
        {
            this.supportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager
        {
            get { return this.supportFragmentManager; }
        }

        /// <summary>Destroys the activity's fragments with it, as Android does.</summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (var fragment in this.supportFragmentManager.Fragments)
                fragment.OnDestroy();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;

        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this.activity);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private Action operation;

        internal FragmentTransaction(FragmentActivity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Only the last Replace of a transaction runs, since each call overwrites the pending
        /// operation, and replaced fragments stay undestroyed in the manager's list; Android runs
        /// every operation and removes the replaced fragments.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            this.operation = () =>
            {
                var container = (ViewGroup)this.activity.FindViewById(containerViewId);
                container.RemoveAllViews();
                fragment.Perform(this.activity, container);
            };
            return this;
        }

        /// <summary>Runs the transaction on the UI thread after the current work, as Android does.</summary>
        public int Commit()
        {
            Host.Post(this.operation);
            // Always 0, unlike Android, which returns a negative number for a transaction not
            // added to the back stack.
            return 0;
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; private set; }

        public View View { get; private set; }

        public Context Context
        {
            get { return this.Activity; }
        }

        public Resources Resources
        {
            get { return this.Activity.Resources; }
        }

        public string GetString(int resId)
        {
            return this.Activity.GetString(resId);
        }

        public void StartActivity(Intent intent)
        {
            this.Activity.StartActivity(intent);
        }

        internal virtual void Perform(FragmentActivity activity, ViewGroup container)
        {
            this.Activity = activity;
            activity.SupportFragmentManager.Fragments.Add(this);
            this.OnCreate(null);
            this.View = this.OnCreateView(LayoutInflater.From(activity), container, null);
            if (this.View != null)
                container.AddView(this.View);
            this.OnViewCreated(this.View);
            this.OnActivityCreated(null);
        }

        internal virtual void OnViewCreated(View view)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class ListFragment : Fragment
    {
        private IListAdapter adapter;
        private ListView listView;

        public IListAdapter ListAdapter
        {
            get
            {
                return this.adapter;
            }
            set
            {
                this.adapter = value;
                if (this.listView != null)
                    this.listView.Adapter = value;
            }
        }

        /// <summary>The fragment's list is the view with the id @android:id/list.</summary>
        internal override void OnViewCreated(View view)
        {
            // A subclass must build the view here, unlike Android's ListFragment, which supplies a
            // default list layout; with a null view this line throws.
            this.listView = (ListView)view.FindViewById(LayoutInflater.ListId);
            this.listView.Adapter = this.adapter;
            this.listView.ItemClicked += (list, row, position, id) => this.OnListItemClick(list, row, position, id);
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }
    }
}
