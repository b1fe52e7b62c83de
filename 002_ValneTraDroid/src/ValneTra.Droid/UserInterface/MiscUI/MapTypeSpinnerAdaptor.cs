/*
 * Supplies the two map-type choices, regular and satellite, to a spinner from string resources.
 * The closed view and the dropdown rows both use the Oswald Light font and the same text colour,
 * and only dropdown rows get a background colour.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace ValneTra.Droid.UserInterface.MiscUI
{
    public class MapTypeSpinnerAdaptor : ArrayAdapter<string>
    {
        /// <summary>
        /// GetItems must be static because it runs inside the base constructor call, before this
        /// instance exists.
        /// </summary>
        public MapTypeSpinnerAdaptor(Context context) : base(context, Resource.Layout.SpinnerLayout, GetItems(context))
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView v = (TextView)base.GetDropDownView(position, convertView, parent);
            v.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
            v.SetTextColor(Color.ParseColor("#333335"));
            return v;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            TextView v = (TextView)base.GetDropDownView(position, convertView, parent);
            v.Typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Oswald-Light.ttf");
            v.SetTextColor(Color.ParseColor("#333335"));
            v.SetBackgroundColor(Color.ParseColor("#d5d5d5"));
            return v;
        }

        private static IList<string> GetItems(Context context)
        {
            // The insertion order fixes the positions: 0 is regular and 1 is satellite.
            IList<string> ret = new List<string>();
            ret.Add(context.GetString(Resource.String.mapType_regular));
            ret.Add(context.GetString(Resource.String.mapType_satellite));
            return ret;
        }
    }
}
