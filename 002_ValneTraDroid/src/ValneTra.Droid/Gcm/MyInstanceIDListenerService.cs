/*
 * Reacts to a GCM instance ID token refresh by starting RegistrationIntentService, which fetches
 * the token and sends it to the server when it changed.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm.Iid;

namespace ValneTra.Droid.Gcm
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {         
            Intent intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
