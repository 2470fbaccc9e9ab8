using Xamarin.Forms;

namespace Melbenex
{
    /// <summary> Banner de anúncio na página; cada plataforma o renderiza </summary>
    public class AdmobBannerView : View
    {
        public string unitId;
        public string unitSize;
        public double width;
        public bool isLoading;
        public IWebView webView;
        public string viewName;

        public void Loaded()
        {
            isLoading = false;
        }

        /// <summary> A banner that can't load is taken off the page </summary>
        public void Failed(int code)
        {
            isLoading = false;
            webView.JSI.Invoke("Admob", "Banner_hide", new object[] { viewName }, false);
        }
    }
}
