/*
 * Lists the stored push notifications and lets the user open one or delete them all. The list is
 * reloaded from the facade on every resume and after deleting. The activity keeps the list it
 * handed to the adapter, so a tapped row's position indexes the same items. Tapping marks the
 * notification as old and has MainApp show its tracker on the main map.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.App;

using ValneTra.BusinessLayer;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ValneTra.Droid.UserInterface.NotificationsUI
{
    [Activity(Label = "NotificationsActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NotificationsActivity : AppCompatActivity
    {
        private ListView lstNotifications;
        /// <summary>
        /// This is the same list the current adapter shows; ShowNotifications replaces the two
        /// together.
        /// </summary>
        private IList<PushNotification> pushNotifications;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.NotificationsLayout);

            InitNavigationBar();
            InitList();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // OnResume follows OnCreate, so the list view found by InitList is already set.
            // Reloading here picks up notifications that changed while the activity was not in
            // front.
            ShowNotifications();
        }

        private void InitNavigationBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var navigationBarLeftBtn = toolbar.FindViewById<Button>(Resource.Id.navigationBar_leftButton);
            navigationBarLeftBtn.Text = GetString(Resource.String.map);
            navigationBarLeftBtn.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            navigationBarLeftBtn.Click += BtnBack_Click;

            TextView navigationBarTitle = toolbar.FindViewById<TextView>(Resource.Id.navigationBar_title);
            navigationBarTitle.Text = GetString(Resource.String.notifications_text);
            navigationBarTitle.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
        }

        private void InitList()
        {
            lstNotifications = FindViewById<ListView>(Resource.Id.lstNotifications);
            lstNotifications.ItemClick += LstNotifications_ItemClick;

            Button btnDeleteAll = FindViewById<Button>(Resource.Id.btnDeleteAll);
            btnDeleteAll.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            btnDeleteAll.Click += BtnDeleteAll_Click;
        }

        private void ShowNotifications()
        {
            pushNotifications = Facade.Instance.GetPushNotifications();
            lstNotifications.Adapter = new NotificationsListAdaptor(this, pushNotifications);
        }

        private void LstNotifications_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position matches pushNotifications only because the rows and this list come from
            // the same ShowNotifications call.
            PushNotification pushNotification = pushNotifications[e.Position];
            MainApp.Instance.SetPushNotificationAsOld(pushNotification);
            MainApp.Instance.ShowTrackerOnMainMap(pushNotification.TrackerId);
        }

        private void BtnDeleteAll_Click(object sender, EventArgs e)
        {
            Facade.Instance.DeletePushNotifications();
            // Reloading after the delete rebuilds the adapter from the facade's current list.
            ShowNotifications();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }
    }
}
