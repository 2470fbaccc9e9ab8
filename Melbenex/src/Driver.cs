/*
 * Carries the app's requests (navigate, reload) to the page's renderer, and brings renderer and
 * device events back to the page as window CustomEvents. When a main-frame load starts, it shows
 * the loading view and hides the web view, and it reverses both when the load ends; each step
 * happens only if the web view's matching flag is set.
 */
using Newtonsoft.Json;

namespace Melbenex
{
    /// <summary> Drives the browser: what the app asks of the page </summary>
    public class Driver
    {
        readonly WebView webView;

        public Driver(WebView webView)
        {
            this.webView = webView;
        }

        public void Navigate(string url)
        {
            webView.Renderer.Navigate(url);
        }

        public void Reload()
        {
            webView.Renderer.Reload();
        }
    }

    /// <summary>
    /// Receives the renderer's and the device's events. The page hears of them as window events
    /// named "Melbenex.&lt;event&gt;", the details in event.detail.
    /// </summary>
    public class DriverInternal
    {
        readonly WebView webView;

        public string CurrentURL;

        public DriverInternal(WebView webView)
        {
            this.webView = webView;
        }

        public bool IsOuterScrollActive
        {
            get
            {
                // True only while the web view sits inside an outer Forms scroll view; without
                // one, the Adapter's scroll getter gives an empty point and its setter does
                // nothing.
                return webView.scrollView != null;
            }
        }

        private void Dispatch(string name, object detail = null)
        {
            // The detail goes through Json.NET, so Dispatch("battery", new { charging = true,
            // level = 80, source = "ac" }) runs window.dispatchEvent(new
            // CustomEvent("Melbenex.battery", { detail: {"charging":true,"level":80,"source":"ac"}
            // })). With no detail, the detail is null.
            webView.Renderer.EvaluateJavaScript("window.dispatchEvent(new CustomEvent(\"Melbenex." + name + "\", { detail: " + JsonConvert.SerializeObject(detail) + " }));");
        }

        public void Log(string origin, LogLevel level, string source, string text, object[] data)
        {
            // The level goes out as its number (INFO 0, WARNING 1, ERROR 2), not as its name.
            Dispatch("log", new { origin, level = (int)level, source, text, data });
        }

        public void BatteryChange(bool charging, int level, string source)
        {
            Dispatch("battery", new { charging, level, source });
        }

        public void AccelerometerChange(float x, float y, float z)
        {
            Dispatch("accelerometer", new { x, y, z });
        }

        public void AccelerometerShake()
        {
            Dispatch("shake");
        }

        public void BackButtonPressed()
        {
            // Back moves through the page's history and is not sent to the page as an event.
            webView.Renderer.GoBack();
        }

        public void UserLeaving()
        {
            Dispatch("leaving");
        }

        public void UserReturning()
        {
            Dispatch("returning");
        }

        /// <summary> A main-frame load begins: the loading view shows, the page's timers and views go </summary>
        public void NavigationStarted(string url)
        {
            if (webView.UseLoadingView)
                webView.Adapter.SetLoadingViewVisibility(true);
            if (webView.HideWhileLoading)
                webView.Adapter.SetWebViewVisibility(false);

            webView.JSI.Invoke("Base", "ClearAllThreads", null, false);
            webView.JSI.Invoke("View", "ClearOnNavigateViews", null, false);
        }

        public void SetCurrentURL(string url)
        {
            CurrentURL = url;
        }

        public void NavigationEnded(string url)
        {
            if (webView.UseLoadingView)
                webView.Adapter.SetLoadingViewVisibility(false);
            if (webView.HideWhileLoading)
                webView.Adapter.SetWebViewVisibility(true);
        }

        public void NavigationFailed(string url, int statusCode)
        {
            // A failed load reaches the page's error handler only when ReloadErrorOnFail is set;
            // otherwise nothing happens.
            if (webView.ReloadErrorOnFail)
                webView.JSI.Invoke("Base", "connectionError", null, false);
        }
    }
}
