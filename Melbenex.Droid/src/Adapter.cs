using System.Drawing;
using Xamarin.Forms;

namespace Melbenex.Droid
{
    /// <summary>
    /// The web view's Forms views: the loading view is the page's element named LoadingViewName,
    /// the web view is the renderer's view and the scroll view the outer one. Changes run on the
    /// main thread.
    /// </summary>
    public class Adapter : IAdapter
    {
        WebView webView;

        public Adapter(WebView webView) => this.webView = webView;

        Page Page => A.Helper.GetPageFromView(webView);

        VisualElement LoadingView => Page?.FindByName<VisualElement>(webView.LoadingViewName);

        public PointF GetClientAreaSize() => new PointF((float)Page.Width, (float)Page.Height);

        public PointF GetScrollViewScrollPosition() => webView.scrollView == null ? PointF.Empty : new PointF((float)webView.scrollView.ScrollX, (float)webView.scrollView.ScrollY);

        public void SetScrollViewScrollPosition(PointF position) => A.Helper.RunOnMainThread(() => webView.scrollView?.ScrollToAsync(position.X, position.Y, false));

        public PointF GetWebViewSize() => new PointF((float)webView.rendererView.Width, (float)webView.rendererView.Height);

        public void SetWebViewSize(PointF size) => A.Helper.RunOnMainThread(() =>
        {
            webView.rendererView.WidthRequest = size.X;
            webView.rendererView.HeightRequest = size.Y;
        });

        public void SetWebViewSizeToClientArea() => SetWebViewSize(GetClientAreaSize());

        public bool GetWebViewVisibility() => webView.rendererView.IsVisible;

        public void SetWebViewVisibility(bool visible) => A.Helper.RunOnMainThread(() => webView.rendererView.IsVisible = visible);

        public bool GetLoadingViewVisibility() => LoadingView?.IsVisible == true;

        public void SetLoadingViewVisibility(bool visible) => A.Helper.RunOnMainThread(() =>
        {
            if (LoadingView != null)
                LoadingView.IsVisible = visible;
        });
    }
}
