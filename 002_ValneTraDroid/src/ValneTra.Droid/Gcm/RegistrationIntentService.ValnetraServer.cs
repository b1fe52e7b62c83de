using System.Threading.Tasks;

using Android.App;
using Android.Preferences;

namespace ValneTra.Droid.Gcm
{
    partial class RegistrationIntentService
    {
        /// <summary>
        /// Keeps the new registration token and saves it as the push token of the logged in user.
        /// </summary>
        private async Task UpdateValnetraServerAsync(string token)
        {
            // Serializes updates so overlapping token refreshes do not interleave.
            await this.registrationMutex.WaitAsync();
            try
            {
                // Commit writes synchronously, so the token is stored before SavePushToken runs.
                this.sharedPref.Edit().PutString("NewRegistrationToken", token).Commit();
                await MainApp.Instance.SavePushToken();
            }
            finally
            {
                // Released in finally so a failing save does not keep the semaphore held.
                this.registrationMutex.Release();
            }
        }

        /// <summary>
        /// The push token once saved.
        /// </summary>
        private static class UserSettings
        {
            public static string PushToken
            {
                get
                {
                    // Returns null when no token was ever stored.
                    return PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString("OldRegistrationToken", null);
                }
            }
        }
    }
}
