/*
 * Checks how the web view driver reacts to navigation, load failures, the back button and app or
 * device events. It uses the shared phone page, the bridge to trigger links and create views, and
 * the printed host output to observe results. Settings changed on the shared web view are set back
 * where later tests depend on them.
 */
using Android;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Melbenex.Tests
{
    public class DriverTests
    {
        readonly WebView webView = Phone.WebView;
        readonly int mark = Phone.Mark();

        /// <summary>
        /// Navigates through the bridge's `Base_link` to a path on the local echo server.
        /// </summary>
        void Link(string path) => webView.JSI.Invoke("Base_link", JsonConvert.SerializeObject(new[] { Phone.Server + path }));

        /// <summary>
        /// Reads the named page element's `IsVisible` inside `Host.Run`.
        /// </summary>
        bool Shown(string name) => Host.Run(() => Phone.Page.FindByName<VisualElement>(name).IsVisible);

        [Fact]
        public void Navigation_shows_loading_and_clears_timers_and_views()
        {
            webView.HideWhileLoading = true;
            // Creates two views, a label whose fourth argument is `true` and an unknown button
            // type. The test expects two children and no `[crash]` print.
            webView.JSI.Invoke("View_create", "[\"label\", \"temporary\", \"Melbenex_WebView_AbsoluteView\", true]");
            webView.JSI.Invoke("View_create", "[\"button\", \"unknown\", \"Melbenex_WebView_AbsoluteView\"]");
            Host.Idle();
            Assert.Equal(2, webView.absoluteView.Children.Count);
            Assert.False(Phone.Printed(mark, "[crash]", 0));
            webView.JSI.Invoke("Base_setTimeout", "[300, \"function (){ stale(); }\"]");

            // Starting a navigation must show the loading view, hide the renderer, remove one of
            // the two views, and drop the pending 300 ms timer, which never prints within 600 ms.
            Host.Run(() => webView.Internal.NavigationStarted(Phone.Server + "next"));
            Host.Idle();
            Assert.True(Shown("loadingView"));
            Assert.False(webView.rendererView.IsVisible);
            Assert.Single(webView.absoluteView.Children);
            Assert.False(Phone.Printed(mark, "stale()", 600));

            Link("next");
            Assert.True(Phone.Printed(mark, "[loaded] " + Phone.Server + "next"));
            Host.Idle();
            Assert.False(Shown("loadingView"));
            Assert.True(webView.rendererView.IsVisible);
            // Outer scroll is off by default and only active when `OuterScroll` is set, as the
            // next line checks.
            Assert.False(webView.Internal.IsOuterScrollActive);
            Assert.True(new WebView { OuterScroll = true }.Internal.IsOuterScrollActive);
            // Restored because the web view is shared with the other tests.
            webView.HideWhileLoading = false;
        }

        [Fact]
        public void Failed_navigation_asks_to_retry_and_reloads()
        {
            webView.ReloadErrorOnFail = false;
            Link("missing");
            Assert.True(Phone.Printed(mark, "[load error] " + Phone.Server + "missing: HTTP 404"));
            Host.Idle();
            // With `ReloadErrorOnFail` off, a 404 is printed as a load error but no dialog
            // appears.
            Assert.False(Phone.Printed(mark, "[dialog] Connection Error", 0));

            webView.ReloadErrorOnFail = true;
            Link("missing");
            Assert.True(Phone.Printed(mark, "[dialog] Connection Error: Please, retry in a few minutes. [Retry] [Exit]"));
            // Takes a new mark so that the next assertions only see what follows the tap on Retry.
            var retried = Phone.Mark();
            Host.Tap("Retry");
            Assert.True(Phone.Printed(retried, "[navigate] " + Phone.Server + "missing"));
            // Retry navigates to the same missing URL, which fails again and shows the dialog
            // again. Exit closes it.
            Assert.True(Phone.Printed(retried, "[dialog] Connection Error"));
            Host.Tap("Exit");
        }

        [Fact]
        public void Back_button_goes_back_in_the_web_view()
        {
            Link("one");
            Link("two");
            Assert.True(Phone.Printed(mark, "[loaded] " + Phone.Server + "two"));
            var back = Phone.Mark();
            Host.Back();
            // Back after two links must navigate to the first one.
            Assert.True(Phone.Printed(back, "[navigate] " + Phone.Server + "one"));
        }

        [Fact]
        public void App_and_device_events_reach_the_page()
        {
            Host.Pause();
            Host.Resume();
            Assert.True(Phone.Printed(mark, "[script] window.dispatchEvent(new CustomEvent(\"Melbenex.leaving\", { detail: null }));"));
            Assert.True(Phone.Printed(mark, "[script] window.dispatchEvent(new CustomEvent(\"Melbenex.returning\", { detail: null }));"));

            Battery.Set(0.5, BatteryState.Charging, BatteryPowerSource.Usb);
            // Only the level changes here while the source stays Usb. The test expects no event
            // printed for this state.
            Battery.Set(0.4, BatteryState.Charging, BatteryPowerSource.Usb);
            Battery.Set(0.4, BatteryState.Discharging, BatteryPowerSource.Battery);
            Assert.True(Phone.Printed(mark, "{\"charging\":true,\"level\":50,\"source\":\"Usb\"}"));
            Assert.True(Phone.Printed(mark, "{\"charging\":false,\"level\":40,\"source\":\"Battery\"}"));
            Assert.False(Phone.Printed(mark, "\"level\":40,\"source\":\"Usb\"", 0));

            // Accelerometer readings reach the page only after monitoring is switched on.
            webView.JSI.Invoke("User_Accelerometer_monitoring", "[true]");
            Accelerometer.Report(1, 2, 3);
            Accelerometer.Shake();
            A.Log(LogLevel.WARNING, "Tests", "logged");
            Assert.True(Phone.Printed(mark, "\"Melbenex.accelerometer\", { detail: {\"x\":1.0,\"y\":2.0,\"z\":3.0} }"));
            Assert.True(Phone.Printed(mark, "\"Melbenex.shake\""));
            // A native log entry is forwarded as a `Melbenex.log` event whose detail holds origin,
            // level, source, text and data.
            Assert.True(Phone.Printed(mark, "\"Melbenex.log\", { detail: {\"origin\":\"Native\",\"level\":1,\"source\":\"Tests\",\"text\":\"logged\",\"data\":[]} }"));
        }
    }
}
