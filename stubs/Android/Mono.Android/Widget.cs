// Stand-in for Mono.Android's Android.Widget: views that keep their text, checked state and adapter;
// a list or spinner shows its adapter's rows by calling GetView.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class Space : View
    {
        public Space(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        internal string Hint { get; private set; }

        public Typeface Typeface { get; set; }

        public float TextSize { get; set; }

        internal Color TextColor { get; private set; }

        public void SetText(int resid)
        {
            this.Text = this.Context.Resources.GetText(resid);
        }

        public void SetHint(int resid)
        {
            this.Hint = this.Context.Resources.GetText(resid);
        }

        public void SetTextColor(Color color)
        {
            this.TextColor = color;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                if (this.isChecked == value)
                    return;
                this.isChecked = value;
                if (this.CheckedChange != null)
                    this.CheckedChange(this, new CheckedChangeEventArgs(value));
            }
        }

        public override bool PerformClick()
        {
            this.Checked = !this.Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                this.IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable)
        {
            this.Drawable = drawable;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : IListAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        private readonly int resource;
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.Context = context;
            this.resource = textViewResourceId;
            this.objects = objects;
        }

        public Context Context { get; private set; }

        public int Count
        {
            get { return this.objects.Count; }
        }

        public T GetItem(int position)
        {
            return this.objects[position];
        }

        public long GetItemId(int position)
        {
            return position;
        }

        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            return this.CreateView(position, convertView);
        }

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return this.CreateView(position, convertView);
        }

        private View CreateView(int position, View convertView)
        {
            var view = (TextView)(convertView ?? LayoutInflater.From(this.Context).Inflate(this.resource, null));
            view.Text = Convert.ToString(this.objects[position]);
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        private readonly List<View> rows = new List<View>();
        private IListAdapter adapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        internal IListAdapter RowAdapter
        {
            get
            {
                return this.adapter;
            }
            set
            {
                this.adapter = value;
                this.rows.Clear();
            }
        }

        /// <summary>The rows as the adapter gives them now (a row's view is handed back to GetView for reuse).</summary>
        internal IList<View> Rows
        {
            get
            {
                if (this.adapter == null)
                    return new View[0];
                for (int i = 0; i < this.adapter.Count; i++)
                {
                    var row = this.adapter.GetView(i, i < this.rows.Count ? this.rows[i] : null, this);
                    if (i < this.rows.Count)
                        this.rows[i] = row;
                    else
                        this.rows.Add(row);
                }
                if (this.rows.Count > this.adapter.Count)
                    this.rows.RemoveRange(this.adapter.Count, this.rows.Count - this.adapter.Count);
                return this.rows;
            }
        }

        public class ItemClickEventArgs : ItemSelectedEventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Parent and view are dropped here, while Xamarin's ItemSelectedEventArgs also keeps
            /// them as Parent and View; only Position and Id can be read back.
            /// </summary>
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Position = position;
                this.Id = id;
            }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get { return this.RowAdapter; }
            set { this.RowAdapter = value; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal event Action<ListView, View, int, long> ItemClicked;

        internal void PerformItemClick(int position)
        {
            var row = this.Rows[position];
            if (this.ItemClicked != null)
                this.ItemClicked(this, row, position, this.Adapter.GetItemId(position));
            if (this.ItemClick != null)
                this.ItemClick(this, new ItemClickEventArgs(this, row, position, this.Adapter.GetItemId(position)));
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal int SelectedItemPosition { get; private set; }

        /// <summary>Setting the adapter selects its first item, as a spinner's first layout does.</summary>
        public ISpinnerAdapter Adapter
        {
            get
            {
                return (ISpinnerAdapter)this.RowAdapter;
            }
            set
            {
                this.RowAdapter = value;
                if (value != null && value.Count > 0)
                    Host.Post(() => this.SetSelection(0));
            }
        }

        /// <summary>
        /// The handler is raised on every call, even when the position is already selected, unlike
        /// Android, whose spinner reports a selection only when it changes.
        /// </summary>
        public void SetSelection(int position)
        {
            this.SelectedItemPosition = position;
            if (this.ItemSelected != null)
                this.ItemSelected(this, new ItemSelectedEventArgs(this, this.Rows[position], position, this.Adapter.GetItemId(position)));
        }
    }
}
