/*
 * Shows tracker positions on a Google map inside a screen with two sliding side menus, a refresh
 * button and a last-update label. OnCreate wires up the views and requests the map asynchronously;
 * once OnMapReady and OnMapLoaded fire, the activity draws the trackers it already holds, fetches
 * fresh data through the Facade singleton and redraws. ShowTrackers always clears the map and the
 * three overlay lists, then rebuilds markers, geofence circles and connecting lines from the
 * facade's trackers. OnResume handles the first start, an optional request to centre on one
 * tracker, and a one-time alert for the Lite edition.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using ValneTra.BusinessLayer;
using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.InfoUI;
using ValneTra.Droid.UserInterface.MiscUI;
using ValneTra.Droid.UserInterface.ShowTrackerUI;
using ValneTra.Droid.UserInterface.TrackerListUI;
using ValneTra.ServiceAccessLayer;
using ValneTra.Tools;
using Java.Lang;
using SlidingMenuSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValneTra.Droid.UserInterface.MapUI
{
    [Activity (Label = "Map", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MapActivity : AppCompatActivity, IOnMapReadyCallback, GoogleMap.IOnMapLoadedCallback, GoogleMap.IOnInfoWindowClickListener
    {
        /// <summary>
        /// Holds the most recently created activity, assigned in OnCreate, so other screens can
        /// reach it through Instance.
        /// </summary>
        private static MapActivity instance = null;
        private Facade facade;
        private TextView lblUpdate;
        private MapFragment mapFragment = null;
        private GoogleMap map;
        private SlidingMenu slidingMenu;
        /// <summary>
        /// Mirrors the markers currently drawn so FocusMapToShowAllMarkers can compute bounds;
        /// ClearMap empties it together with circles and lines.
        /// </summary>
        private IList<PositionMarker> markers = new List<PositionMarker>();
        private IList<GeofenceCircle> circles = new List<GeofenceCircle>();
        private IList<GeofenceLine> lines = new List<GeofenceLine>();
        private bool doShowBuyValnetraAlert;
        /// <summary>
        /// Lets OnResume fetch and draw trackers only on the first resume; later resumes keep the
        /// existing map content.
        /// </summary>
        private bool firstTimeStart = true;
        /// <summary>
        /// A value of -1 means no tracker is waiting for focus; SetTrackerToFocusWhenViewAppear
        /// stores an id that OnResume consumes and then resets.
        /// </summary>
        private int trackerIdToFocus = -1;

        public MapActivity()
            : base()
        {
        }

        public static MapActivity Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set before any other setup, so Instance is available as soon as creation begins.
            instance = this;
            SetContentView(Resource.Layout.ActivityMap);
			
            facade = Facade.Instance;
            // Read once here and cleared after the alert is shown in OnResume, so the alert
            // appears at most once per activity instance.
            doShowBuyValnetraAlert = Intent.GetBooleanExtra("doShowBuyValnetraAlert", false);
            InitNavigationBar();
            InitToolbar();
            // Only requests the map; the map field stays null until OnMapReady, and ShowTrackers
            // returns early until then.
            InitMap();
            InitSlidingMenu(bundle);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // With a pending focus request, the menus are closed and the map is drawn without
            // fitting all markers, so the later FocusOnTracker camera move is the one that
            // applies.
            if (trackerIdToFocus >= 0)
            {
                slidingMenu.ShowContent(false);
                if (firstTimeStart)
                {
                    await UpdateTrackersAsync();
                    ShowTrackers(false);
                }
                FocusOnTracker(trackerIdToFocus);
                // Reset so a later resume does not move the camera to the same tracker again.
                trackerIdToFocus = -1;
            }
            else
            {
                if (firstTimeStart)
                {
                    await UpdateTrackersAsync();
                    ShowTrackers();
                }
            }
            firstTimeStart = false;
            // The alert shows only when the launching intent asked for it and the app runs as the
            // Lite edition.
            if (doShowBuyValnetraAlert && Facade.Instance.AppEdition == AppEdition.Lite)
            {
                doShowBuyValnetraAlert = false;
                Alerts.ShowBuyValnetraAlert();
            }
        }

        private void InitNavigationBar()
        {
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.ToolbarNavigationBar);
            SetSupportActionBar(toolbar);
            Button btnShow = toolbar.FindViewById<Button>(Resource.Id.BtnDisplay);
            btnShow.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
            btnShow.Text = GetString(Resource.String.map);
            btnShow.Click += BtnShow_Click;
            TextView lblMenu = toolbar.FindViewById<TextView>(Resource.Id.LblInformation);
            lblMenu.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            lblMenu.Text = GetString(Resource.String.status);
            Button btnMenu = toolbar.FindViewById<Button>(Resource.Id.BtnMenu);
            btnMenu.Click += BtnMenu_Click;
        }

        private void InitToolbar()
        {
            ImageButton btnUpdate = FindViewById<ImageButton>(Resource.Id.BtnUpdate);
            btnUpdate.Click += BtnUpdate_Click;
            lblUpdate = FindViewById<TextView>(Resource.Id.LblUpdate);
            lblUpdate.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            lblUpdate.Text = Resources.GetText(Resource.String.showTrackerUpdating);
            ImageButton btnInfo = FindViewById<ImageButton>(Resource.Id.BtnInfo);
            btnInfo.Click += BtnInfo_Click;
        }

        private void InitMap()
        {
            mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.MapFragment);
            mapFragment.GetMapAsync(this);
        }

        private void InitSlidingMenu(Bundle bundle)
        {
            slidingMenu = new SlidingMenu(this);
            slidingMenu.AttachToActivity(this, SlideStyle.Window);
            slidingMenu.BehindOffsetRes = Resource.Dimension.sliding_menu_offset;
            slidingMenu.BehindScrollScale = 0.0f;
            slidingMenu.ShadowWidthRes = Resource.Dimension.sliding_menu_shadow_width;
            slidingMenu.ShadowDrawableRes = Resource.Drawable.sliding_menu_shadow;
            slidingMenu.Mode = MenuMode.LeftRight;
            slidingMenu.TouchModeAbove = TouchMode.Margin;
            // Touches inside this layout are not used to slide the menus, so gestures within it
            // reach the map instead.
            slidingMenu.AddIgnoredView(FindViewById<FrameLayout>(Resource.Id.DisplayAreaLayout));
            // The left menu holds the tracker detail fragment and the right (secondary) menu holds
            // the tracker list; BtnShow and BtnMenu open them.
            slidingMenu.SetMenu(Resource.Layout.FragmentShowTracker);
            slidingMenu.SetSecondaryMenu(Resource.Layout.FragmentTrackerList);
            slidingMenu.Closed += SlidingMenu_Closed;
            // Fragments are added only on a fresh start; when the activity is recreated from a
            // saved bundle, the fragment manager restores them.
            if (bundle == null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.ShowTrackerFragment, new ShowTrackerFragment()).Commit();
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.TrackerListFragment, new TrackerListFragment()).Commit();
            }
        }

        private void InitSpnMapType()
        {
            Spinner spnMapType = FindViewById<Spinner>(Resource.Id.SpnMapType);
            spnMapType.Adapter = new MapTypeSpinnerAdaptor(this);
            // Wired only after the map exists, because the handler writes map.MapType directly.
            spnMapType.ItemSelected += SpnMapType_ItemSelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaches the handler attached in OnMapLoaded.
            facade.TrackersUpdated -= facade_TrackersUpdated;
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;
            map.UiSettings.MapToolbarEnabled = false;
            map.SetOnMapLoadedCallback(this);
            map.SetInfoWindowAdapter(new PositionMarkerInfoWindowAdapter(true));
            map.SetOnInfoWindowClickListener(this);
            // Called here rather than in OnCreate so a spinner selection can never reach a null
            // map.
            InitSpnMapType();
        }

        public async void OnMapLoaded()
        {
            // Draws the trackers already stored on the device right away, then redraws once the
            // network update in UpdateTrackersAsync finishes.
            ShowTrackers();
            // The attached handler has an empty body, so a TrackersUpdated event does not redraw
            // the map by itself.
            facade.TrackersUpdated += facade_TrackersUpdated;
            await UpdateTrackersAsync();
            ShowTrackers();
        }

        public void OnInfoWindowClick(Marker marker)
        {
            marker.HideInfoWindow();
            // The tapped marker's position becomes the destination for the external route.
            ShowRouteInGoogleMaps(marker.Position);
        }

        public void SetTrackerToFocusWhenViewAppear(int trackerId)
        {
            trackerIdToFocus = trackerId;
        }

        private void FocusOnTracker(int trackerId)
        {
            // When the tracker has no stored position, the camera is left as it is.
            Position position = facade.GetLastPosition(trackerId);
            if (position == null)
            {
                return;
            }
            // Zoom level 10 is used both here and in FocusMapToShowAllMarkers for close views.
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(new LatLng(position.Lat, position.Lng), 10);
            RunOnUiThread(() => map.AnimateCamera(cameraUpdate));
        }

        private async Task UpdateTrackersAsync()
        {
            try
            {
                // The label shows the updating text while the facade fetch runs on a worker thread
                // through Task.Run.
                lblUpdate.Text = Resources.GetText(Resource.String.showTrackerUpdating);
                await Task.Run(async () => await facade.UpdateTrackersAsync());
            }
            catch (InternetUnavailableException)
            {
                // Only a missing connection is caught; the label is then set from the last stored
                // update time below, so older data is still described correctly.
                Alerts.ShowInternetUnavailableAlert();
            }
            DateTime? updateTime = facade.GetTrackersOnDeviceUpdateTime();
            // Data older than 24 hours, or never fetched, counts as stale; for example, a last
            // update 25 hours ago shows the update-required text instead of a time.
            if (updateTime == null || updateTime.Value < DateTime.Now.AddHours(-24))
            {
                lblUpdate.Text = Resources.GetText(Resource.String.updateRequired);
            }
            else
            {
                lblUpdate.Text = Resources.GetText(Resource.String.lastUpdate1) + " " + DateTimeTool.GetShortTimePattern(updateTime.Value);
            }
        }

        private void ShowTrackers()
        {
            ShowTrackers(true);
        }

        private void ShowTrackers(bool shouldFocusMap)
        {
            // Guards against calls from OnResume or the refresh button before OnMapReady has
            // assigned the map.
            if (map == null)
            {
                return;
            }
            ClearMap();
            IList<Tracker> trackers = facade.GetTrackers();
            foreach (Tracker tracker in trackers)
            {
                // A tracker is drawn only when it has a subscription, is set to show on the map,
                // and has a last position.
                if (tracker.GetHasSubscription() && tracker.ShowOnMap)
                {
                    Position position = facade.GetLastPosition(tracker.Id);
                    if (position != null)
                    {
                        LatLng pos = new LatLng(position.Lat, position.Lng);

                        // icon & marker
                        Bitmap iconBm = null;
                        PositionMarker marker = new PositionMarker();
                        marker.Title = tracker.Name;
                        // DoesAssetExist checks the icon name against the files in
                        // images/trackerIcons; an unknown or empty name falls back to the default
                        // icon.
                        if (DoesAssetExist(tracker.Icon))
                        {
                            iconBm = ResizeImage("images/trackerIcons/" + tracker.Icon);
                            marker.Icon = BitmapDescriptorFactory.FromBitmap(iconBm);
                        }
                        else
                        {
                            iconBm = ResizeImage("images/trackerIcons/black0.png");
                            marker.Icon = BitmapDescriptorFactory.FromBitmap(iconBm);
                        }
                        // The stored timestamp is converted to local time for display in the
                        // marker's info window.
                        marker.DateTime = position.Timestamp.ToLocalTime();
                        marker.Position = pos;
                        markers.Add(marker);
                        // Map calls are posted to the UI thread, while the marker is added to the
                        // list right away so bounds can be computed at once.
                        RunOnUiThread(() => marker.AddToMap(map));

                        // geofence 
                        if (facade.AppEdition == AppEdition.Normal && tracker.Mode == TrackerMode.Geofence)
                        {
                            // A geofence is drawn only when both coordinates are nonzero and the
                            // radius is positive; a fence at exactly latitude or longitude 0.0 is
                            // skipped.
                            if (tracker.GeofenceLatitude.CompareTo(0.0) != 0)
                            {
                                if (tracker.GeofenceLongitude.CompareTo(0.0) != 0 && tracker.GeofenceRadius > 0)
                                {
                                    LatLng geofencePos = new LatLng(tracker.GeofenceLatitude, tracker.GeofenceLongitude);
                                    // circle
                                    GeofenceCircle circle = new GeofenceCircle();
                                    circle.Position = geofencePos;
                                    circle.Radius = tracker.GeofenceRadius;
                                    circle.Selectable = false;
                                    circles.Add(circle);
                                    // The circle marks the fence area, and the line below joins
                                    // the tracker's position to the fence centre.
                                    RunOnUiThread(() => circle.AddToMap(map));
                                    // line
                                    GeofenceLine line = new GeofenceLine();
                                    line.TrackerPosition = pos;
                                    line.GeofencePosition = geofencePos;
                                    lines.Add(line);
                                    RunOnUiThread(() => line.AddToMap(map));
                                }
                            }
                        }
                    }
                }
            }
            // Callers pass false when they will move the camera themselves, as OnResume does
            // before FocusOnTracker.
            if (shouldFocusMap)
            {
                FocusMapToShowAllMarkers();
            }
        }

        /// <summary>
        /// Compares file names exactly, with case sensitivity, to the entries listed under
        /// images/trackerIcons; the name must not include the folder path.
        /// </summary>
        private bool DoesAssetExist(string iconPath)
        {
            bool result = false;
            string[] files = Assets.List("images/trackerIcons");
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] == iconPath)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private void ClearMap()
        {
            // Clearing the map is posted to the UI thread, but the lists are emptied immediately,
            // so overlays built right after this call are queued behind the clear.
            RunOnUiThread(() => map.Clear());
            markers.Clear();
            circles.Clear();
            lines.Clear();
        }

        private Bitmap ResizeImage(string path)
        {
            System.IO.Stream iconStream = Assets.Open(path);
            Bitmap iconBm = BitmapFactory.DecodeStream(iconStream);
            iconStream.Close();
            // A mutable copy is made and the decoded bitmap is recycled at once, so only one
            // full-size bitmap stays in memory during scaling.
            Bitmap originalBm = iconBm.Copy(iconBm.GetConfig(), true);
            iconBm.Recycle();
            int width = originalBm.Width;
            int height = originalBm.Height;
            int newWidth = 90;
            int newHeight = 90;
            // Width and height are scaled on their own, so the aspect ratio is not kept; a 180x120
            // icon gets factors 0.5 and 0.75 and comes out as 90x90.
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;
            Matrix matrix = new Matrix();
            matrix.PostScale(scaleWidth, scaleHeight);
            Bitmap resizedBm = Bitmap.CreateBitmap(originalBm, 0, 0, width, height, matrix, false);
            originalBm.Recycle();
            return resizedBm;
        }

        private void FocusMapToShowAllMarkers()
        {
            // With no markers the bounds builder cannot build a valid box, so the camera is left
            // unchanged.
            if (markers.Count == 0)
            {
                return;
            }
            LatLngBounds.Builder builder = new LatLngBounds.Builder();
            foreach (PositionMarker marker in markers)
            {
                builder.Include(marker.Position);
            }
            LatLngBounds bounds = builder.Build();
            float[] results = new float[1];
            // Measures the bounds diagonal in metres between the north-east and south-west
            // corners.
            Location.DistanceBetween(bounds.Northeast.Latitude, bounds.Northeast.Longitude, bounds.Southwest.Latitude, bounds.Southwest.Longitude, results);
            CameraUpdate cameraUpdate = null;
            // Under 1000 m the map centres at zoom 10 instead of fitting the box; a single marker
            // gives a zero-length diagonal and takes this branch.
            if (results[0] < 1000)
            {
                cameraUpdate = CameraUpdateFactory.NewLatLngZoom(bounds.Center, 10);
            }
            else
            {
                // Fits every marker within the view, with 50 pixels of padding at the edges.
                cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, 50);
            }
            if (cameraUpdate != null)
            {
                RunOnUiThread(() => map.AnimateCamera(cameraUpdate));
            }
        }

        private void ShowRouteInGoogleMaps(LatLng destinationCoordinates)
        {
            // The English locale makes %f write a period as the decimal separator, whatever the
            // device locale, so the coordinates stay valid in the URL.
            string destinationCoordinatesString = Java.Lang.String.Format(Java.Util.Locale.English, "http://maps.google.com/maps?daddr=%f,%f&mode=driving", destinationCoordinates.Latitude, destinationCoordinates.Longitude);
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(destinationCoordinatesString));
            // Names the Google Maps app explicitly; without it, another app that handles the view
            // intent could open the link.
            intent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
            try
            {
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
            }
        }

        private void SlidingMenu_Closed(object sender, System.EventArgs e)
        {
            // A change made in the side menus sets this flag; the map is redrawn only when a menu
            // closes after such a change, and the flag is then cleared.
            if (facade.ShowOnMapChanged)
            {
                ShowTrackers();
                facade.ShowOnMapChanged = false;
            }
        }

        private void BtnShow_Click(object sender, System.EventArgs e)
        {
            slidingMenu.ShowMenu();
        }

        private void BtnMenu_Click(object sender, System.EventArgs e)
        {
            slidingMenu.ShowSecondaryMenu();
        }

        private void SpnMapType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The first spinner entry selects the normal map; any other entry selects hybrid.
            if (e.Id == 0)
            {
                map.MapType = GoogleMap.MapTypeNormal;
            }
            else
            {
                map.MapType = GoogleMap.MapTypeHybrid;
            }
        }

        private async void BtnUpdate_Click(object sender, System.EventArgs e)
        {
            // Fetches fresh data and redraws, fitting the camera to all markers again.
            await UpdateTrackersAsync();
            ShowTrackers();
        }

        private void BtnInfo_Click(object sender, System.EventArgs e)
        {
            Intent intent = new Intent(this, typeof(InfoActivity));
            // Passes this screen's title and the info text to InfoActivity.
            intent.PutExtra("previousTitle", GetString(Resource.String.status));
            intent.PutExtra("title", GetString(Resource.String.infoTitle));
            intent.PutExtra("text", GetString(Resource.String.lastUpdateInfo));
            StartActivity(intent);
        }

        // Implementations
        protected void facade_TrackersUpdated(object sender, EventArgs e)
        {
        }
    }
}
