/*
 * Shows one tracker's last known position on a Google map and lets the user draw, move and resize
 * a circular geofence for it, saving each change through the Facade singleton. OnCreate loads the
 * tracker from the "trackerId" intent extra and builds the views. The map arrives later in
 * OnMapReady, which wires the click handlers and the loaded callback. OnMapLoaded first draws from
 * stored data, then refreshes from the server and draws again. Taps, long presses and pinches all
 * change the single shared GeofenceCircle. While the circle is selected, map gestures are switched
 * off so that a pinch resizes the circle instead of zooming the map.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Support.V7.App;
using Android.Content.PM;
using Android.Locations;

using ValneTra.Droid.UserInterface.AlertsUI;
using ValneTra.Droid.UserInterface.MiscUI;
using ValneTra.BusinessLayer;
using ValneTra.ServiceAccessLayer;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.GeofenceUI
{
	[Activity(Label = "Map", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
	public class GeofenceActivity : AppCompatActivity, IOnMapReadyCallback, GoogleMap.IOnMapLoadedCallback
	{
		/// <summary>
		/// Radius bounds in meters, the same unit that GetIsCircleClicked compares against. Only
		/// pinch resizing clamps to them; a radius loaded from the tracker is used as stored.
		/// </summary>
		private const double minGeofenceRadius = 300d;
		private const double maxGeofenceRadius = 10000d;

		/// <summary>
		/// Turns pinch gestures on the map surface into circle radius changes. Every callback does
		/// nothing unless the circle is selected.
		/// </summary>
		private class PinchGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
		{
			private readonly GeofenceActivity geofenceActivity;
			private ValneTra.Droid.UserInterface.MiscUI.GeofenceCircle circle;

			public PinchGestureListener(GeofenceActivity geofenceActivity, ValneTra.Droid.UserInterface.MiscUI.GeofenceCircle circle)
			{
				this.geofenceActivity = geofenceActivity;
				this.circle = circle;
			}

			/// <summary>
			/// Holds the running radius during one pinch. OnScaleBegin overwrites the starting
			/// value before any OnScale call uses it.
			/// </summary>
			private double _scaleFactor = .5;

			public override bool OnScaleBegin(ScaleGestureDetector detector)
			{
				if (!circle.Selected)
				{
					return false;
				}

				_scaleFactor = circle.Radius;
				// The fill is hidden while the user resizes and comes back in OnScaleEnd.
				circle.DrawFillColor = false;
				return true;
			}

			public override bool OnScale(ScaleGestureDetector detector)
			{
				if (!circle.Selected)
				{
					return false;
				}

				// The accumulator is multiplied by each incremental factor. For example, radius
				// 1000 with factors 1.1 and then 1.1 gives 1100 and then 1210. A result of 250
				// would be clamped to 300.
				double radius = (_scaleFactor *= detector.ScaleFactor);

				if (radius < minGeofenceRadius)
				{
					radius = minGeofenceRadius;
				}
				if (radius > maxGeofenceRadius)
				{
					radius = maxGeofenceRadius;
				}

				circle.Radius = radius;

				return true;
			}

			public override async void OnScaleEnd(ScaleGestureDetector detector)
			{
				if (!circle.Selected)
				{
					return;
				}

				circle.DrawFillColor = true;
				// The radius is saved once, when the gesture ends, rather than on every scale
				// step.
				await geofenceActivity.ApplyGeofence();
			}
		}

		/// <summary>
		/// Covers the map while the tracker is not in geofence mode; ShowGeofence and the switch
		/// handler toggle it.
		/// </summary>
		private View grayMapLayer;
		private ExtendedSwitch swGeofence;
		private TouchableMapFragment mapFragment;
		private GoogleMap map;
		private PositionMarker marker;
		private GeofenceCircle circle;

		private TextView lblUpdate;

		private Tracker tracker;
		private Facade facade;

		private ScaleGestureDetector _scaleDetector;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Create your application here
			SetContentView(Resource.Layout.GeofenceLayout);

			this.facade = Facade.Instance;
			// Falls back to -1 when the extra is missing. ShowGeofence later reloads this tracker
			// to pick up fresh mode and geofence data.
			this.tracker = this.facade.GetTracker(this.Intent.GetIntExtra("trackerId", -1));

			InitNavigationBar();
			InitToolbar();
			InitSwitchView();
			InitHintView();
			InitMap();
			InitGeofenceCircle();

			// Must run after InitGeofenceCircle, because the listener keeps that same circle
			// instance for the life of the activity.
			_scaleDetector = new ScaleGestureDetector(this.BaseContext, new PinchGestureListener(this, this.circle));
		}

		private void InitNavigationBar()
		{
			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			var btnBackLayout = toolbar.FindViewById<Button>(Resource.Id.btnBackLayout);
			btnBackLayout.Text = this.tracker.Name;
			btnBackLayout.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
			btnBackLayout.Click += BtnBack_Click;

			var lblTitle = toolbar.FindViewById<TextView>(Resource.Id.lblTitle);
			lblTitle.Text = this.Resources.GetText(Resource.String.activity_map);
			lblTitle.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
		}

		private void InitToolbar()
		{
			var btnUpdate = FindViewById<ImageButton>(Resource.Id.btnUpdate);
			btnUpdate.Click += BtnUpdate_Click;

			lblUpdate = FindViewById<TextView>(Resource.Id.lblUpdate);
			lblUpdate.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			lblUpdate.Text = this.Resources.GetText(Resource.String.toolbar_update_unknown);

			var btnInfo = FindViewById<ImageButton>(Resource.Id.btnInfo);
			btnInfo.Click += BtnInfo_Click;
		}

		private void InitSwitchView()
		{
			var lblGeofence = FindViewById<TextView>(Resource.Id.lblGeofence);
			lblGeofence.Text = this.Resources.GetText(Resource.String.lblGeofence_text);
			lblGeofence.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Regular.ttf");

			this.swGeofence = FindViewById<ExtendedSwitch>(Resource.Id.swGeofence);
			this.swGeofence.SilentableCheckedChange += SwGeofence_CheckedChange;

			var rlGeofence = FindViewById<RelativeLayout>(Resource.Id.layoutGeofence);
			rlGeofence.Click += delegate(object sender, EventArgs e)
			{
				// Tapping anywhere on the row flips the switch, which raises
				// SwGeofence_CheckedChange and saves the new mode.
				this.swGeofence.Checked = !this.swGeofence.Checked;
			};
		}

		private void InitHintView()
		{
			var lblHint1 = FindViewById<TextView>(Resource.Id.lblHint1);
			lblHint1.Text = this.Resources.GetText(Resource.String.lblHint1_text);
			lblHint1.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");

			var lblHint2 = FindViewById<TextView>(Resource.Id.lblHint2);
			lblHint2.Text = this.Resources.GetText(Resource.String.lblHint2_text);
			lblHint2.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
		}

		private void InitMap()
		{
			this.mapFragment = (TouchableMapFragment)FragmentManager.FindFragmentById(Resource.Id.trackerMap);
			// The map is null until OnMapReady runs, so map-dependent setup waits for that
			// callback.
			this.mapFragment.GetMapAsync(this);
			// Raw surface touches feed the scale detector, which then calls PinchGestureListener.
			this.mapFragment.Surface.Touched += MapFragment_Surface_Touched;

			this.grayMapLayer = FindViewById<View>(Resource.Id.grayMapLayer);
			this.grayMapLayer.Touch += delegate(object sender, View.TouchEventArgs e)
			{
				e.Event.Dispose();
			};
		}

		private void InitGeofenceCircle()
		{
			this.circle = new GeofenceCircle();
		}

		/// <summary>
		/// Called from OnMapReady, so SpnMapType_ItemSelected always has a map to change.
		/// </summary>
		private void InitSpnMapType()
		{
			var spnMapType = FindViewById<Spinner>(Resource.Id.spnMapType);
			spnMapType.Adapter = new MapTypeSpinnerAdaptor(this);
			spnMapType.ItemSelected += SpnMapType_ItemSelected;
		}

		public void OnMapReady(GoogleMap googleMap)
		{
			// With no map, no click handlers or load callback are registered, and the screen stays
			// static.
			if (googleMap == null)
			{
				return;
			}

			this.map = googleMap;
			this.map.UiSettings.MapToolbarEnabled = false;
			this.map.SetOnMapLoadedCallback(this);

			// Set the info window layout
			this.map.SetInfoWindowAdapter(new PositionMarkerInfoWindowAdapter(false));

			// Set the map click listener
			this.map.MapClick += Map_MapClick;
			this.map.MapLongClick += Map_MapLongClick;

			InitSpnMapType();
		}

		/// <summary>
		/// The first pass shows cached data straight away; the second shows the result of the
		/// server refresh.
		/// </summary>
		public async void OnMapLoaded()
		{
			ShowTracker();
			ShowGeofence();

			try
			{
				await UpdateTrackerAsync();
				ShowTracker();
				ShowGeofence();
			}
			catch (InternetUnavailableException)
			{
				Alerts.ShowInternetUnavailableAlert();
			}
		}

		private async Task UpdateTrackerAsync()
		{
			DateTime? updateTime;

			this.lblUpdate.Text = this.Resources.GetText(Resource.String.toolbar_update_unknown);

			try
			{
				// Runs on the thread pool. If the internet is unavailable, an alert is shown and
				// execution continues, so the label still reports the age of whatever data is
				// stored.
				await Task.Run(UpdateStatsAsync);
			}
			catch (InternetUnavailableException)
			{
				Alerts.ShowInternetUnavailableAlert();
			}

			updateTime = facade.GetTrackersOnDeviceUpdateTime();
			// An update 25 hours old, or none at all, shows the "too old" text. One 2 hours old
			// shows the age prefix followed by the short time.
			if (!updateTime.HasValue || updateTime.Value < DateTime.Now.AddHours(-24))
			{
				this.lblUpdate.Text = this.Resources.GetText(Resource.String.toolbar_update_tooOld);
			}
			else
			{
				this.lblUpdate.Text = this.Resources.GetText(Resource.String.toolbar_update_age) + " " + DateTimeTool.GetShortTimePattern(updateTime.Value);
			}
		}

		/// <summary>
		/// Replaces the marker with one built from the latest stored position, then centers the
		/// camera on it at zoom 15. With no position, no marker is drawn.
		/// </summary>
		private void ShowTracker()
		{
			if (this.marker != null)
			{
				this.RunOnUiThread(
					() =>
					{
						this.marker.RemoveFromMap();
						this.marker = null;
					});
			}

			Position position = this.facade.GetLastPosition(this.tracker.Id);
			if (position != null)
			{
				this.marker = new PositionMarker();
				this.marker.Title = this.tracker.Name;
				// The icon is loaded from the app assets by the tracker's Icon file name.
				this.marker.Icon = Android.Gms.Maps.Model.BitmapDescriptorFactory.FromAsset("images/trackerIcons/" + this.tracker.Icon);
				this.marker.DateTime = position.Timestamp.ToLocalTime();
				this.marker.Position = new LatLng(position.Lat, position.Lng);

				this.RunOnUiThread(
					() =>
					{
						this.marker.AddToMap(this.map);
					});

				this.RunOnUiThread(
					() =>
					{
						this.map.AnimateCamera(Android.Gms.Maps.CameraUpdateFactory.NewCameraPosition(Android.Gms.Maps.Model.CameraPosition.FromLatLngZoom(this.marker.Position, 15)));
					});
			}
		}

		private void ShowGeofence()
		{
			// Reloads the tracker so that the switch and circle reflect what the last update or
			// save stored.
			this.tracker = this.facade.GetTracker(this.tracker.Id);

			if (this.tracker.Mode == TrackerMode.Geofence)
			{
				this.swGeofence.Checked = true;
				this.grayMapLayer.Visibility = ViewStates.Invisible;
			}
			else
			{
				this.swGeofence.Checked = false;
				this.grayMapLayer.Visibility = ViewStates.Visible;
			}

			// A latitude or longitude of exactly zero, or a radius that is not positive, counts as
			// having no geofence. In that case the code falls through to remove the circle and
			// re-enable map gestures.
			if (this.tracker.GeofenceLatitude.CompareTo(0) != 0)
			{
				if (this.tracker.GeofenceLongitude.CompareTo(0) != 0)
				{
					if (this.tracker.GeofenceRadius > 0)
					{
						this.RunOnUiThread(
							() =>
							{
								this.circle.Position = new LatLng(this.tracker.GeofenceLatitude, this.tracker.GeofenceLongitude);
								this.circle.Radius = this.tracker.GeofenceRadius;
								this.circle.Selected = true;
								this.circle.AddToMap(this.map);

								// Map gestures stay off while the circle is selected, so pinches
								// reach the scale detector instead of zooming the map.
								this.map.UiSettings.SetAllGesturesEnabled(false);
							});
						return;
					}
				}
			}

			this.RunOnUiThread(
				() =>
				{
					this.circle.RemoveFromMap();

					this.map.UiSettings.SetAllGesturesEnabled(true);
				});
		}

		/// <summary>
		/// Saves the circle's current center and radius and sets the tracker to Geofence mode,
		/// whatever the switch shows.
		/// </summary>
		private async Task ApplyGeofence()
		{
			Console.WriteLine("Lat: " + this.circle.Position.Latitude);
			Console.WriteLine("Lng: " + this.circle.Position.Longitude);
			Console.WriteLine("Rad: " + this.circle.Radius);

			await this.facade.SetTrackerModeAsync(this.tracker.Id, TrackerMode.Geofence, this.circle.Position.Latitude, this.circle.Position.Longitude, this.circle.Radius);
		}

		private async void SwGeofence_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if (e.IsChecked)
			{
				this.grayMapLayer.Visibility = ViewStates.Invisible;

				// Saves only when the circle already has a nonzero position and a positive radius;
				// otherwise only the overlay is hidden.
				if (this.circle.Position.Latitude.CompareTo(0) != 0 && this.circle.Position.Longitude.CompareTo(0) != 0 && this.circle.Radius > 0)
				{
					await ApplyGeofence();
				}
			}
			else
			{
				this.grayMapLayer.Visibility = ViewStates.Visible;

				// Switching off sends Sleep mode without coordinates.
				await this.facade.SetTrackerModeAsync(this.tracker.Id, TrackerMode.Sleep);
			}
		}

		private void BtnBack_Click(object sender, EventArgs e)
		{
			base.OnBackPressed();
		}

		private void SpnMapType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Item id 0 selects the normal map; every other id selects the hybrid map.
			if (e.Id == 0)
			{
				this.map.MapType = GoogleMap.MapTypeNormal;
			}
			else
			{
				this.map.MapType = GoogleMap.MapTypeHybrid;
			}
		}

		private async void BtnUpdate_Click(object sender, System.EventArgs e)
		{
			await UpdateTrackerAsync();
			ShowTracker();
			ShowGeofence();
		}

		private void BtnInfo_Click(object sender, System.EventArgs e)
		{
			var intent = new Android.Content.Intent(this, typeof(UserInterface.InfoUI.InfoActivity));
			intent.PutExtra("previousTitle", GetString(Resource.String.activity_map));
			intent.PutExtra("title", GetString(Resource.String.activity_map_info_title));
			intent.PutExtra("text", GetString(Resource.String.activity_map_info));

			this.StartActivity(intent);
		}

		private void MapFragment_Surface_Touched(object sender, MotionEvent e)
		{
			_scaleDetector.OnTouchEvent(e);
		}

		private async void Map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
		{
			// A click inside the circle selects it. A click outside either places the circle there
			// or deselects it, depending on TapAtCoordinate.
			if (GetIsCircleClicked(e.Point))
			{
				TapAtCircle();
			}
			else
			{
				await TapAtCoordinate(e.Point);
			}
		}

		private async void Map_MapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
		{
			await LongPressAtCoordinate(e.Point);
		}

		/// <summary>
		/// Compares the geodesic distance in meters with the radius. For example, a click 320 m
		/// from the center of a 500 m circle counts as inside.
		/// </summary>
		private bool GetIsCircleClicked(LatLng clickedPosition)
		{
			float[] result = new float[1];

			Location.DistanceBetween(clickedPosition.Latitude, clickedPosition.Longitude, this.circle.Position.Latitude, this.circle.Position.Longitude, result);

			return result[0] < this.circle.Radius;
		}

		/// <summary>
		/// When the circle is unselected, it moves to the tap and is saved. When it is selected,
		/// the tap only deselects it and turns map gestures back on, keeping its position.
		/// </summary>
		private async Task TapAtCoordinate(LatLng coordinate)
		{
			if (!this.circle.Selected)
			{
				this.RunOnUiThread(
					() =>
					{
						this.circle.Position = coordinate;
						this.circle.Selected = true;
						this.circle.AddToMap(this.map);

						this.map.UiSettings.SetAllGesturesEnabled(false);
					});

				await ApplyGeofence();
			}
			else
			{
				this.RunOnUiThread(
					() =>
					{
						this.circle.Selected = false;

						this.map.UiSettings.SetAllGesturesEnabled(true);
					});
			}
		}

		/// <summary>
		/// Unlike a tap, a long press always moves the circle and saves it, whether or not it is
		/// selected.
		/// </summary>
		public async Task LongPressAtCoordinate(LatLng coordinate)
		{
			this.RunOnUiThread(
				() =>
				{
					this.circle.Position = coordinate;
					this.circle.Selected = true;
					this.circle.AddToMap(this.map);

					this.map.UiSettings.SetAllGesturesEnabled(false);
				});

			await ApplyGeofence();
		}

		/// <summary>
		/// Selects the circle without saving anything; the position and radius are unchanged.
		/// </summary>
		private void TapAtCircle()
		{
			this.RunOnUiThread(
				() =>
				{
					this.circle.Selected = true;
					this.circle.AddToMap(this.map);

					this.map.UiSettings.SetAllGesturesEnabled(false);
				});
		}

		private async Task UpdateStatsAsync()
		{
			await this.facade.UpdateTrackerAsync(this.tracker.Id, true);
		}
	}
}
