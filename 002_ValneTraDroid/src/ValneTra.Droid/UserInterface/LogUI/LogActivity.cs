/*
 * Shows one tracker's logged positions for a single calendar day, with buttons that step the day
 * back or forward. OnCreate builds the toolbar and day bar and shows the positions the facade
 * already holds. OnResume then refreshes the positions from the service off the UI thread and
 * redraws. Every redraw goes through ShowPositions, which turns the selected day into UTC bounds
 * and asks the facade for both the count and the list.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.App;

using ValneTra.BusinessLayer;
using ValneTra.ServiceAccessLayer;
using ValneTra.Tools;
using ValneTra.Droid.UserInterface.AlertsUI;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ValneTra.Droid.UserInterface.LogUI
{
    [Activity(Label = "LogActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LogActivity : AppCompatActivity
    {
        private Tracker tracker;
        private Facade facade;
        /// <summary>
        /// Only its date matters: ShowPositions derives the day's bounds from it, and the day
        /// buttons move it by whole days.
        /// </summary>
        private DateTime day = DateTime.Now;

        private TextView lblDay;
        private TextView lblCount;
        private ListView lstPositions;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LogLayout);

            facade = Facade.Instance;
            // A missing trackerId extra gives -1.
            tracker = facade.GetTracker(Intent.GetIntExtra("trackerId", -1));

            InitNavigationBar();
            // Must run before ShowPositions, which writes into the labels and list that InitDayBar
            // looks up.
            InitDayBar();
            ShowPositions();
        }

        protected override async void OnResume()
        {
            base.OnResume();

            // The positions shown by OnCreate stay visible while this refresh runs. The list is
            // rebuilt once the refresh ends or the no-internet alert has been shown.
            await UpdatePositionsAsync();
            ShowPositions();
        }

        private void InitNavigationBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var navigationBarLeftBtn = toolbar.FindViewById<Button>(Resource.Id.navigationBar_leftButton);
            navigationBarLeftBtn.Text = tracker.Name;
            navigationBarLeftBtn.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            navigationBarLeftBtn.Click += BtnBack_Click;

            TextView navigationBarTitle = toolbar.FindViewById<TextView>(Resource.Id.navigationBar_title);
            navigationBarTitle.Text = GetString(Resource.String.log);
            navigationBarTitle.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
        }

        private void InitDayBar()
        {
            Button btnPreviousDay = FindViewById<Button>(Resource.Id.btnPreviousDay);
            btnPreviousDay.Click += BtnPreviousDay_Click;

            Button btnNextDay = FindViewById<Button>(Resource.Id.btnNextDay);
            btnNextDay.Click += BtnNextDay_Click;

            lblDay = FindViewById<TextView>(Resource.Id.lblDay);
            lblDay.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");

            lblCount = FindViewById<TextView>(Resource.Id.lblCount);
            lblCount.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");

            lstPositions = FindViewById<ListView>(Resource.Id.lstPositions);
        }

        private async Task UpdatePositionsAsync()
        {
            try
            {
                // Task.Run keeps the network work off the UI thread; only
                // InternetUnavailableException is caught here.
                await Task.Run(async () => await facade.UpdatePositionsAsync(tracker.Id));
            }
            catch (InternetUnavailableException)
            {
                Alerts.ShowInternetUnavailableAlert();
            }
        }

        private void ShowPositions()
        {
            // The day's bounds are converted to UTC for the query, and the adapter turns each
            // timestamp back with ToLocalTime.
            DateTime startDate = DateTimeTool.GetStartOfDay(day).ToUniversalTime();
            DateTime endDate = DateTimeTool.GetEndOfDay(day).ToUniversalTime();

            lblDay.Text = DateTimeTool.GetShortDatePattern(day);
            lblCount.Text = GetString(Resource.String.logPositionCount, facade.GetPositionCount(tracker.Id, startDate, endDate));
            // Each redraw builds a new adapter, which replaces the whole list.
            lstPositions.Adapter = new LogListAdaptor(this, facade.GetPositions(tracker.Id, startDate, endDate));
        }

        private void BtnPreviousDay_Click(object sender, EventArgs e)
        {
            // Two taps back from now show the calendar day 48 hours earlier, whatever the time of
            // day.
            day = day.AddDays(-1);
            ShowPositions();
        }

        private void BtnNextDay_Click(object sender, EventArgs e)
        {
            day = day.AddDays(1);
            ShowPositions();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }
    }
}
