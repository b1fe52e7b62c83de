/*
 * An array adapter that draws each TrackerListItem as a row with an asset icon, the tracker name
 * and a background that reflects whether the item is selected. The base constructor gets resource
 * id 0 because GetView inflates its own row layout. Rows are recycled, so every field is set on
 * each call. The backgrounds are the same drawables the fragment sets when a row is clicked.
 */
using System.Collections.Generic;
using System.IO;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.IO;
using ValneTra.Droid.UserInterface.MiscUI;

namespace ValneTra.Droid.UserInterface.ShowTrackerUI
{
	public class ShowTrackerListAdaptor : ArrayAdapter<TrackerListItem>
	{		

		public ShowTrackerListAdaptor(Context context, IList<TrackerListItem> items) 
			: base(context, 0, items)
		{

		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				// A new row is inflated only when there is no view to reuse. A recycled view keeps
				// its old contents until the lines below overwrite them.
				convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.ShowTrackerListItem, null);
			}

			//First get the tracker
			var trackerListItem = GetItem(position);

			//Set the icon
			var imgTrackerIcon = convertView.FindViewById<ImageView>(Resource.Id.imgIcon);
			// The icon name is added to a fixed assets folder. When the file cannot be opened, the
			// helper returns null and the icon is left empty.
			imgTrackerIcon.SetImageDrawable (this.GetDrawableFromAssets("images/trackerIcons/" + trackerListItem.Tracker.Icon));

			//Set the name
			var txtName = convertView.FindViewById<TextView>(Resource.Id.txtName);
			txtName.Typeface = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
			txtName.Text = trackerListItem.Tracker.Name;

			//Set the background color
			if (trackerListItem.Selected)
				convertView.SetBackgroundResource (Resource.Drawable.side_nav_bar_hover);
			else
				convertView.SetBackgroundResource(Resource.Drawable.side_nav_bar_normal);

			return convertView;			
		}

		public Drawable GetDrawableFromAssets(string filename)
		{
			try
			{
				// The stream is closed as soon as the drawable has been decoded.
				using (Stream stream = Context.Assets.Open (filename))
					return Drawable.CreateFromStream(stream, null);
			}
			catch (Java.IO.IOException)
			{
				// Null tells the caller the asset was missing or unreadable, so one bad icon does
				// not stop the row from being drawn.
				return null;
			}
		}
	}
}
