/*
 * Supplies the inside of a marker's info window as a vertical layout built once in the
 * constructor. The layout holds a title line, a snippet line, a spacer and, when requested, a
 * show-route label. For each marker, GetInfoContents copies the marker's title and snippet into
 * the same two views and returns the shared layout.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android;
using Android.Widget;
using Android.OS;
using ValneTra.BusinessLayer;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.MiscUI
{
	public class PositionMarkerInfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
	{
		private LinearLayout info;
		private TextView txtTitle;
		private TextView txtSnippet;

		public PositionMarkerInfoWindowAdapter (bool doShowRouteButton)
		{
			Context context = MainApp.Instance;
			info = new LinearLayout (context);
			info.Orientation = Orientation.Vertical;

			Typeface normalFont = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Regular.ttf");
			Typeface lightFont = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Light.ttf"); 

			txtTitle = new TextView (context);
			txtTitle.SetTextColor (Color.Black);
			txtTitle.Typeface = normalFont;
			txtTitle.TextSize = 14;
			info.AddView (txtTitle);

			txtSnippet = new TextView (context);
			txtSnippet.SetTextColor (Color.DarkGray);
			txtSnippet.Typeface = lightFont;
			txtSnippet.TextSize = 12;
			info.AddView (txtSnippet);

			// add padding, because setting the text size does not seem to do that
			Space space = new Space (context);
			info.AddView (space);
			// Height is set only after AddView, because adding the view is what gives it layout
			// parameters to change.
			space.LayoutParameters.Height = 10;

			if (doShowRouteButton) {
				TextView txtShowRoute = new TextView(context);
				txtShowRoute.SetTextColor (Color.Rgb (51, 51, 53));
				txtShowRoute.Typeface = normalFont;
				txtShowRoute.TextSize = 12;
				txtShowRoute.Text = context.Resources.GetText (Resource.String.button_show_route) + " >";
				info.AddView (txtShowRoute);
			}
		}

		public View GetInfoContents (Marker marker)
		{
			txtTitle.Text = marker.Title;
			txtSnippet.Text = marker.Snippet;

			return info;
		}

		public View GetInfoWindow (Marker marker)
		{
			// Returning null keeps the map's default window frame, and the map then calls
			// GetInfoContents for what goes inside it.
			return null;
		}
	}
}
