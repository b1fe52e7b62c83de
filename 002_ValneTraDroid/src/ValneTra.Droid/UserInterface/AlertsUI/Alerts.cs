using System;

using ValneTra.Droid;
using AndroidHUD;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Net;

namespace ValneTra.Droid.UserInterface.AlertsUI
{
	static public class Alerts
	{
		static public void ShowInternetUnavailableAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.internetUnavailableTitle));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.internetUnavailableMessage));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowLoginWaitAlert()
		{
			var currantActivity = MainApp.Instance.Activity;
			AndHUD.Shared.Show(currantActivity, currantActivity.Resources.GetText(Resource.String.loginWaitMessage), -1, MaskType.Clear);
		}

		static public void HideLoginWaitAlert()
		{
			var currantActivity = MainApp.Instance.Activity;
			AndHUD.Shared.Dismiss(currantActivity);
		}

		static public void ShowUnableToLoginAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.loginFailTitle));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.loginFailMessage));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowOutsideGeofenceAlert(string trackerName, EventHandler<DialogClickEventArgs> positiveHandler, EventHandler<DialogClickEventArgs> neutralHandler)
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.valnetraOutsideGeofenceTitle));
			builder.SetMessage(currantActivity.Resources.GetString(Resource.String.valnetraOutsideGeofenceMessage,trackerName));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			builder.SetNeutralButton(currantActivity.Resources.GetText(Resource.String.dismis), 
			neutralHandler);
			builder.Show();
		}

		static public void ShowPositionInAlarmModeAlert(string trackerName, EventHandler<DialogClickEventArgs> positiveHandler, EventHandler<DialogClickEventArgs> neutralHandler)
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetString(Resource.String.valnetraAlertModeTitle));
			builder.SetMessage(currantActivity.Resources.GetString(Resource.String.valnetraAlertModeMessage,trackerName));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			builder.SetNeutralButton(currantActivity.Resources.GetText(Resource.String.dismis), 
				neutralHandler);
			builder.Show();
		}

		static public void ShowNewNotificationsAlert(int notificationCount, EventHandler<DialogClickEventArgs> positiveHandler)
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetString(Resource.String.newNotificationsTitle));
			builder.SetMessage(currantActivity.Resources.GetString(Resource.String.newNotificationsMessage, notificationCount));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			builder.SetNeutralButton(currantActivity.Resources.GetText(Resource.String.dismis), 
				delegate{ });
			builder.Show();
		}

		static public void ShowNoSubscriptionAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.noSubscriptionTitle));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.noSubscriptionMessage));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowNoPositionsAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.noPositionsTitle));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.noPositionsMessage));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowCanNotActivateGeofenceInLiteEditionAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.notice));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.thisFunctionalityIsNotAvailableInThisVersion));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowBuyValnetraAlert()
		{
			var currantActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currantActivity);
			builder.SetTitle(currantActivity.Resources.GetText(Resource.String.buyValnetraTitle));
			builder.SetMessage(currantActivity.Resources.GetText(Resource.String.buyValnetraMessage));
			builder.SetPositiveButton(currantActivity.Resources.GetText(Resource.String.buyValnetraButton), 
				delegate{ 

					try
					{
						currantActivity.StartActivity(
							new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.valnetra.app.prof")));
					}
					catch (ActivityNotFoundException)
					{
						currantActivity.StartActivity(
							new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=com.valnetra.app.prof")));
					}

				});
			builder.SetNegativeButton(currantActivity.Resources.GetText(Resource.String.dismis), 
				delegate{ });
			builder.Show();
		}
	}
}
