// Stand-in for SlidingMenuSharp: a left and a right menu built from layouts, attached to the activity's
// window so that the activity finds their views; one is open at a time, and closing raises Closed.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace SlidingMenuSharp
{
    public enum SlideStyle
    {
        Window = 0,
        Content = 1
    }

    public enum MenuMode
    {
        Left = 0,
        Right = 1,
        LeftRight = 2
    }

    public enum TouchMode
    {
        Margin = 0,
        Fullscreen = 1,
        None = 2
    }

    public class SlidingMenu : FrameLayout
    {
        private readonly FrameLayout menu;
        private readonly FrameLayout secondaryMenu;

        public SlidingMenu(Context context) : base(context)
        {
            this.menu = new FrameLayout(context) { Visibility = Android.Views.ViewStates.Gone };
            this.secondaryMenu = new FrameLayout(context) { Visibility = Android.Views.ViewStates.Gone };
            this.AddView(this.menu);
            this.AddView(this.secondaryMenu);
        }

        public event EventHandler Closed;

        public int BehindOffsetRes { get; set; }

        public float BehindScrollScale { get; set; }

        public int ShadowWidthRes { get; set; }

        public int ShadowDrawableRes { get; set; }

        public MenuMode Mode { get; set; }

        public TouchMode TouchModeAbove { get; set; }

        /// <summary>The open menu's views, or null when the content shows.</summary>
        internal FrameLayout OpenMenu
        {
            get { return this.menu.Visibility == Android.Views.ViewStates.Visible ? this.menu : this.secondaryMenu.Visibility == Android.Views.ViewStates.Visible ? this.secondaryMenu : null; }
        }

        /// <summary>
        /// The slide style is ignored and this view is only added to the window, while the library
        /// uses it to choose whether the whole window or only the content slides.
        /// </summary>
        public void AttachToActivity(Activity activity, SlideStyle slideStyle)
        {
            activity.Window.AddView(this);
        }

        /// <summary>
        /// The body is empty here, so the view is not taken out of touch handling, unlike the
        /// library, which ignores swipes that start on an ignored view.
        /// </summary>
        public void AddIgnoredView(View view)
        {
        }

        public void SetMenu(int res)
        {
            LayoutInflater.From(this.Context).Inflate(res, this.menu);
        }

        public void SetSecondaryMenu(int res)
        {
            LayoutInflater.From(this.Context).Inflate(res, this.secondaryMenu);
        }

        public void ShowMenu()
        {
            this.secondaryMenu.Visibility = Android.Views.ViewStates.Gone;
            this.menu.Visibility = Android.Views.ViewStates.Visible;
        }

        public void ShowSecondaryMenu()
        {
            this.menu.Visibility = Android.Views.ViewStates.Gone;
            this.secondaryMenu.Visibility = Android.Views.ViewStates.Visible;
        }

        public void ShowContent(bool animate)
        {
            if (this.OpenMenu == null)
                return;
            this.menu.Visibility = Android.Views.ViewStates.Gone;
            this.secondaryMenu.Visibility = Android.Views.ViewStates.Gone;
            if (this.Closed != null)
                this.Closed(this, EventArgs.Empty);
        }
    }
}
