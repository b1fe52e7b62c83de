/*
 * Shows one tracker, picked by the "trackerId" intent extra, with rows for its log, mode and
 * status. Each row opens the matching activity with the same id. The info button opens
 * InfoActivity, and the back button closes this screen. Rows are hidden depending on the app
 * edition and on the tracker's subscription. OnCreate must set the content view before any
 * FindViewById and must load the tracker before InitNavigationBar, which reads its name.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;

using ValneTra.Droid.UserInterface.LogUI;
using ValneTra.Droid.UserInterface.InfoUI;
using ValneTra.BusinessLayer;
using ValneTra.Droid.UserInterface.ModeUI;
using ValneTra.Droid.UserInterface.StatusUI;

using Android.Support.V7.App;

namespace ValneTra.Droid.UserInterface.TrackerUI
{
	[Activity (Label = "TrackerActivity",Theme = "@style/AppTheme",ScreenOrientation = ScreenOrientation.Portrait)]			
    public class TrackerActivity : AppCompatActivity
    {
        /// <summary>
        /// The tracker is loaded once in OnCreate and read by every click handler to forward its
        /// Id.
        /// </summary>
        private Tracker tracker;
        private Facade facade;
		
		public TrackerActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);	
        
			SetContentView (Resource.Layout.Tracker);

            facade = Facade.Instance;
            // The value -1 is used when the extra is absent.
            int trackerId = Intent.GetIntExtra ("trackerId", -1);
            this.tracker = Facade.Instance.GetTracker (trackerId);

            InitNavigationBar ();
            InitToolbar ();
            InitRows ();

            HideRows ();
        }

        private void InitNavigationBar()
        {
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbarNavigationBar);
            // The layout's toolbar becomes the support action bar, and its custom back button and
            // title are filled in below.
            SetSupportActionBar (toolbar);

            Button btnBack = toolbar.FindViewById<Button> (Resource.Id.btnBack);
            // The back label names the screen that Back returns to.
            btnBack.Text = "Tracker list";
            btnBack.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
            btnBack.Click += BtnBack_Click;

            TextView title = toolbar.FindViewById<TextView> (Resource.Id.tvwToolbarTitle);
            title.Text = tracker.Name;
            title.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
        }

        private void InitToolbar()
        {
    		ImageButton btnInfo = FindViewById<ImageButton> (Resource.Id.btnInfo);
    		btnInfo.Click += BtnInfo_Click;
        }

        private void InitRows()
        {
            RelativeLayout rowLog = FindViewById<RelativeLayout> (Resource.Id.rowLog);
            rowLog.Click += RowLog_Click;

            TextView tvwLogTitle = FindViewById<TextView> (Resource.Id.tvwLogRowLabel);
            tvwLogTitle.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

            RelativeLayout rowMode = FindViewById<RelativeLayout> (Resource.Id.rowMode);
            rowMode.Click += RowMode_Click;

            TextView textMode = FindViewById<TextView> (Resource.Id.textMode);
            textMode.Typeface = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Light.ttf");

            RelativeLayout rowStatus = this.FindViewById<RelativeLayout> (Resource.Id.rowStatus);
            rowStatus.Click += RowStatus_Click;

            // The id is used as it is spelled in the layout resources.
            TextView textStatus = this.FindViewById<TextView> (Resource.Id.rwoStatusLabel);
            textStatus.Typeface = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Light.ttf");
        }

        /// <summary>
        /// Both checks run independently, and either one can hide the log row. For example, a Lite
        /// edition with a subscribed tracker hides only the log row. A tracker without a
        /// subscription loses both log and mode. The status row is never hidden here. Gone also
        /// removes a row's space from the layout.
        /// </summary>
        private void HideRows()
        {
            //Community edition
            if(this.facade.AppEdition == AppEdition.Lite)
            {
                RelativeLayout rowLog = FindViewById<RelativeLayout> (Resource.Id.rowLog);
                rowLog.Visibility = ViewStates.Gone;
            }

            //Subscription
            if(!tracker.GetHasSubscription())
            {
                RelativeLayout rowLog = FindViewById<RelativeLayout> (Resource.Id.rowLog);
                rowLog.Visibility = ViewStates.Gone;

                RelativeLayout rowMode = FindViewById<RelativeLayout> (Resource.Id.rowMode);
                rowMode.Visibility = ViewStates.Gone;
            }
        }

        private void RowLog_Click(object sender, EventArgs e)
        {
            // Each row handler passes the tracker id under the same key the target activity reads.
            Intent myIntent = new Intent (this, typeof (LogActivity));
            myIntent.PutExtra ("trackerId", tracker.Id);
            this.StartActivity (myIntent);
        }

        private void RowMode_Click(object sender, EventArgs e)
        {
            Intent myIntent = new Intent (this, typeof (ModeActivity));
            myIntent.PutExtra ("trackerId", tracker.Id);
            this.StartActivity (myIntent);
        }

        private void RowStatus_Click(object sender, EventArgs e)
        {
            Intent myIntent = new Intent (this, typeof (StatusActivity));
            myIntent.PutExtra ("trackerId", tracker.Id);
            this.StartActivity (myIntent);
        }

		private void BtnInfo_Click (object sender, EventArgs e)
		{
			Intent myIntent = new Intent (this, typeof (InfoActivity));
            // The tracker name is passed as previousTitle, as the list screen does with its own
            // title.
            myIntent.PutExtra("previousTitle", this.tracker.Name);
			myIntent.PutExtra ("title", GetString (Resource.String.info));
			myIntent.PutExtra ("text", GetString (Resource.String.infoTracker));
			this.StartActivity (myIntent);
		}

        private void BtnBack_Click (object sender, EventArgs e)
        {
            // This reuses the system Back behaviour, which by default finishes this activity and
            // returns to the list.
            OnBackPressed ();
        }
	}
}
