using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Melbenex.Tests
{
    public class DriverTests
    {
        readonly WebForm page;
        readonly WebView webView;
        readonly RecordingRenderer renderer;

        public DriverTests()
        {
            TestPlatform.Init();
            page = new WebForm("http://127.0.0.1:1/start");
            webView = RecordingRenderer.Rendered(page.GetWebView(), out renderer);
        }

        RecordingAdapter Adapter => (RecordingAdapter)webView.Adapter;

        [Fact]
        public void Page_navigates_once_rendered_and_links_through_the_driver()
        {
            Assert.Equal(new[] { "http://127.0.0.1:1/start" }, renderer.Navigations);
            webView.JSI.Invoke("Base_link", "[\"http://127.0.0.1:1/next\"]");
            Assert.Equal("http://127.0.0.1:1/next", renderer.Navigations[1]);
        }

        [Fact]
        public void Navigation_shows_loading_and_clears_timers_and_views()
        {
            webView.HideWhileLoading = true;
            webView.JSI.Invoke("View_create", "[\"label\", \"temporary\", \"Melbenex_WebView_AbsoluteView\", true]");
            Assert.Equal(2, webView.absoluteView.Children.Count);
            webView.JSI.Invoke("Base_setTimeout", "[200, \"function (){ stale(); }\"]");

            webView.Internal.NavigationStarted("http://127.0.0.1:1/next");
            Assert.True(Adapter.LoadingVisible);
            Assert.False(Adapter.WebViewVisible);
            Assert.Single(webView.absoluteView.Children);
            Assert.False(renderer.Evaluated("stale()", 500));

            webView.Internal.SetCurrentURL("http://127.0.0.1:1/next");
            webView.Internal.NavigationEnded("http://127.0.0.1:1/next");
            Assert.Equal("http://127.0.0.1:1/next", webView.Internal.CurrentURL);
            Assert.False(Adapter.LoadingVisible);
            Assert.True(Adapter.WebViewVisible);
            Assert.False(webView.Internal.IsOuterScrollActive);
        }

        [Fact]
        public void Failed_navigation_asks_to_retry_and_reloads()
        {
            string alert = null;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (sender, arguments) =>
            {
                alert = arguments.Title;
                arguments.SetResult(true);
            });
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, true);
            try
            {
                webView.ReloadErrorOnFail = false;
                webView.Internal.NavigationFailed("http://127.0.0.1:1/start", 0);
                Assert.Null(alert);

                webView.ReloadErrorOnFail = true;
                webView.Internal.NavigationFailed("http://127.0.0.1:1/start", 500);
                Assert.Equal("Connection Error", alert);
                Assert.Equal(1, renderer.Reloads);
                Assert.True(Adapter.LoadingVisible);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            }
        }

        [Fact]
        public void Back_button_goes_back_in_the_web_view()
        {
            Assert.True(page.SendBackButtonPressed());
            Assert.Equal(1, renderer.Backs);
        }

        [Fact]
        public void App_and_device_events_reach_the_page()
        {
            var app = (WikiJump.App)Application.Current;
            var appRenderer = new RecordingRenderer();
            var appWebView = ((WebForm)app.MainPage).GetWebView();
            appWebView.Init(appRenderer, typeof(RecordingAdapter));
            app.SendSleep();
            app.SendResume();
            Assert.Contains("window.dispatchEvent(new CustomEvent(\"Melbenex.leaving\", { detail: null }));", appRenderer.Scripts);
            Assert.Contains("window.dispatchEvent(new CustomEvent(\"Melbenex.returning\", { detail: null }));", appRenderer.Scripts);

            Battery.Set(0.5, BatteryState.Charging, BatteryPowerSource.Usb);
            Battery.Set(0.4, BatteryState.Charging, BatteryPowerSource.Usb);
            Battery.Set(0.4, BatteryState.Discharging, BatteryPowerSource.Battery);
            Assert.Contains("{\"charging\":true,\"level\":50,\"source\":\"Usb\"}", string.Join("\n", renderer.Scripts));
            Assert.DoesNotContain("\"level\":40,\"source\":\"Usb\"", string.Join("\n", renderer.Scripts));
            Assert.Contains("{\"charging\":false,\"level\":40,\"source\":\"Battery\"}", string.Join("\n", renderer.Scripts));

            Accelerometer.Report(1, 2, 3);
            Accelerometer.Shake();
            A.Log(LogLevel.WARNING, "Tests", "logged");
            Assert.True(renderer.Evaluated("\"Melbenex.accelerometer\", { detail: {\"x\":1.0,\"y\":2.0,\"z\":3.0} }"));
            Assert.True(renderer.Evaluated("\"Melbenex.shake\""));
            Assert.True(renderer.Evaluated("\"Melbenex.log\", { detail: {\"origin\":\"Native\",\"level\":1,\"source\":\"Tests\",\"text\":\"logged\",\"data\":[]} }"));
        }
    }
}
