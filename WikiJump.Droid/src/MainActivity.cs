/*
 * Starts the WikiJump Android app. Xamarin.Forms is initialized before the shared App is built,
 * the activity is handed to the Melbenex helper, and then the app is loaded; permission results go
 * to the Melbenex platform helper before the base activity handles them.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Melbenex;
using Melbenex.Droid;

namespace WikiJump.Droid
{
    [Activity(Label = "WikiJump", Icon = "@mipmap/icon", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // The app comes first: its App.xaml holds the Service Uri the background job is
            // scheduled with.
            var app = new App();
            A.Helper.Init(this);
            LoadApplication(app);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            HelperPlatform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
