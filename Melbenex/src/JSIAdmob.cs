namespace Melbenex
{
    /// <summary> Anúncios: sem anúncios por padrão, as plataformas trazem os seus </summary>
    public class JSIAdmob : JSIModule
    {
        public JSIAdmob(IWebView webView) : base(webView) { }
    }
}
