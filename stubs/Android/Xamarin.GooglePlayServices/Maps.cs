// Stand-in for Xamarin.GooglePlayServices.Maps: a map that keeps its markers, circles, polylines,
// camera and map type, and calls the app back as Google Maps does. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapFragment : Android.App.Fragment
    {
        private readonly GoogleMap map = new GoogleMap();

        internal GoogleMap Map
        {
            get { return this.map; }
        }

        /// <summary>
        /// An empty frame is returned here, while the real fragment returns the map view that draws
        /// the map.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return new FrameLayout(this.Activity);
        }

        /// <summary>Posts OnMapReady to the UI thread.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Host.Post(() => callback.OnMapReady(this.map));
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MapToolbarEnabled { get; set; }

        internal bool GesturesEnabled { get; private set; } = true;

        public void SetAllGesturesEnabled(bool enabled)
        {
            this.GesturesEnabled = enabled;
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraPosition Position;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate { Position = CameraPosition.FromLatLngZoom(latLng, zoom) };
        }

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate { Position = cameraPosition };
        }

        /// <summary>Centres the bounds at the largest zoom that shows them on a 1080-pixel-wide screen less the padding.</summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            double span = Math.Max(bounds.Northeast.Longitude - bounds.Southwest.Longitude, (bounds.Northeast.Latitude - bounds.Southwest.Latitude) * 2);
            float zoom = (float)Math.Floor(Math.Log((1080 - 2 * padding) * 360.0 / 256 / Math.Max(span, 1e-6), 2));
            return NewLatLngZoom(bounds.Center, Math.Min(zoom, 21));
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeHybrid = 4;

        internal readonly List<Marker> Markers = new List<Marker>();
        internal readonly List<Circle> Circles = new List<Circle>();
        internal readonly List<PolylineOptions> Polylines = new List<PolylineOptions>();
        private readonly UiSettings uiSettings = new UiSettings();

        internal GoogleMap()
        {
            this.MapType = MapTypeNormal;
        }

        public UiSettings UiSettings
        {
            get { return this.uiSettings; }
        }

        public int MapType { get; set; }

        internal CameraPosition Camera { get; private set; }

        internal IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        internal IOnInfoWindowClickListener InfoWindowClickListener { get; private set; }

        internal Marker InfoWindowMarker { get; set; }

        public event EventHandler<MapClickEventArgs> MapClick;

        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        /// <summary>The map is loaded right after it is ready: the callback is posted.</summary>
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback)
        {
            Host.Post(callback.OnMapLoaded);
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            this.InfoWindowAdapter = adapter;
        }

        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener)
        {
            this.InfoWindowClickListener = listener;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            this.Markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(this, options);
            this.Circles.Add(circle);
            return circle;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            this.Polylines.Add(options);
            return new Polyline();
        }

        public void Clear()
        {
            this.Markers.Clear();
            this.Circles.Clear();
            this.Polylines.Clear();
            this.InfoWindowMarker = null;
        }

        /// <summary>
        /// The camera jumps to its new position at once here, while Google Maps moves it over an
        /// animation.
        /// </summary>
        public void AnimateCamera(CameraUpdate update)
        {
            this.Camera = update.Position;
        }

        internal void Tap(LatLng point, bool longPress)
        {
            this.InfoWindowMarker = null;
            if (longPress && this.MapLongClick != null)
                this.MapLongClick(this, new MapLongClickEventArgs(point));
            else if (!longPress && this.MapClick != null)
                this.MapClick(this, new MapClickEventArgs(point));
        }

        public interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }

        public interface IOnInfoWindowClickListener
        {
            void OnInfoWindowClick(Marker marker);
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);

            View GetInfoWindow(Marker marker);
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                this.Point = point;
            }

            public LatLng Point { get; private set; }
        }

        public class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(LatLng point)
            {
                this.Point = point;
            }

            public LatLng Point { get; private set; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        /// <summary>
        /// The result is "lat,lng" with up to five decimals here, unlike Google Maps, whose LatLng
        /// reads "lat/lng: (lat,lng)".
        /// </summary>
        public override string ToString()
        {
            return this.Latitude.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture) + "," + this.Longitude.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        private LatLngBounds(LatLng southwest, LatLng northeast)
        {
            this.Southwest = southwest;
            this.Northeast = northeast;
        }

        public LatLng Southwest { get; private set; }

        public LatLng Northeast { get; private set; }

        public LatLng Center
        {
            get { return new LatLng((this.Southwest.Latitude + this.Northeast.Latitude) / 2, (this.Southwest.Longitude + this.Northeast.Longitude) / 2); }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<LatLng> points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                this.points.Add(point);
                return this;
            }

            /// <summary>
            /// No points make Min throw InvalidOperationException here, while the real builder
            /// throws IllegalStateException. Longitudes are also taken as plain minimum and
            /// maximum, where the real builder picks the narrower span across the 180th meridian.
            /// </summary>
            public LatLngBounds Build()
            {
                return new LatLngBounds(
                    new LatLng(this.points.Min(p => p.Latitude), this.points.Min(p => p.Longitude)),
                    new LatLng(this.points.Max(p => p.Latitude), this.points.Max(p => p.Longitude)));
            }
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal LatLng Target;
        internal float Zoom;

        public static CameraPosition FromLatLngZoom(LatLng target, float zoom)
        {
            return new CameraPosition { Target = target, Zoom = zoom };
        }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal string Source;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image)
        {
            return new BitmapDescriptor { Source = "bitmap " + image.Width + "x" + image.Height };
        }

        public static BitmapDescriptor FromAsset(string assetName)
        {
            return new BitmapDescriptor { Source = assetName };
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public LatLng Position { get; private set; }

        public MarkerOptions SetTitle(string title)
        {
            this.Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            this.Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            this.Icon = icon;
            return this;
        }

        public MarkerOptions SetPosition(LatLng position)
        {
            this.Position = position;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        private readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            this.Title = options.Title;
            this.Snippet = options.Snippet;
            this.Position = options.Position;
            this.Icon = options.Icon;
        }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public LatLng Position { get; private set; }

        internal BitmapDescriptor Icon { get; private set; }

        public void HideInfoWindow()
        {
            if (this.map.InfoWindowMarker == this)
                this.map.InfoWindowMarker = null;
        }

        public void Remove()
        {
            this.HideInfoWindow();
            this.map.Markers.Remove(this);
        }
    }

    public class CircleOptions : Java.Lang.Object
    {
        public LatLng Center { get; private set; }

        public double Radius { get; private set; }

        internal float StrokeWidth { get; private set; }

        internal int FillColor { get; private set; }

        public CircleOptions InvokeCenter(LatLng center)
        {
            this.Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            this.Radius = radius;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            this.StrokeWidth = width;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            this.FillColor = color;
            return this;
        }
    }

    public class Circle : Java.Lang.Object
    {
        private readonly GoogleMap map;

        internal Circle(GoogleMap map, CircleOptions options)
        {
            this.map = map;
            this.Center = options.Center;
            this.Radius = options.Radius;
            this.StrokeWidth = options.StrokeWidth;
            this.FillColor = options.FillColor;
        }

        public LatLng Center { get; set; }

        public double Radius { get; set; }

        public float StrokeWidth { get; set; }

        public int FillColor { get; set; }

        public void Remove()
        {
            this.map.Circles.Remove(this);
        }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        private readonly List<LatLng> points = new List<LatLng>();

        public IList<LatLng> Points
        {
            get { return this.points; }
        }

        internal float Width { get; private set; }

        public PolylineOptions InvokeWidth(float width)
        {
            this.Width = width;
            return this;
        }

        /// <summary>
        /// The colour is dropped here, while Google Maps draws the polyline in it.
        /// </summary>
        public PolylineOptions InvokeColor(int color)
        {
            return this;
        }

        public PolylineOptions Add(LatLng point)
        {
            this.points.Add(point);
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
    }
}
