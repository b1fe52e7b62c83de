/*
 * Static helpers that show modal dialogs and a login progress overlay on the activity currently
 * held by MainApp.Instance.Activity. Each dialog method reads its title, message and button labels
 * from string resources, builds an AlertDialog, wires each button either to an empty delegate or
 * to a handler passed in by the caller, and then shows it. Nothing is kept between calls, so every
 * method looks up the current activity again. Showing a dialog creates a window, so callers need
 * to be on the UI thread.
 */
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
		/// <summary>
		/// Informs the user only: the OK button closes the dialog and nothing else runs.
		/// </summary>
		static public void ShowInternetUnavailableAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.internetUnavailableTitle));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.internetUnavailableMessage));
			// The empty delegate adds no action of its own, because an AlertDialog button press
			// already closes the dialog.
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowLoginWaitAlert()
		{
			var currentActivity = MainApp.Instance.Activity;
			// The overlay stays on this activity until HideLoginWaitAlert is called, so the two
			// calls are meant to be paired around the login work.
			AndHUD.Shared.Show(currentActivity, currentActivity.Resources.GetText(Resource.String.loginWaitMessage), -1, MaskType.Clear);
		}

		static public void HideLoginWaitAlert()
		{
			var currentActivity = MainApp.Instance.Activity;
			// The activity is looked up again here rather than remembered from the Show call, so
			// dismissal targets whatever activity is current at this moment.
			AndHUD.Shared.Dismiss(currentActivity);
		}

		static public void ShowUnableToLoginAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.loginFailTitle));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.loginFailMessage));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		/// <summary>
		/// The caller decides what activating notifications and dismissing do. Closing the dialog
		/// with the back key does not run either handler.
		/// </summary>
		static public void ShowOutsideGeofenceAlert(string trackerName, EventHandler<DialogClickEventArgs> positiveHandler, EventHandler<DialogClickEventArgs> neutralHandler)
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.valnetraOutsideGeofenceTitle));
			// GetString with an argument puts trackerName into the format placeholder of the
			// resource text, which GetText cannot do.
			builder.SetMessage(currentActivity.Resources.GetString(Resource.String.valnetraOutsideGeofenceMessage,trackerName));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			builder.SetNeutralButton(currentActivity.Resources.GetText(Resource.String.dismis), 
			neutralHandler);
			builder.Show();
		}

		/// <summary>
		/// Built the same way as the outside-geofence dialog, but from the alarm-mode title and
		/// message resources.
		/// </summary>
		static public void ShowPositionInAlarmModeAlert(string trackerName, EventHandler<DialogClickEventArgs> positiveHandler, EventHandler<DialogClickEventArgs> neutralHandler)
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetString(Resource.String.valnetraAlertModeTitle));
			builder.SetMessage(currentActivity.Resources.GetString(Resource.String.valnetraAlertModeMessage,trackerName));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			builder.SetNeutralButton(currentActivity.Resources.GetText(Resource.String.dismis), 
				neutralHandler);
			builder.Show();
		}

		static public void ShowNewNotificationsAlert(int notificationCount, EventHandler<DialogClickEventArgs> positiveHandler)
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetString(Resource.String.newNotificationsTitle));
			// notificationCount is formatted into the message, so a count of 3 appears as the
			// number 3 in the text.
			builder.SetMessage(currentActivity.Resources.GetString(Resource.String.newNotificationsMessage, notificationCount));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.activateNotifications), 
				positiveHandler);
			// Unlike the tracker dialogs, the dismiss action here is fixed and only closes the
			// dialog.
			builder.SetNeutralButton(currentActivity.Resources.GetText(Resource.String.dismis), 
				delegate{ });
			builder.Show();
		}

		static public void ShowNoSubscriptionAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.noSubscriptionTitle));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.noSubscriptionMessage));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowNoPositionsAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.noPositionsTitle));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.noPositionsMessage));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		/// <summary>
		/// Shown when a feature is blocked in the Lite edition.
		/// </summary>
		static public void ShowCanNotActivateGeofenceInLiteEditionAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.notice));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.thisFunctionalityIsNotAvailableInThisVersion));
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.ok), 
				delegate{ });
			builder.Show();
		}

		static public void ShowBuyValnetraAlert()
		{
			var currentActivity = MainApp.Instance.Activity;

			var builder = new AlertDialog.Builder(currentActivity);
			builder.SetTitle(currentActivity.Resources.GetText(Resource.String.buyValnetraTitle));
			builder.SetMessage(currentActivity.Resources.GetText(Resource.String.buyValnetraMessage));
			// The button handler captures currentActivity from this call and uses it to open the
			// store listing when tapped.
			builder.SetPositiveButton(currentActivity.Resources.GetText(Resource.String.buyValnetraButton), 
				delegate{ 

					try
					{
						// The market: URI first tries to open the listing in an installed store
						// app.
						currentActivity.StartActivity(
							new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.valnetra.app.prof")));
					}
					catch (ActivityNotFoundException)
					{
						// With no app able to handle market: URIs, the same listing is opened
						// through its web address instead.
						currentActivity.StartActivity(
							new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=com.valnetra.app.prof")));
					}

				});
			// Dismiss only closes the dialog.
			builder.SetNegativeButton(currentActivity.Resources.GetText(Resource.String.dismis), 
				delegate{ });
			builder.Show();
		}
	}
}
