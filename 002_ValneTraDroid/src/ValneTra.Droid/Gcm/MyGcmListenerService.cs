/*
 * Handles incoming GCM push messages. Each message's "id" and "type" strings become integers, and
 * a system notification is always posted. If MainApp currently records a foreground activity,
 * pending push notifications are also processed at once. Tapping the notification opens
 * MainActivity.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;

using Android.Util;
using Android.Gms.Gcm;
using ValneTra.BusinessLayer;
using ValneTra.Droid.UserInterface;
using ValneTra.Droid;

namespace ValneTra.Droid.Gcm
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override async void OnMessageReceived(string from, Bundle data)
        {
            // A missing "id" gives 0, because Convert.ToInt32 of a null string returns 0, while
            // non-numeric text throws FormatException.
            int id = Convert.ToInt32(data.GetString("id"));
            // The cast accepts any integer, even one that is not a defined PushNotificationType
            // value.
            PushNotificationType type = (PushNotificationType)Convert.ToInt32(data.GetString("type"));

            ShowLocalNotification(id, type);
            MainApp mainApp = (MainApp)ApplicationContext;
            // Activity is set by ActivityLifecycleHandler when an activity resumes and cleared
            // when it stops, so non-null means the app is on screen.
            if (mainApp != null && mainApp.Activity != null)
            {
                Log.Debug("MyGcmListenerService", "App is in foreground. Process push notifications.");
                await MainApp.Instance.ProcessPushNotificationsAsync();
            }
        }

        private void ShowLocalNotification(int id, ValneTra.BusinessLayer.PushNotificationType type)
        {
            Log.Debug("MyGcmListenerService", "Show local notification.");

            Intent intent = new Intent(this, typeof(UserInterface.MainActivity));
            // ClearTop closes any activities above an existing MainActivity in the task so that it
            // comes to the front.
            intent.AddFlags(ActivityFlags.ClearTop);
            // OneShot lets the pending intent fire only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            // Only OutsideGeofence gets the "maybe your turn" text; every other type, including
            // undefined values, gets "your turn".
            string description = type == PushNotificationType.OutsideGeofence 
                ? GetString(Resource.String.push_type_maybe_your_turn) 
                : GetString(Resource.String.push_type_your_turn);

            Notification.Builder notificationBuilder = new Notification.Builder(this)
                .SetSmallIcon(Resource.Drawable.logo_small)
                .SetColor(Android.Graphics.Color.ParseColor("#b50d0c").ToArgb())
                .SetContentTitle("ValneTra")
                .SetContentText(description)
                .SetAutoCancel(false)
                .SetContentIntent(pendingIntent)
                .SetDefaults(NotificationDefaults.All);

            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // The message id is the notification id, so a later message with the same id replaces
            // the earlier notification instead of adding another.
            notificationManager.Notify(id, notificationBuilder.Build());
        }
    }
}
