/*
 * Holds the options for a Google Maps marker that shows a position. Its snippet lists a local
 * date-time and the coordinates. Title and icon pass straight to MarkerOptions, while setting the
 * date-time or position also rebuilds the snippet. AddToMap creates the marker from the options as
 * they are at that moment.
 */
using System;
using System.Timers;
using Android.App;
using Android;
using Android.OS;
using Android.Content;
using Android.Locations;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using ValneTra.BusinessLayer;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.MiscUI
{
	public class PositionMarker
	{
		private Marker marker;
		private MarkerOptions markerOptions;
		/// <summary>
		/// MinValue marks the date-time as not yet set, which SetSnippet checks.
		/// </summary>
		private DateTime dateTime = DateTime.MinValue;

		public PositionMarker ()
		{
			markerOptions = new MarkerOptions ();
		}

		public string Title { 
			get {
				return markerOptions.Title;
			}
			set {
				markerOptions.SetTitle (value);
			}
		}

		public BitmapDescriptor Icon {
			get {
				return markerOptions.Icon;
			}
			set {
				markerOptions.SetIcon (value);
			}
		}

		public DateTime DateTime {
			get {
				return dateTime;
			}
			set { 
				dateTime = value;
				SetSnippet ();
			}
		}

		public LatLng Position { 
			get {
				return markerOptions.Position;
			}
			set { 
				markerOptions.SetPosition (value);
				SetSnippet ();
			}
		}

		public void AddToMap (GoogleMap map)
		{
			marker = map.AddMarker (markerOptions);
		}

		public void RemoveFromMap ()
		{
			if (marker != null) {
				marker.Remove ();
			}
		}

		private void SetSnippet ()
		{
			// The snippet is built only once both a date-time and a position are present, so the
			// two can be set in either order.
			if (dateTime.CompareTo (DateTime.MinValue) == 0 || markerOptions.Position == null) {
				return;
			}

			string snippetString = MainApp.Instance.Resources.GetText (Resource.String.position_marker_snippet_date_time) + ": " +
				DateTimeTool.GetGeneralDateTimePattern (dateTime.ToLocalTime ()) + System.Environment.NewLine +
				MainApp.Instance.Resources.GetText (Resource.String.position_marker_snippet_position) + ": " +
			               Math.Round (markerOptions.Position.Latitude, 5).ToString ().Replace (",", ".") + ", " +
			               Math.Round (markerOptions.Position.Longitude, 5).ToString ().Replace (",", ".");
			// Coordinates are rounded to five decimals, so 60.1234567 becomes 60.12346. A comma
			// used as decimal separator becomes a dot, leaving the comma only between latitude and
			// longitude.
			markerOptions.SetSnippet (snippetString); 
		}
	}
}
