/*
 * A list fragment that shows the signed-in user's mail and the facade's trackers, and lets the
 * user choose which trackers appear on the map. OnCreate caches the Facade singleton,
 * OnActivityCreated sets fonts and texts, fills the list and subscribes to TrackersUpdated, and
 * OnDestroy removes that subscription. Tapping a row toggles its selection, but a tracker is only
 * selected when it has a subscription and a last known position. Every selection change is written
 * to the facade with SetTrackerShowOnMap off the UI thread.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using ValneTra.BusinessLayer;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Support.V4.App;
using Android.Graphics;
using ValneTra.Droid.UserInterface.MiscUI;
using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.NotificationsUI;


namespace ValneTra.Droid.UserInterface.ShowTrackerUI
{
	public class ShowTrackerFragment : Android.Support.V4.App.ListFragment
	{
		Facade facade;

		public ShowTrackerFragment()
		{
		}


		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			facade = Facade.Instance;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The inflated layout must contain every view looked up later by id, as well as the
			// list view that ListFragment expects.
			return inflater.Inflate (Resource.Layout.UiEmptyFragment, null);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			// These calls use this.View, which is set by now from the view returned by
			// OnCreateView.
			InitTitle ();
			InitToolbar ();
			InitTrackerList ();

			ShowUser ();
			ShowTrackers ();
			// Subscribing after the first fill means any later tracker change rebuilds the whole
			// adapter.
			this.facade.TrackersUpdated += facade_TrackersUpdated;

			//Remove the toolbar in the free version
			if (ValneTra.BusinessLayer.Facade.Instance.AppEdition == AppEdition.Lite)
				RemoveToolbar ();
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();

			// Unsubscribing stops the long-lived Facade singleton from calling back into a
			// destroyed fragment.
			this.facade.TrackersUpdated -= facade_TrackersUpdated;
		}

		public override void OnListItemClick (ListView listView, View view, int position, long id)
		{
			// Clicks are handled against the adapter's own item, so the Selected flag changes in
			// place and is seen by GetView.
			var item = ((ShowTrackerListAdaptor)ListAdapter).GetItem(position);

			if (item.Selected)
			{
				UnSelectTracker(item, view);
			}
			else
			{
				// A tracker without a subscription is always forced to unselected, and false is
				// written to the facade even if it was never shown.
				if (!item.Tracker.GetHasSubscription())
				{
					Alerts.ShowNoSubscriptionAlert();
					UnSelectTracker(item, view);
				}
				else
				{
					// Example: a subscribed tracker whose GetLastPosition returns null shows the
					// no-positions alert and stays unselected.
					var lastPosition = ValneTra.BusinessLayer.Facade.Instance.GetLastPosition (item.Tracker.Id);

					if (lastPosition == null)
					{
						Alerts.ShowNoPositionsAlert();
						UnSelectTracker(item, view);
					}
					else
					{
						SelectTracker(item, view);
					}
				}
			}
		}

		void SelectTracker (TrackerListItem item, View view)
		{
			item.Selected = true;
			view.SetBackgroundResource (Resource.Drawable.side_nav_bar_hover);
			// The row flag and background change at once; the facade update runs on the thread
			// pool, and the handler does not wait for it.
			Task.Run(() => Facade.Instance.SetTrackerShowOnMap(item.Tracker.Id, true)).ConfigureAwait(false);
		}

		void UnSelectTracker (TrackerListItem item, View view)
		{
			item.Selected = false;
			view.SetBackgroundResource (Resource.Drawable.side_nav_bar_normal);
			Task.Run(() => Facade.Instance.SetTrackerShowOnMap(item.Tracker.Id, false)).ConfigureAwait(false);
		}

		void InitTitle ()
		{
			var txtTitle = this.View.FindViewById<TextView> (Resource.Id.txtTitle);
			txtTitle.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			txtTitle.Text = Resources.GetText (Resource.String.title_text);

			var txtUser = this.View.FindViewById<TextView> (Resource.Id.txtUser);
			txtUser.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
		}

		void InitToolbar ()
		{
			var txtToolbarShowNotifications = this.View.FindViewById<TextView> (Resource.Id.txtToolbarNotifications);
			txtToolbarShowNotifications.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			txtToolbarShowNotifications.Text = Resources.GetText (Resource.String.notifications_text);
			txtToolbarShowNotifications.Click += BtnNotifications_Click;
		}

		void InitTrackerList ()
		{
			var txtMyValnetras = this.View.FindViewById<TextView> (Resource.Id.txtMyValnetras);
			txtMyValnetras.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
			txtMyValnetras.Text = Resources.GetText (Resource.String.my_valnetras_text);
		}

		void ShowUser ()
		{
			var user = ValneTra.BusinessLayer.Facade.Instance.GetCurrentUser ();
			var txtUser = this.View.FindViewById<TextView> (Resource.Id.txtUser);
			txtUser.Text = user.Mail;
		}

		void ShowTrackers ()
		{
			// TrackersUpdated can arrive after the fragment is detached, and Activity is null
			// then.
			if (this.Activity == null)
				return;

			var trackers = this.facade.GetTrackers();
			var listItems = new List<TrackerListItem>();

			foreach (var tracker in trackers)
			{
				var newItem = new TrackerListItem(tracker);

				// This uses the same rules as a click: stored ShowOnMap, a subscription and a
				// position. A tracker saved as shown but now lacking any of these is displayed as
				// unselected.
				if (newItem.Tracker.ShowOnMap && newItem.Tracker.GetHasSubscription() && newItem.HavePosition)
					newItem.Selected = true;

				listItems.Add(newItem);
			}

			// The list is built on the calling thread, which may be the thread that raised the
			// event; only the adapter swap runs on the UI thread.
			Activity.RunOnUiThread(() => 
				{
					ListAdapter = new ShowTrackerListAdaptor(Activity, listItems);
				}
			);
		}

		void RemoveToolbar ()
		{
			var toolbar = this.View.FindViewById<LinearLayout> (Resource.Id.toolbar);
			// Gone also removes the toolbar's space from the layout, and with it the only
			// notifications entry point in this fragment.
			toolbar.Visibility = ViewStates.Gone;
		}

		void BtnNotifications_Click (object sender, EventArgs e)
		{      
			var intent = new Intent (this.Context, typeof(NotificationsActivity));
			this.StartActivity (intent);
		}

		protected void facade_TrackersUpdated(Object sender, EventArgs e)
		{
			ShowTrackers();
		}

	}
}
