/*
 * Shows one tracker's status fields: serial number, battery level, last connection, mode, and
 * subscription and warranty end dates. OnCreate finds the tracker from the intent's trackerId and
 * shows what the facade holds. OnResume asks the service to update that tracker off the UI thread,
 * fetches it again from the facade and redraws. ShowStatus writes every field through ShowValue,
 * which also sets the font.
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

namespace ValneTra.Droid.UserInterface.StatusUI
{
    [Activity(Label = "StatusActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StatusActivity : AppCompatActivity
    {
        private Tracker tracker;
        private Facade facade;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.StatusLayout);

            facade = Facade.Instance;
            // A missing trackerId extra gives -1.
            tracker = facade.GetTracker(Intent.GetIntExtra("trackerId", -1));

            InitNavigationBar();
            ShowStatus();
        }

        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                // Task.Run keeps the network call off the UI thread. Only
                // InternetUnavailableException is caught, and after its alert the values the
                // facade already holds are still shown.
                await Task.Run(async () => await facade.UpdateTrackerAsync(tracker.Id, false));
            }
            catch (InternetUnavailableException)
            {
                Alerts.ShowInternetUnavailableAlert();
            }
            // The tracker is fetched again so that ShowStatus reads what the facade holds after
            // the update, not the object taken in OnCreate.
            tracker = facade.GetTracker(tracker.Id);
            ShowStatus();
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
            navigationBarTitle.Text = GetString(Resource.String.trackerStatus);
            navigationBarTitle.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
        }

        private void ShowStatus()
        {
            ShowValue(Resource.Id.tvwSerialNumber, tracker.SerialNumber);
            ShowValue(Resource.Id.tvwBatteryLevel, tracker.GetBatteryLevel());
            // Each nullable date falls back to the unknown string. The last connection shows date
            // and time, while the two end dates show only the date, all in local time.
            ShowValue(Resource.Id.tvwLastConnected, tracker.LastConnected.HasValue ? DateTimeTool.GetGeneralDateTimePattern(tracker.LastConnected.Value.ToLocalTime()) : GetString(Resource.String.unknown));
            ShowValue(Resource.Id.tvwMode, tracker.Mode.ToString());
            ShowValue(Resource.Id.tvwSubscriptionEnd, tracker.SubscriptionEndDate.HasValue ? DateTimeTool.GetShortDatePattern(tracker.SubscriptionEndDate.Value.ToLocalTime()) : GetString(Resource.String.unknown));
            ShowValue(Resource.Id.tvwWarrantyEnd, tracker.WarrantyEndDate.HasValue ? DateTimeTool.GetShortDatePattern(tracker.WarrantyEndDate.Value.ToLocalTime()) : GetString(Resource.String.unknown));
        }

        /// <summary>
        /// Looks up the view by id on each call, so the same helper serves every status field in
        /// the layout.
        /// </summary>
        private void ShowValue(int id, string value)
        {
            TextView textView = FindViewById<TextView>(id);
            textView.Text = value;
            textView.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }
    }
}
