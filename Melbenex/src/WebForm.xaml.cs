/*
 * A page that hosts a web view and forwards page lifecycle events to a platform service. The url
 * constructor navigates only once the web view has a renderer. Appearing and size changes go to
 * whatever Dependency implementation DependencyService resolves.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Melbenex
{
    public interface Dependency
    {
        void OnAppearing(ContentPage content);

        void OnSizeAllocated(ContentPage content);
    }

    [DesignTimeVisible(true)]
    public partial class WebForm : ContentPage
    {
        public WebForm()
        {
            InitializeComponent();
        }

        public WebForm(string url)
        {
            InitializeComponent();

            if (A.IsDebug)
            {
                // In debug builds, a double tap on the loading view hides it.
                var tap = new TapGestureRecognizer();
                tap.NumberOfTapsRequired = 2;
                tap.Tapped += (sender, e) =>
                {
                    ((VisualElement)sender).IsVisible = false;
                };

                loadingView.GestureRecognizers.Add(tap);
            }

            // Navigation waits for the renderer. The OnRenderer setter runs the callback at once
            // if the view is already rendered; otherwise WebView.Rendered runs it later.
            webView.OnRenderer = delegate
            {
                webView.Driver.Navigate(url);
            };
        }

        protected override void OnAppearing()
        {
            var dependency = DependencyService.Get<Dependency>();

            dependency.OnAppearing(this);
        }

        public WebView GetWebView()
        {
            if (webView == null)
            {
                return null;
            }

            return webView;
        }

        protected override bool OnBackButtonPressed()
        {
            // Every path returns true, which tells Xamarin.Forms the press is handled and the page
            // is not popped. What back does is left to the web view's internal driver.
            base.OnBackButtonPressed();

            if (webView == null)
            {
                return true;
            }

            webView.Internal.BackButtonPressed();

            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var dependency = DependencyService.Get<Dependency>();

            dependency.OnSizeAllocated(this);
        }
    }
}
