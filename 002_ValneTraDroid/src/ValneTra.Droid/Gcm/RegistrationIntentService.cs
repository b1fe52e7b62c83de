using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Preferences;

namespace ValneTra.Droid.Gcm
{
    [Service(Exported = false)]
    partial class RegistrationIntentService : IntentService
    {
        /// <summary>
        /// Mutex for the registration.
        /// This is to prevent race condition when multiple calls are made to the services.
        /// </summary>
        private SemaphoreSlim registrationMutex = new SemaphoreSlim(1);

        ISharedPreferences sharedPref;

        public RegistrationIntentService() : base("RegistrationIntentService") 
        {
            this.sharedPref = PreferenceManager.GetDefaultSharedPreferences(Application.Context);    
        }

        /// <summary>
        /// IntentService runs this on a worker thread, so the blocking GetToken and Wait calls do
        /// not stall the UI.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            string token = String.Empty;
            try
            {
                InstanceID instanceID = InstanceID.GetInstance(this);
                token = instanceID.GetToken(
                    GetString(Resource.String.gcm_defaultSenderId),
                    GoogleCloudMessaging.InstanceIdScope, null);
                Log.Info("RegistrationIntentService", "GCM Registration Token: " + token);

                // A missing stored token is null and always differs, so the first token obtained
                // is always sent.
                if (UserSettings.PushToken != token)
                {
                    // Something has changed. Update the Valnetra server with the new app's information.
                    UpdateValnetraServerAsync(token).Wait();
                }
            }
            catch (Exception e)
            {
                // Any failure, including one wrapped by Wait, is only logged and not retried here.
                Log.Debug("RegistrationIntentService", "Failed to get a registration token");
            }
        }
    }
}
