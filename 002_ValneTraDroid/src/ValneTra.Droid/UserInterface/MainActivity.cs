/*
 * Acts as a launch dispatcher. It asks the business facade for the current user and opens the
 * login screen if there is none, or the map screen otherwise, then closes itself.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using ValneTra.Droid.UserInterface;
using ValneTra.Droid.UserInterface.MapUI;
using ValneTra.Droid.UserInterface.LoginUI;
using ValneTra.Droid.UserInterface.MiscUI;
using ValneTra.BusinessLayer;
using ValneTra.Tools;
using static Android.Content.PM.ScreenOrientation;

namespace ValneTra.Droid.UserInterface
{
	[Activity (Label = "@string/app_name", Theme="@style/AppTheme", ScreenOrientation = Portrait)]
    public class MainActivity : Activity
    {
		public MainActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// A null user means nobody is signed in, so login comes first.
			if (Facade.Instance.GetCurrentUser () == null) {
				ShowLoginScreen ();
			}
			else{
				ShowMapScreen ();
			}
			
			// Finishing right after starting the next activity takes this screen off the back
			// stack, so pressing back does not return to an empty screen.
			Finish ();
		}

		public void ShowLoginScreen ()
		{
			Intent intent = new Intent (this, typeof(LoginActivity));
			StartActivity (intent);
		}

		public void ShowMapScreen ()
		{
			Intent intent = new Intent (this, typeof(MapActivity));
			StartActivity (intent);
		}	
    }
}
