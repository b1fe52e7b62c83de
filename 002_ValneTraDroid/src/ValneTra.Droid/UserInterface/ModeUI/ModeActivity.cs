/*
 * Shows and changes one tracker's operating mode through three switch rows (live, geofence,
 * alarm), a refresh button and a status line. OnCreate reads the tracker id from the launching
 * intent, builds the views, hides rows that do not apply, then shows the stored mode. OnResume
 * first refreshes the tracker through the shared Facade and then redraws. Each switch handler
 * sends the new mode through SetModeAsync, which redraws only after success. ShowMode re-reads the
 * tracker and starts a 30-second refresh timer while an update is still waiting, stopping it
 * otherwise.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using ValneTra;
using ValneTra.BusinessLayer;
using ValneTra.Tools;
using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.GeofenceUI;
using ValneTra.Droid.UserInterface.MiscUI;
using ValneTra.Droid.UserInterface.InfoUI;

namespace ValneTra.Droid.UserInterface.ModeUI
{
	[Activity(Label = "ModeActivity", Theme = "@style/AppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ModeActivity : AppCompatActivity
	{
		/// <summary>
		/// Replaced with a fresh copy from the Facade on every ShowMode, so only its Id is relied
		/// on to stay the same for the activity's lifetime.
		/// </summary>
		private Tracker tracker;
		private Facade facade;

		private ExtendedSwitch swLive;
		private ExtendedSwitch swGeofence;
		private ExtendedSwitch swAlarm;
		private TextView lblInfo;
		private TextView lblUpdate;

		/// <summary>
		/// Non-null only while periodic updating runs; StartPeriodicUpdating and
		/// StopPeriodicUpdating keep at most one instance alive.
		/// </summary>
		private Timer timer;

		public ModeActivity ()
		{
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.ModeLayout);

			facade = Facade.Instance;

			// A missing extra yields -1, which is still passed to GetTracker; InitNavigationBar
			// reads tracker.Name right after, so the lookup must return a tracker.
			var trackerId = this.Intent.GetIntExtra ("trackerId", -1);
			tracker = facade.GetTracker (trackerId);

			// Order matters: InitRows assigns the switch and label fields that ShowMode writes to,
			// and HideRows needs tracker already loaded.
			InitNavigationBar ();
			InitToolbar ();
			InitRows ();
			HideRows ();

			ShowMode ();
		}

		/// <summary>
		/// The refresh is awaited before ShowMode so the switches reflect server state, not the
		/// copy loaded in OnCreate. ShowMode is therefore called twice on first launch, once from
		/// OnCreate and once here.
		/// </summary>
		protected async override void OnResume ()
		{
			base.OnResume ();

			await UpdateTrackerAsync ();
			ShowMode ();
		}
		private void InitNavigationBar ()
		{
			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
			SetSupportActionBar (toolbar);

			var btnBack = toolbar.FindViewById<Button> (Resource.Id.btnBack);
			btnBack.Text = tracker.Name;
			// Each label loads its font from the app assets, Oswald-Light for row titles and
			// Oswald-Regular for headers and descriptions.
			btnBack.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
			btnBack.Click += BtnBack_Click;

			var lblName = toolbar.FindViewById<TextView> (Resource.Id.lblName);
			lblName.Text = this.Resources.GetText (Resource.String.Mode);
			lblName.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
		}
		private void InitToolbar ()
		{
			var btnUpdate = FindViewById<ImageButton> (Resource.Id.btnUpdate);
			btnUpdate.Click += BtnUpdate_Click;

			lblUpdate = FindViewById<TextView> (Resource.Id.lblUpdate);
			lblUpdate.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			lblUpdate.Text = this.Resources.GetText (Resource.String.Updating);

			var btnInfo = FindViewById<ImageButton> (Resource.Id.btnInfo);
			btnInfo.Click += BtnInfo_Click;
		}
		private void InitRows ()
		{
			var lblModeGroup = FindViewById<TextView> (Resource.Id.lblModeGroup);
			lblModeGroup.Text = this.Resources.GetText (Resource.String.ModeGroup);
			lblModeGroup.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");

			var rowLive = FindViewById<RelativeLayout> (Resource.Id.rowLive);
			// Tapping anywhere on the row flips the switch's Checked state. The lambda reads
			// swLive when clicked, so it works even though swLive is assigned just below.
			rowLive.Click += ((sender, e) => {
				swLive.Checked = !swLive.Checked;
			});
			swLive = FindViewById<ExtendedSwitch> (Resource.Id.swLive);
			swLive.SilentableCheckedChange += SwLive_CheckedChange;

			var lblLive = FindViewById<TextView> (Resource.Id.lblLive);
			lblLive.Text = this.Resources.GetText (Resource.String.Live);
			lblLive.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

			var lblLiveDesc = FindViewById<TextView> (Resource.Id.lblLiveDesc);
			lblLiveDesc.Text = this.Resources.GetText (Resource.String.Description);
			lblLiveDesc.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");

			var rowGeofence = FindViewById<RelativeLayout> (Resource.Id.rowGeofence);
			rowGeofence.Click += ((sender, e) => {
				swGeofence.Checked = !swGeofence.Checked;
			});
			swGeofence = FindViewById<ExtendedSwitch> (Resource.Id.swGeofence);
			swGeofence.SilentableCheckedChange += SwGeofence_CheckedChange;

			var rowGeofenceSelector = FindViewById<RelativeLayout> (Resource.Id.rowGeofenceSelector);
			rowGeofenceSelector.Click += RowGeofenceSelector_Click;

			var lblGeofenceDesc = FindViewById<TextView> (Resource.Id.lblGeofenceDesc);
			lblGeofenceDesc.Text = this.Resources.GetText (Resource.String.Description);
			lblGeofenceDesc.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");

			var lblGeofence = FindViewById<TextView> (Resource.Id.lblGeofence);
			lblGeofence.Text = this.Resources.GetText (Resource.String.Geofence);
			lblGeofence.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

			var lblGeofenceSelectorDesc = FindViewById<TextView> (Resource.Id.lblGeofenceSelectorDesc);
			lblGeofenceSelectorDesc.Text = this.Resources.GetText (Resource.String.GeofenceSelectorDescription);
			lblGeofenceSelectorDesc.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");

			var rowAlarm = FindViewById<RelativeLayout> (Resource.Id.rowAlarm);
			rowAlarm.Click += ((sender, e) => {
				swAlarm.Checked = !swAlarm.Checked;
			});
			swAlarm = FindViewById<ExtendedSwitch> (Resource.Id.swAlarm);
			swAlarm.SilentableCheckedChange += SwAlarm_CheckedChange;

			var lblAlarm = FindViewById<TextView> (Resource.Id.lblAlarm);
			lblAlarm.Text = this.Resources.GetText (Resource.String.Alarm);
			lblAlarm.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

			lblInfo = FindViewById<TextView> (Resource.Id.lblInfo);
		}
		/// <summary>
		/// Lite edition hides only the geofence group. A Dummy tracker hides every mode row, so the
		/// page then shows only the toolbar and info text.
		/// </summary>
		private void HideRows ()
		{
			if (facade.AppEdition == AppEdition.Lite) {
				var rowGeofence = FindViewById<RelativeLayout> (Resource.Id.rowGeofenceGroup);
				rowGeofence.Visibility = ViewStates.Gone;
			}
			if (tracker.Type == TrackerType.Dummy) {
				var rowGroup = FindViewById<RelativeLayout> (Resource.Id.rowGroup);
				rowGroup.Visibility = ViewStates.Gone;
				var rowLive = FindViewById<RelativeLayout> (Resource.Id.rowLiveGroup);
				rowLive.Visibility = ViewStates.Gone;
				var rowGeofence = FindViewById<RelativeLayout> (Resource.Id.rowGeofenceGroup);
				rowGeofence.Visibility = ViewStates.Gone;
				var rowGeofenceSelector = FindViewById<RelativeLayout> (Resource.Id.rowGeofenceSelector);
				rowGeofenceSelector.Visibility = ViewStates.Gone;
				var rowAlarm = FindViewById<RelativeLayout> (Resource.Id.rowAlarmGroup);
				rowAlarm.Visibility = ViewStates.Gone;
			}
		}
		/// <summary>
		/// Shows "Updating" while the Facade refreshes this tracker on a thread-pool task, then
		/// sets the label from the stored device update time. Only InternetUnavailableException is
		/// caught; the label is still recomputed afterwards.
		/// </summary>
		private async Task UpdateTrackerAsync ()
		{
			lblUpdate.Text = this.Resources.GetText (Resource.String.Updating);
			try {
				await Task.Run (async () => await facade.UpdateTrackerAsync (tracker.Id, false));
			} catch (ServiceAccessLayer.InternetUnavailableException) {
				Alerts.ShowInternetUnavailableAlert ();
			}
			var update = facade.GetTrackersOnDeviceUpdateTime ();
			// A missing time, or one more than 24 hours old, shows the plain Update prompt. For
			// example, an update 25 hours ago gives "Update", while one 2 hours ago gives the
			// LastUpdate text plus its short time.
			if (!update.HasValue || update.Value < DateTime.Now.AddHours (-24)) {
				lblUpdate.Text = this.Resources.GetText (Resource.String.Update);
			} else {
				lblUpdate.Text = this.Resources.GetText (Resource.String.LastUpdate) + " " + DateTimeTool.GetShortTimePattern (update.Value);
			}
		}
		/// <summary>
		/// Uses SilentlySetChecked rather than Checked when mirroring the stored mode onto the
		/// switches.
		/// </summary>
		private void ShowMode ()
		{
			tracker = facade.GetTracker (tracker.Id);
			// Geofence mode leaves all three switches unchecked, the same as Sleep. A mode not
			// listed here leaves the switches as they were.
			switch (tracker.Mode) {
			case TrackerMode.Sleep:
				swLive.SilentlySetChecked (false);
				swGeofence.SilentlySetChecked (false);
				swAlarm.SilentlySetChecked (false);
				break;
			case TrackerMode.Live:
				swLive.SilentlySetChecked (true);
				swGeofence.SilentlySetChecked (false);
				swAlarm.SilentlySetChecked (false);
				break;
			case TrackerMode.Geofence:
				swLive.SilentlySetChecked (false);
				swGeofence.SilentlySetChecked (false);
				swAlarm.SilentlySetChecked (false);
				break;
			case TrackerMode.Alarm:
				swLive.SilentlySetChecked (false);
				swGeofence.SilentlySetChecked (false);
				swAlarm.SilentlySetChecked (true);
				break;
			}
			// Polling runs only while the mode is not Sleep and the tracker reports UpdateWaiting.
			// Each timer tick calls ShowMode again, so polling stops by itself once the update
			// arrives or the mode becomes Sleep.
			if (tracker.Mode == TrackerMode.Sleep) {
				lblInfo.Text = string.Empty;
				StopPeriodicUpdating ();
			} else if (tracker.UpdateWaiting) {
				lblInfo.Text = this.Resources.GetText (Resource.String.TrackerUpdateWaiting);
				StartPeriodicUpdating ();
			} else {
				lblInfo.Text = this.Resources.GetText (Resource.String.TrackerUpdateUpToDate);
				StopPeriodicUpdating ();
			}
			System.Console.WriteLine ("tracker.UpdateWaiting: " + tracker.UpdateWaiting);
		}
		/// <summary>
		/// Stopping first keeps repeated calls from stacking timers. The first tick comes 30
		/// seconds after start, then every 30 seconds.
		/// </summary>
		private void StartPeriodicUpdating ()
		{
			StopPeriodicUpdating ();
			System.Console.WriteLine ("StartPeriodicUpdating");
			// System.Threading.Timer fires on a thread-pool thread, so the refresh and redraw are
			// marshalled onto the UI thread, where the views may be touched.
			timer = new Timer ((object state) => {
				RunOnUiThread (async () => {
					System.Console.WriteLine ("Periodic updating...");
					await UpdateTrackerAsync ();
					ShowMode ();
				});
			}, null, 30 * 1000, 30 * 1000);
		}
		/// <summary>
		/// Safe to call when no timer exists. Clearing the field lets StartPeriodicUpdating and
		/// later calls see that nothing runs.
		/// </summary>
		private void StopPeriodicUpdating ()
		{
			System.Console.WriteLine ("StopPeriodicUpdating");
			if (timer != null) {
				timer.Dispose ();
				timer = null;
			}
		}
		/// <summary>
		/// ShowMode runs only after the mode call succeeds. On no internet, the alert is shown and
		/// the switch keeps whatever state the user gave it until the next ShowMode.
		/// </summary>
		private async Task SetModeAsync (TrackerMode mode)
		{
			try {
				await facade.SetTrackerModeAsync (tracker.Id, mode);
				ShowMode ();
			} catch (ServiceAccessLayer.InternetUnavailableException) {
				ValneTra.Droid.UserInterface.AlertsUI.Alerts.ShowInternetUnavailableAlert ();
			}
		}

		/// <summary>
		/// Checked selects Live and unchecked selects Sleep, so switching live off puts the tracker
		/// to sleep rather than into another mode.
		/// </summary>
		private async void SwLive_CheckedChange (object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
		{
			if (swLive.Checked) {
				await SetModeAsync (TrackerMode.Live);
			} else {
				await SetModeAsync (TrackerMode.Sleep);
			}
		}
		/// <summary>
		/// Turning the switch on never sends a mode. It is reset at once and an alert is shown,
		/// while turning it off sends Sleep.
		/// </summary>
		private async void SwGeofence_CheckedChange (object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
		{
			if (swGeofence.Checked) {
				swGeofence.SilentlySetChecked (false);
				Alerts.ShowCanNotActivateGeofenceInLiteEditionAlert ();
			} else {
				await SetModeAsync (TrackerMode.Sleep);
			}
		}
		private async void SwAlarm_CheckedChange (object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
		{
			if (swAlarm.Checked) {
				await SetModeAsync (TrackerMode.Alarm);
			} else {
				await SetModeAsync (TrackerMode.Sleep);
			}
		}

		/// <summary>
		/// Polling is stopped before leaving. OnResume refreshes again and restarts it if needed
		/// when the user returns.
		/// </summary>
		private void RowGeofenceSelector_Click (object sender, EventArgs e)
		{
			StopPeriodicUpdating ();
			Intent intent = new Intent (this, typeof(GeofenceActivity));
			intent.PutExtra ("trackerId", tracker.Id);
			this.StartActivity (intent);
		}

		private async void BtnUpdate_Click (object sender, EventArgs e)
		{
			await UpdateTrackerAsync ();
			ShowMode ();
		}
		private void BtnInfo_Click (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(InfoActivity));
			// InfoActivity receives this page's title for its back label, together with the mode
			// info title and text.
			intent.PutExtra ("previousTitle", this.GetString (Resource.String.Mode));
			intent.PutExtra ("title", this.GetString (Resource.String.InfoMode));
			intent.PutExtra ("text", this.GetString (Resource.String.InfoModeText));
			this.StartActivity (intent);
		}
		private void BtnBack_Click (object sender, EventArgs e)
		{
			// The back button in the toolbar behaves like the system back key.
			OnBackPressed ();
		}
	}
}
