/*
 * Keeps the given web view and records it in A.lastWebView when constructed.
 */
using Xamarin.Forms;

namespace Melbenex
{
    public class Renderer: View
    {
        public WebView webView;
        public Renderer(WebView webView) { 
            this.webView = webView;
            A.lastWebView = webView;
        }
    }
}
