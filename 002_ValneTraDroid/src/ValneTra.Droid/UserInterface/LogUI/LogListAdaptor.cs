/*
 * Renders each Position in the log list as a row with its local time and its latitude and
 * longitude, reusing recycled row views.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using ValneTra.BusinessLayer;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.LogUI
{
    public class LogListAdaptor : ArrayAdapter<Position>
    {
        /// <summary>
        /// The resource id 0 is never used, because GetView inflates the row layout itself.
        /// </summary>
        public LogListAdaptor(Context context, IList<Position> items) : base(context, 0, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.LogListItem, null);
            }

            Position item = GetItem(position);

            TextView tvwTime = convertView.FindViewById<TextView>(Resource.Id.tvwTime);
            tvwTime.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            tvwTime.Text = DateTimeTool.GetShortTimePattern(item.Timestamp.ToLocalTime());

            TextView tvwCoordinates = convertView.FindViewById<TextView>(Resource.Id.tvwCoordinates);
            tvwCoordinates.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            // Both values are rounded to five decimals, and a decimal comma is turned into a dot
            // so the comma between the two values stays unambiguous. For example, 60.1234567 in a
            // comma culture gives "60.12346".
            tvwCoordinates.Text = Math.Round(item.Lat, 5).ToString().Replace(",", ".") + ", " + Math.Round(item.Lng, 5).ToString().Replace(",", ".");

            return convertView;
        }
    }
}
