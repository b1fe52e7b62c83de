/*
 * Tracks the foreground activity on MainApp.Activity, storing it on resume and clearing it when
 * that same activity stops. When an activity resumes while none was recorded, meaning the app has
 * come back to the foreground, it runs the login check, processes push notifications and may show
 * the buy alert, in that order.
 */
using Android.App;
using Android.OS;
using Android.Runtime;

namespace ValneTra.Droid.UserInterface.MiscUI
{
    public class ActivityLifecycleHandler : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        protected MainApp mainApp;

        public ActivityLifecycleHandler() : base()
        {
        }

        public void OnActivityCreated (Android.App.Activity activity, Bundle savedInstanceState)
        {
            mainApp = (MainApp)Application.Context;
        }

        public void OnActivityDestroyed (Android.App.Activity activity)
        {
        }

        public void OnActivityPaused (Android.App.Activity activity)
        {
        }

        public async void OnActivityResumed (Android.App.Activity activity)
        {
            // Read before the assignment below, which would otherwise hide that the app had been
            // in the background.
            bool isActivityNull = mainApp.Activity == null;
            mainApp.Activity = activity;

            if (isActivityNull)
            {
                await mainApp.MaybeShowLoginAsync();
                await mainApp.ProcessPushNotificationsAsync();
                mainApp.MaybeShowBuyValnetraAlert();
            }
        }

        public void OnActivitySaveInstanceState (Android.App.Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted (Android.App.Activity activity)
        {
        }

        public void OnActivityStopped (Android.App.Activity activity)
        {
            // When switching from A to B, B resumes before A stops, so the identity check keeps B
            // recorded.
            if (mainApp.Activity != null && mainApp.Activity == activity)
            {
                mainApp.Activity = null;
            }
        }
    }
}
