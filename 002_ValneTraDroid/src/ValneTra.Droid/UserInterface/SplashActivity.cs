/*
 * Launcher entry that starts MainActivity and finishes at once; NoHistory keeps it off the back
 * stack.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace ValneTra.Droid.UserInterface
{
	[Activity (Label = "@string/app_name", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			StartActivity (new Intent (this, typeof(MainActivity)));
			Finish ();
		}
	}
}
