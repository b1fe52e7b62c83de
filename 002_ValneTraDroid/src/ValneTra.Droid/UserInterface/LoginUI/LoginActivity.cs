/*
 * Lets the user log in from a portrait screen whose user field, password field and button share
 * one bundled font. Tapping the button shows a wait alert, then passes both typed values to the
 * facade's SetServer and its login call. On success it opens the map screen and closes itself;
 * otherwise it swaps the wait alert for an error alert.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.MapUI;
using ValneTra.ServiceAccessLayer;
using ValneTra.BusinessLayer;


namespace ValneTra.Droid.UserInterface.LoginUI
{
	[Activity (Label = "LoginActivity", ScreenOrientation = ScreenOrientation.Portrait, NoHistory=true, ExcludeFromRecents = true)]
	public class LoginActivity : Activity
	{

		TextView txtUser;
		TextView txtPass;

		public LoginActivity()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			//Hide the action bar
			this.ActionBar.Hide ();
			this.SetContentView (Resource.Layout.UiUserLogin);

			Typeface typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

			//Inits all the controls
			this.txtUser = this.FindViewById<TextView>(Resource.Id.txtUser);
			this.txtUser.Typeface = typeface;
			this.txtUser.SetHint (Resource.String.user_hint);

			this.txtPass = this.FindViewById<TextView>(Resource.Id.txtPass);
			this.txtPass.Typeface = typeface;
			this.txtPass.SetHint (Resource.String.pass_hint);

			var btnLogin = this.FindViewById<Button>(Resource.Id.btnLogin);
			btnLogin.Typeface = typeface;
			btnLogin.SetText(Resource.String.login);
			btnLogin.Click += BtnLogin_Click;
		}
		
		async void BtnLogin_Click (object sender, EventArgs e)
		{
			try
			{
				Alerts.ShowLoginWaitAlert();

				// Runs before LogInAsync, with the same two values read from the fields.
				Facade.Instance.SetServer(this.txtUser.Text, this.txtPass.Text);

				var success  = await Facade.Instance.LogInAsync(this.txtUser.Text, this.txtPass.Text);

				if (success)
				{
					// Saving the push token runs on its own task and is not awaited, so the map
					// screen opens without waiting for it.
					new Task (async () => await MainApp.Instance.SavePushToken()).Start ();

					var intent = new Intent (this , typeof(MapActivity));
					intent.PutExtra("doShowBuyValnetraAlert",true);
					this.StartActivity (intent);
					Alerts.HideLoginWaitAlert();
					this.Finish ();
				}
				else
				{
					Alerts.HideLoginWaitAlert();
					Alerts.ShowUnableToLoginAlert();
				}
			}
			catch (InternetUnavailableException)
			{
				Alerts.HideLoginWaitAlert();
				Alerts.ShowInternetUnavailableAlert();
			}
		}

	}
}
