// Stand-in for Xamarin.GooglePlayServices.Base and .Gcm: Play services are present; this device's GCM
// token is made once and kept in the device's data folder; messages reach the app's listener service.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Success is returned for every device here, while the real check reports a missing,
        /// disabled or outdated Play services install.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return false;
        }

        /// <summary>
        /// Only "error " plus the code is given here, while the library gives the code's named
        /// constant.
        /// </summary>
        public string GetErrorString(int errorCode)
        {
            return "error " + errorCode;
        }
    }
}

namespace Android.Gms.Gcm
{
    public static class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public abstract class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data)
        {
        }
    }
}

namespace Android.Gms.Gcm.Iid
{
    public class InstanceID : Java.Lang.Object
    {
        private static readonly object gate = new object();

        internal static string TokenFile
        {
            get { return Path.Combine(Host.DataFolder, "gcm-token"); }
        }

        public static InstanceID GetInstance(Context context)
        {
            return new InstanceID();
        }

        /// <summary>This device's token, made once and kept in its data folder.</summary>
        public string GetToken(string authorizedEntity, string scope, Bundle options)
        {
            lock (gate)
            {
                if (!File.Exists(TokenFile))
                    File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(TokenFile);
            }
        }
    }

    public abstract class InstanceIDListenerService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}
