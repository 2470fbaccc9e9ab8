using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Melbenex.Tests
{
    /// <summary> Forms' platform for the tests: the calling thread is the main thread </summary>
    class TestPlatform : IPlatformServices, ISystemResourcesProvider
    {
        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => "Test";
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => input;
        public string GetMD5Hash(string input) => input;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        public void StartTimer(TimeSpan interval, Func<bool> callback) { }
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public static void Init()
        {
            if (Application.Current != null)
                return;
            var platform = new TestPlatform();
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            Application.Current = new WikiJump.App();
        }
    }

    /// <summary> Records what the web view asks of its renderer </summary>
    class RecordingRenderer : IRenderer
    {
        public readonly List<string> Scripts = new List<string>(), Navigations = new List<string>();
        public int Reloads, Backs;
        public object Page { get; set; }
        public object NativePage => null;
        public object NativeControl => null;
        public void Navigate(string url) { lock (Navigations) Navigations.Add(url); }
        public void LoadHTML(string html, string baseUrl = "about:blank") { }
        public void Reload() => Reloads++;
        public void GoBack() => Backs++;
        public void GoForward() { }
        public void EvaluateJavaScript(string script) { lock (Scripts) Scripts.Add(script); }
        public void EvaluateJavaScript(string script, Action<string> callback) => EvaluateJavaScript(script);

        public bool Evaluated(string part, int milliseconds = 3000)
        {
            for (var waited = 0; waited <= milliseconds; waited += 20, Thread.Sleep(20))
                lock (Scripts)
                    if (Scripts.Exists(s => s.Contains(part)))
                        return true;
            return false;
        }

        /// <summary> A web view built by the project's classes, rendered through this renderer </summary>
        public static WebView Rendered(WebView webView, out RecordingRenderer renderer)
        {
            TestPlatform.Init();
            renderer = new RecordingRenderer { Page = A.Helper.GetPageFromView(webView) };
            webView.Init(renderer, typeof(RecordingAdapter));
            webView.Rendered();
            return webView;
        }
    }

    class RecordingAdapter : IAdapter
    {
        public bool LoadingVisible, WebViewVisible = true;
        public RecordingAdapter(WebView webView) { }
        public System.Drawing.PointF GetClientAreaSize() => System.Drawing.PointF.Empty;
        public System.Drawing.PointF GetScrollViewScrollPosition() => System.Drawing.PointF.Empty;
        public void SetScrollViewScrollPosition(System.Drawing.PointF position) { }
        public System.Drawing.PointF GetWebViewSize() => System.Drawing.PointF.Empty;
        public void SetWebViewSize(System.Drawing.PointF size) { }
        public void SetWebViewSizeToClientArea() { }
        public bool GetWebViewVisibility() => WebViewVisible;
        public void SetWebViewVisibility(bool visible) => WebViewVisible = visible;
        public bool GetLoadingViewVisibility() => LoadingVisible;
        public void SetLoadingViewVisibility(bool visible) => LoadingVisible = visible;
    }
}
