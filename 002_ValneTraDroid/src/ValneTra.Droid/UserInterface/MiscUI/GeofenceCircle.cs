/*
 * Wraps a Google Maps circle so that its center, radius, selection stroke and fill can be set
 * before or after it is drawn. Each setter writes to a CircleOptions object, which AddToMap uses
 * to create the circle. The setter also writes to the live Circle when one exists, so both stay in
 * step. AddToMap and RemoveFromMap control whether a live circle is held.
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
	public class GeofenceCircle
	{
		private const float selectedStrokeWidth = 2;
		private const float unselectedStrokeWidth = 0.5f;

		private Circle circle;
		private CircleOptions circleOptions;
		private bool isSelected;
		private bool drawFillColor;

		/// <summary>
		/// Blue with alpha 100 of 255, so the map stays visible under the fill.
		/// </summary>
		private Color fillColor = new Color (0, 90, 255, 100);

		public GeofenceCircle ()
		{
			circleOptions = new CircleOptions ();
			circleOptions.InvokeCenter (new LatLng (0, 0));
			circleOptions.InvokeRadius (300);
			circleOptions.InvokeStrokeWidth (unselectedStrokeWidth);
			circleOptions.InvokeFillColor (fillColor);
			drawFillColor = true;
			Selectable = true;
		}

		public LatLng Position { 
			get {
				return circleOptions.Center;
			}
			set {
				circleOptions.InvokeCenter (value);
				
				if (circle != null) {
					circle.Center = value;
				}
			}
		}

		public double Radius { 
			get {
				return circleOptions.Radius;
			}
			set {
				circleOptions.InvokeRadius (value);
				
				if (circle != null) {
					circle.Radius = value;
				}
			}
		}

		public bool Selectable { get; set; }

		public bool Selected {
			get {
				return isSelected;
			}
			set {
				// On a circle that is not selectable the call is ignored, and neither the stroke
				// nor isSelected changes.
				if (!Selectable) {
					return;
				}
				
				float strokeWidth = value == true ? selectedStrokeWidth : unselectedStrokeWidth;
				
				circleOptions.InvokeStrokeWidth (strokeWidth);
				
				if (circle != null) {
					circle.StrokeWidth = strokeWidth;
				}

				isSelected = value;
			}
		}

		public bool DrawFillColor {
			get {
				return drawFillColor;
			}
			set {
				drawFillColor = value;
				
				Color color = value == true ? fillColor : Color.Transparent;
				
				circleOptions.InvokeFillColor (color);
				
				if (circle != null) {
					circle.FillColor = (int)color;
				}
			}
		}

		public void AddToMap (GoogleMap map)
		{
			// A second call while already on a map does nothing, so one instance never draws two
			// circles.
			if (circle == null) {
				circle = map.AddCircle (circleOptions);
			}
		}

		public void RemoveFromMap ()
		{
			if (circle != null) {
				circle.Remove ();
				circle = null;
			}
		}
	}
}
