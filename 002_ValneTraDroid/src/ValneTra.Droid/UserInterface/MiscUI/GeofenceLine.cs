/*
 * Keeps the options for a blue polyline two units wide that runs from a tracker position to a
 * geofence position. Each position setter rebuilds the point list, and AddToMap draws a line from
 * the options as they are at that call.
 */
using System.Timers;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.MiscUI
{
	public class GeofenceLine
	{
		private LatLng trackerPosition;
		private LatLng geofencePosition;
		private PolylineOptions polylineOptions = new PolylineOptions ();

		public GeofenceLine ()
		{
			polylineOptions.InvokeWidth (2f);
			polylineOptions.InvokeColor (Color.Blue);
		}

		public LatLng TrackerPosition {
			get {
				return trackerPosition;
			}
			set {
				trackerPosition = value;
				SetPositions ();
			}
		}

		public LatLng GeofencePosition {
			get {
				return geofencePosition;
			}
			set {
				geofencePosition = value;
				SetPositions ();
			}
		}

		public void AddToMap (GoogleMap map)
		{
			map.AddPolyline (polylineOptions);
		}

		private void SetPositions ()
		{
			// The points are cleared and then re-added in tracker-then-geofence order, so setting
			// a position twice leaves no stale points. A null position is skipped, which leaves
			// one point or none.
			polylineOptions.Points.Clear ();

			if (trackerPosition != null) {
				polylineOptions.Add (trackerPosition);
			}

			if (geofencePosition != null) {
				polylineOptions.Add (geofencePosition);
			}
		}
	}
}
