// Stand-in for Xamarin.Android.Support.v7.AppCompat: AppCompatActivity, Toolbar and SwitchCompat.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        internal Android.Support.V7.Widget.Toolbar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.SupportActionBar = toolbar;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attribute set and style are ignored here, while the support library applies them to
        /// the switch.
        /// </summary>
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }
    }
}
