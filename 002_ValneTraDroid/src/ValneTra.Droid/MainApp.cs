/*
 * Android application object that prepares shared app state when the process starts and offers
 * helpers that activities call later. On creation it registers an activity lifecycle handler,
 * copies the edition into the Facade singleton and gives it a SQLite connection, then starts the
 * token registration service only for the Normal edition with Play Services present. The static
 * instance and the Activity property are shared state: the push, login and map helpers use
 * Activity to show dialogs and start screens, so it must be assigned before they run. Saving a
 * push token compares the new and old registration tokens kept in shared preferences, so an
 * unchanged token is not sent twice.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValneTra.BusinessLayer;
using SQLite;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Threading.Tasks;
using Android.Gms.Common;
using ValneTra.Droid.UserInterface;
using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.MapUI;
using ValneTra.Droid.UserInterface.NotificationsUI;
using ValneTra.Droid.UserInterface.LoginUI;
using ValneTra.Droid.UserInterface.MiscUI;
using Android.Preferences;
using Android;
using ValneTra.Droid.Gcm;

namespace ValneTra.Droid
{
	[Application]
	public class MainApp : Application
	{
		/// <summary>
		/// Fixed at Lite here. SetAppEdition copies it into Facade, but MaybeShowBuyValnetraAlert
		/// reads this field directly.
		/// </summary>
		AppEdition appEdition = AppEdition.Lite;

		/// <summary>
		/// Both constructors assign it, so Instance returns the last constructed application
		/// object. It is null before Android creates one.
		/// </summary>
		static MainApp instance;
		ISharedPreferences sharedPref;

		public MainApp ()
		{
			instance = this;
			sharedPref = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
		}

		/// <summary>
		/// Runtime constructor for wrapping an existing Java object. It sets up the same state as
		/// the default constructor.
		/// </summary>
		public MainApp (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
			instance = this;
			sharedPref = PreferenceManager.GetDefaultSharedPreferences (ApplicationContext);
		}
			
		/// <summary>
		/// Current activity, used as the context for dialogs, RunOnUiThread and StartActivity. It
		/// is null until something assigns it, and only MaybeShowLoginAsync tests it before use.
		/// </summary>
		public Activity Activity {
			get;
			set;
		}

		public static MainApp Instance {
			get {
				return instance;
			}
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
		}

		public override void OnCreate ()
		{
			base.OnCreate ();

			RegisterActivityLifecycleCallbacks (new ActivityLifecycleHandler ());
		
			// The edition must reach Facade before the check below reads
			// Facade.Instance.AppEdition.
			SetAppEdition ();
			InitAndInjectSqliteConnection ();

			// the app does not really start here, it should not be a good point to make initial requests,
			// because the app might also be opened by the OS if the app or another part of it wants to 
			// use a not definied Context, for example if a texbox was clicked (keyboard presented)

			if (Facade.Instance.AppEdition == AppEdition.Normal && IsPlayServicesAvailable ()) {
				// Only the Normal edition with Play Services reaches this point; Lite never starts
				// the registration service.
				Intent intent = new Intent (this, typeof(RegistrationIntentService));
				this.StartService (intent);
			}
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
		}

		public override void OnTerminate ()
		{
			base.OnTerminate ();
		}

		private void SetAppEdition ()
		{
			Facade.Instance.AppEdition = appEdition;
		}


		private void SetServer (string user, string pass)
		{
			Facade.Instance.SetServer (user, pass);
		}


		/// <summary>
		/// Opens or creates the database file in the personal folder and injects the connection
		/// into Facade. In sqlite-net, the true argument stores DateTime values as ticks.
		/// </summary>
		private void InitAndInjectSqliteConnection ()
		{
			var sqliteFilename = "valnetraDB.db3";
			string documentsPath = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var path = System.IO.Path.Combine (documentsPath, sqliteFilename);

			var sqliteConnection = new SQLiteConnection (path, true);
			Facade.Instance.SetSqliteConnection (sqliteConnection);
		}


		/// <summary>
		/// Returns true only for ConnectionResult.Success. Any other code logs either the
		/// resolvable error string or an unsupported message and returns false, without offering
		/// the user a resolution dialog.
		/// </summary>
		public bool IsPlayServicesAvailable ()
		{
			GoogleApiAvailability googleApiAvailability = GoogleApiAvailability.Instance;
			int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable (this);

			if (resultCode != ConnectionResult.Success) {
				if (googleApiAvailability.IsUserResolvableError (resultCode)) {
					Console.WriteLine (googleApiAvailability.GetErrorString (resultCode));
				} else {
					Console.WriteLine ("Sorry, this device is not supported");
				}

				return false;
			} else {
				Console.WriteLine ("Google Play Services is available.");

				return true;
			}
		}


		/// <summary>
		/// Returns false when no user is logged in, when there is no new token, when the new token
		/// equals the old one, or when the backend result is negative. Example: new "B" and old "A"
		/// are saved, then old becomes "B", so a second call returns false.
		/// </summary>
		public async Task<bool> SavePushToken ()
		{
			Console.WriteLine ("Saving push token...");

			User user = Facade.Instance.GetCurrentUser ();

			if (user == null) {
				Console.WriteLine ("User not logged in. Push token can not be saved.");

				return false;
			}

			string newToken = sharedPref.GetString ("NewRegistrationToken", null);

			if (newToken == null) {
				Console.WriteLine ("No new registration token. Push token can not be saved.");

				return false;
			}

			string oldToken = sharedPref.GetString ("OldRegistrationToken", null);

			if (oldToken != null && oldToken.Equals (newToken)) {
				Console.WriteLine ("Old registration token equals new registration token. Push token will not be saved.");

				return false;
			}

			PushToken pushToken = new PushToken ();
			pushToken.UserId = user.Id;
			pushToken.DeviceType = DeviceType.Android;
			pushToken.Value = newToken;

			int result = await Facade.Instance.SavePushTokenAsync (pushToken);

			if (result < 0) {
				Console.WriteLine ("Push token could not be saved.");

				return false;
			}

			// Recording the token only after a successful save leaves the old value unchanged on
			// failure, so the next call sends it again.
			sharedPref.Edit ().PutString ("OldRegistrationToken", newToken).Commit ();

			Console.WriteLine ("Push token saved. Value: " + pushToken.Value);

			return true;
		}

		/// <summary>
		/// With the old token removed, the next SavePushToken sends the current new token even if
		/// it did not change.
		/// </summary>
		public void ResetPushToken ()
		{
			sharedPref.Edit ().Remove ("OldRegistrationToken").Commit ();
		}

		/// <summary>
		/// Does nothing for the Lite edition or without a user. After downloading, one new
		/// notification gets an alert for its type, more than one gets a summary alert, and zero
		/// gets nothing.
		/// </summary>
		public async Task ProcessPushNotificationsAsync ()
		{
			if (Facade.Instance.AppEdition == AppEdition.Lite) {
				return;
			}

			if (Facade.Instance.GetCurrentUser () == null) {
				return;
			}

			await Facade.Instance.DownloadNewPushNotificationsAsync ();

			int pushNotificationCount = Facade.Instance.GetPushNotificationCount ();
			int newPushNotificationCount = Facade.Instance.GetNewPushNotificationCount ();

			Console.WriteLine ("Push notification count: " + pushNotificationCount);
			Console.WriteLine ("New push notification count: " + newPushNotificationCount);

			if (newPushNotificationCount == 1) {
				PushNotification pushNotification = Facade.Instance.GetNewPushNotifications () [0];
				Tracker tracker = Facade.Instance.GetTracker (pushNotification.TrackerId);

				// Without a subscription the notification is marked old silently and no alert is
				// shown.
				if (tracker.GetHasSubscription ()) {
					if (pushNotification.Type == PushNotificationType.OutsideGeofence) {
						// Both buttons mark the notification old, and the first also opens the map
						// focused on the tracker. A single notification of any other type shows
						// nothing and stays new.
						Activity.RunOnUiThread (() => Alerts.ShowOutsideGeofenceAlert (tracker.Name,
						                                                               (object sender, DialogClickEventArgs e) => {
							ShowTrackerOnMainMap (tracker.Id);
							SetPushNotificationAsOld (pushNotification);
						}, 
						                                                               (object sender, DialogClickEventArgs e) => {
							SetPushNotificationAsOld (pushNotification); 
						}));
					} else if (pushNotification.Type == PushNotificationType.NewPositionInAlarmMode) {
						Activity.RunOnUiThread (() => Alerts.ShowPositionInAlarmModeAlert (tracker.Name,
						                                                                   (object sender, DialogClickEventArgs e) => {
							ShowTrackerOnMainMap (tracker.Id);
							SetPushNotificationAsOld (pushNotification);
						}, 
						                                                                   (object sender, DialogClickEventArgs e) => {
							SetPushNotificationAsOld (pushNotification); 
						}));
					}
				}
				else {
					SetPushNotificationAsOld (pushNotification);
				}
			} else if (newPushNotificationCount > 1) {
				// Nothing is marked old here; the dialog only opens the notifications list.
				Activity.RunOnUiThread (() => Alerts.ShowNewNotificationsAlert (newPushNotificationCount, 
				                                                                (object sender, DialogClickEventArgs e) => ShowNotifications ()));
			}
		}

		private void ShowNotifications ()
		{
			Intent intent = new Intent (Activity, typeof (NotificationsActivity));
			Activity.StartActivity (intent);
		}

		public void ShowTrackerOnMainMap (int trackerId)
		{
			// The focus target is set on the existing map instance first. SingleTop with ClearTop
			// reuses a running map activity and closes the activities above it.
			MapActivity.Instance.SetTrackerToFocusWhenViewAppear (trackerId);

			Intent intent = new Intent (Activity, typeof(MapActivity));
			intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
			Activity.StartActivity (intent);
		}


		/// <summary>
		/// Saves New as false and cancels the system notification whose notify id equals the
		/// notification's Id.
		/// </summary>
		public void SetPushNotificationAsOld (PushNotification pushNotification)
		{
			pushNotification.New = false;
			Facade.Instance.SavePushNotification (pushNotification);
			CancelNotification (pushNotification.Id);
		}


		private void CancelNotification (int notifyId)
		{
			NotificationManager notificationManager = (NotificationManager)GetSystemService (Context.NotificationService);
			notificationManager.Cancel (notifyId);
		}


		/// <summary>
		/// Refreshes the user first. Login opens only when no user exists and the current activity
		/// is not the main, splash or login screen.
		/// </summary>
		public async Task MaybeShowLoginAsync ()
		{
			await Facade.Instance.UpdateUserAsync ();

			// no user in db, user has to login
			if (Facade.Instance.GetCurrentUser () == null && Activity != null
			    && Activity.GetType () != typeof (MainActivity)
				&& Activity.GetType () != typeof (SplashActivity)
			    && Activity.GetType () != typeof (LoginActivity)) {
				ShowLogin ();
			}
		}

		public void ShowLogin ()
		{
			Intent intent = new Intent (Activity, typeof(LoginActivity));
			Activity.StartActivity (intent);
		}

		public void MaybeShowBuyValnetraAlert ()
		{
			// Checks the local edition field, not Facade's value, and only shows the alert to a
			// logged-in user.
			if (this.appEdition == AppEdition.Lite && Facade.Instance.GetCurrentUser () != null) {
				Alerts.ShowBuyValnetraAlert ();
			}
		}
	}
}
