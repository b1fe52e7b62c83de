/*
 * Shows a portrait screen with a toolbar and one block of text, taking all three strings from the
 * launching intent's extras "previousTitle", "title" and "text". OnCreate sets the layout before
 * the two init methods run, because both look up their views by id in that layout. The toolbar's
 * left button shows the calling screen's title and acts as back.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ValneTra.Droid.UserInterface.InfoUI
{
    [Activity(Label = "InfoActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class InfoActivity : AppCompatActivity
    {
        string previousTitle;
        string title;
        string text;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.InfoLayout);

            // GetStringExtra returns null for an extra the caller did not supply.
            previousTitle = Intent.GetStringExtra("previousTitle");
            title = Intent.GetStringExtra("title");
            text = Intent.GetStringExtra("text");
            InitNavigationBar();
            InitTextView();
        }

        private void InitNavigationBar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // Makes the layout's toolbar this activity's action bar.
            this.SetSupportActionBar(toolbar);

            var navigationBarLeftBtn = toolbar.FindViewById<Button>(Resource.Id.navigationBar_leftButton);
            navigationBarLeftBtn.Text = previousTitle;
            // The fonts are loaded from the app's assets folder: the button and body text use
            // Oswald Light, and the title uses Oswald Regular.
            navigationBarLeftBtn.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");
            navigationBarLeftBtn.Click += BtnBack_Click;

            TextView navigationBarTitle = toolbar.FindViewById<TextView>(Resource.Id.navigationBar_title);
            navigationBarTitle.Text = title;
            navigationBarTitle.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Regular.ttf");
        }

        private void InitTextView()
        {
			TextView textView = FindViewById<TextView>(Resource.Id.textView_infoText);
            textView.Text = text;  
            textView.Typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Oswald-Light.ttf");  
        }

        private void BtnBack_Click(object sender, System.EventArgs e)
        {
            // Goes through OnBackPressed, so the left button behaves like the system back button
            // and returns to the calling screen.
            OnBackPressed();
        }
    }
}
