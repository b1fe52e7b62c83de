/*
 * Lets other code watch raw touches on a Google map without taking them from the map. The
 * fragment's root view becomes a frame that raises an event for each touch and then passes the
 * touch on to the map view inside it.
 */
using System;
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ValneTra.Droid.UserInterface.MiscUI
{
    /// <summary>
    /// MapFragment whose map view is wrapped in a touch surface that reports each touch before the map gets it.
    /// </summary>
    public class TouchableMapFragment : MapFragment
    {
        public TouchSurface Surface { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View mapView = base.OnCreateView(inflater, container, savedInstanceState);
            // Surface stays null until the view is created, so handlers can only be attached after
            // OnCreateView has run.
            Surface = new TouchSurface(Activity);
            Surface.AddView(mapView);
            return Surface;
        }

        public class TouchSurface : FrameLayout
        {
            public TouchSurface(Context context) : base(context)
            {
            }

            public event EventHandler<MotionEvent> Touched;

            public override bool DispatchTouchEvent(MotionEvent e)
            {
                if (Touched != null)
                {
                    Touched(this, e);
                }
                // The base result is returned so the map still handles every touch; handlers can
                // only watch, not consume.
                return base.DispatchTouchEvent(e);
            }
        }
    }
}
