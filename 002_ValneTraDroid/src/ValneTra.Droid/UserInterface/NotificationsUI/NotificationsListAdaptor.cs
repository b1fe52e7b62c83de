/*
 * Renders each push notification as a row with its tracker's name, a message chosen by type, its
 * local creation time, and a background marking it as new or already seen.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using ValneTra.BusinessLayer;
using ValneTra.Tools;

namespace ValneTra.Droid.UserInterface.NotificationsUI
{
    public class NotificationsListAdaptor : ArrayAdapter<PushNotification>
    {
        public NotificationsListAdaptor(Context context, IList<PushNotification> items) : base(context, 0, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.NotificationsListItem, null);
            }

            PushNotification item = GetItem(position);
            // The tracker is looked up by id for each row; when the facade returns null, the name
            // is left empty.
            Tracker tracker = BusinessLayer.Facade.Instance.GetTracker(item.TrackerId);

            TextView tvwTrackerName = convertView.FindViewById<TextView>(Resource.Id.tvwTrackerName);
            tvwTrackerName.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
            tvwTrackerName.Text = tracker != null ? tracker.Name : string.Empty;

            TextView tvwDescription = convertView.FindViewById<TextView>(Resource.Id.tvwDescription);
            tvwDescription.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            // Only OutsideGeofence gets the "maybe your turn" text; every other type shows "your
            // turn".
            tvwDescription.Text = item.Type == PushNotificationType.OutsideGeofence
                ? Context.GetString(Resource.String.push_type_maybe_your_turn)
                : Context.GetString(Resource.String.push_type_your_turn);

            TextView tvwCreated = convertView.FindViewById<TextView>(Resource.Id.tvwCreated);
            tvwCreated.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            // Created is converted to local time before formatting.
            tvwCreated.Text = DateTimeTool.GetGeneralDateTimePattern(item.Created.ToLocalTime());

            // Both branches set the background, because a recycled row would otherwise keep the
            // background of the notification it showed before.
            if (item.New)
                convertView.SetBackgroundResource(Resource.Drawable.side_nav_bar_hover);
            else
                convertView.SetBackgroundResource(Resource.Drawable.side_nav_bar_normal);

            return convertView;
        }
    }
}
