/*
 * Adapts the tracker list to rows. Each row shows an icon loaded from the app's assets, found by
 * the tracker's Icon file name, beside the tracker's name. The base constructor gets resource id 0
 * because GetView inflates its own TrackerListCell layout.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using System.IO;
using Android.Views;
using Android.Graphics;

using ValneTra.BusinessLayer;

namespace ValneTra.Droid.UserInterface.TrackerListUI
{
	public class TrackerListListAdaptor : ArrayAdapter<Tracker>
	{
		public TrackerListListAdaptor (Context context, IList<Tracker> items):base(context,0,items)
		{
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// A recycled row is reused and only its contents are rewritten. New rows are inflated
			// without a parent.
			if(convertView == null){
				convertView = LayoutInflater.From (this.Context).Inflate (Resource.Layout.TrackerListCell, null);
			}

			Tracker item = GetItem (position);

			ImageView imgIcon = convertView.FindViewById<ImageView> (Resource.Id.imgTrackerIcon);
			// For a tracker whose Icon names no asset, the loader returns null, which clears the
			// image left from a recycled row.
			imgIcon.SetImageDrawable (GetDrawableFromAssets("images/trackerIcons/"+item.Icon));

			TextView tvwName = convertView.FindViewById<TextView> (Resource.Id.tvwTrackerName);
			tvwName.Typeface = Typeface.CreateFromAsset (Application.Context.Assets, "fonts/Oswald-Light.ttf");
			tvwName.Text = item.Name;

			return convertView;
		}

		public Drawable GetDrawableFromAssets (string filename)
		{
			try{
				Stream ims = this.Context.Assets.Open(filename);
				Drawable d = Drawable.CreateFromStream(ims, null);
				ims.Close();
				return d;
			}catch(global::Java.IO.IOException){
				return null;
			}
		}
	}
}
