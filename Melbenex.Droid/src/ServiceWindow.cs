using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Melbenex.Droid
{
    /// <summary>
    /// A service web view (no Forms page) that opens the url, and the overlay window that can show
    /// it over other apps.
    /// </summary>
    public class ServiceWindow
    {
        public readonly WebView webView = new WebView(true);
        readonly Renderer renderer;
        bool shown;

        public ServiceWindow(Context context, string url)
        {
            webView.JSI.IsService = true;
            renderer = new Renderer(context, webView);
            webView.Driver.Navigate(url);
        }

        public void Visibility(bool visible)
        {
            if (visible == shown) return;
            shown = visible;

            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            if (visible)
                windowManager.AddView((View)renderer.NativeControl, new WindowManagerLayoutParams(WindowManagerTypes.ApplicationOverlay, WindowManagerFlags.NotFocusable));
            else
                windowManager.RemoveView((View)renderer.NativeControl);
        }
    }
}
