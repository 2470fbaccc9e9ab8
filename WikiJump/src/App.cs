/*
 * Starts the app on a WebForm page at a fixed start address and tells that page's web view when
 * the app goes to the background or comes back.
 */
using Xamarin.Forms;

using Melbenex;

namespace WikiJump
{
    public partial class App : Application
    {
        public App()
        {
            // Loads the App.xaml resources, including the MelbenexService entry, before MainPage is
            // created.
            InitializeComponent();
            
            // OnSleep and OnResume cast MainPage to WebForm, so a page of any other type here
            // would make those casts throw.
            MainPage = new WebForm("https://start.example/");
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            if(((WebForm)MainPage).GetWebView() != null)
            {
                ((WebForm)MainPage).GetWebView().Internal.UserLeaving();
            }
        }

        protected override void OnResume()
        {
            if(((WebForm)MainPage).GetWebView() != null)
            {
                ((WebForm)MainPage).GetWebView().Internal.UserReturning();
            }
        }
    }
}
