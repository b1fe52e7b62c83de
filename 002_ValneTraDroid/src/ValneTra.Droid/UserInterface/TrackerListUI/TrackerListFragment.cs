/*
 * Shows the current user's mail and the trackers from the shared Facade as a list. Tapping a
 * tracker opens TrackerActivity with that tracker's id, and the info button opens InfoActivity.
 * Logging out clears the session and the push token, shows the login screen and finishes the host
 * activity. OnActivityCreated runs after the view is inflated, which the Init and Show helpers
 * need because they search this.View. It then subscribes to TrackersUpdated, so each update
 * rebuilds the adapter through ShowTrackers. OnDestroy removes that subscription.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;

using ValneTra.BusinessLayer;
using ValneTra.Droid.UserInterface.TrackerUI;
using ValneTra.Droid.UserInterface.InfoUI;

namespace ValneTra.Droid.UserInterface.TrackerListUI
{
	public class TrackerListFragment : Android.Support.V4.App.ListFragment
	{
		private Facade facade;

		public TrackerListFragment ()
		{
		}

        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The Facade is cached here for the lifecycle methods and event handlers that follow.
            this.facade = Facade.Instance;
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // With a null root, the layout_ attributes on the layout's root element are ignored,
            // and the fragment machinery attaches the view itself.
            return inflater.Inflate(Resource.Layout.TrackerList, null);
        }

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);
            // The layout is set up before the first data load, and the subscription comes last, so
            // later updates simply reload the list.
            InitTitle ();
            InitToolbar ();
            InitTrackerList ();

            ShowUser ();
            ShowTrackers ();

            facade.TrackersUpdated += facade_TrackersUpdated;
        }

        public override void OnDestroy ()
        {
            base.OnDestroy ();
            // This undoes the subscription from OnActivityCreated. Without it, the singleton's
            // event would keep this fragment alive and keep calling it after it is destroyed.
            facade.TrackersUpdated -= facade_TrackersUpdated;
        }

        public override void OnListItemClick (ListView listView, View view, int position, long id)
        {
            // The cast depends on ShowTrackers having installed a TrackerListListAdaptor, the only
            // adapter this fragment sets.
            Tracker item = ((TrackerListListAdaptor)this.ListAdapter).GetItem(position);
            ShowTrackerView (item);
        }

        private void InitTitle()
        {
            TextView title = this.View.FindViewById<TextView>(Resource.Id.tvwToolbarTitle);
            title.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            title.Text = Resources.GetText(Resource.String.timeMachine);

            TextView mailLabel = this.View.FindViewById<TextView>(Resource.Id.tvwMail);
            mailLabel.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
        }

        private void InitToolbar()
		{
			TextView tvwLogOut = this.View.FindViewById<TextView> (Resource.Id.tvwBtnLogOut);
			tvwLogOut.Typeface = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			tvwLogOut.Click += BtnLogOut_Click;

			ImageButton btnInfo = this.View.FindViewById<ImageButton> (Resource.Id.btnInfo);
			btnInfo.Click += BtnInfo_Click;
		}

		private void InitTrackerList ()
		{
			TextView trackers = this.View.FindViewById<TextView> (Resource.Id.tvwTrackers);
			trackers.Typeface = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Light.ttf");
            trackers.Text = Resources.GetText(Resource.String.trackerList);
		}

		private void ShowUser()
		{
			User user = Facade.Instance.GetCurrentUser ();

			TextView tvwMail = this.View.FindViewById<TextView> (Resource.Id.tvwMail);
			tvwMail.Text = user.Mail;
		}

        private void ShowTrackers()
        {
            // Activity is null while the fragment is detached, which can happen when an update
            // event arrives late.
            if(this.Activity == null)
            {
                return;
            }

            // The trackers are fetched on the calling thread, and only the adapter swap is posted
            // to the UI thread. Update events may be raised off it, and list views must only be
            // touched on the UI thread.
            IList<Tracker> items = facade.GetTrackers();        
            this.Activity.RunOnUiThread(() => {
                ListAdapter = new TrackerListListAdaptor(Activity, items);
            });
        }

		private void LogOut ()
		{
			facade.LogOut ();
            MainApp.Instance.ResetPushToken();
		}

		private void ShowLogInScreen ()
		{
           MainApp.Instance.ShowLogin();
		}

        private void ShowTrackerView (Tracker tracker)
        {
            Intent myIntent = new Intent (this.Context, typeof (TrackerActivity));
            myIntent.PutExtra("trackerId",tracker.Id);
            this.StartActivity (myIntent);
        }

		/// <summary>
		/// The activity is finished after the login screen is shown, so Back cannot return to the
		/// list of a logged-out user.
		/// </summary>
		private void BtnLogOut_Click (object sender, EventArgs e)
		{
			LogOut ();
			ShowLogInScreen ();
			this.Activity.Finish ();
		}

		private void BtnInfo_Click (object sender, EventArgs e)
		{
			Intent myIntent = new Intent (this.Activity, typeof (InfoActivity));
            // This screen's title is passed as previousTitle, as TrackerActivity does with the
            // tracker name.
            myIntent.PutExtra("previousTitle", GetString(Resource.String.timeMachine));
			myIntent.PutExtra ("title", GetString (Resource.String.info));
            myIntent.PutExtra ("text", GetString (Resource.String.infoTrackerList));
			this.StartActivity (myIntent);
		}

        protected void facade_TrackersUpdated (object sender, EventArgs e)
        {
            ShowTrackers ();
        }
	}
}
