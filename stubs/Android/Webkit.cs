// Stand-in for Android.Webkit: a web view without a script engine. It loads a page over HTTP and
// calls its client back in Android's order, prints each script the page is given, and lets the
// host make the page call prompt() through the chrome client.
using Android.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Android.Webkit
{
    public enum MixedContentHandling { AlwaysAllow = 0 }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        /// <summary>
        /// The data stream is dropped here, so an intercepted response never reaches the page.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, Stream data) { }

        public int StatusCode { get; set; } = 200;
    }

    public class WebResourceError : Java.Lang.Object
    {
        public string Description { get; set; }
    }

    public class JsResult : Java.Lang.Object
    {
        protected readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>();

        /// <summary> What the page's prompt, alert or confirm returns: null when cancelled </summary>
        public Task<string> Answer => answer.Task;

        public void Confirm() => answer.TrySetResult("");
        public void Cancel() => answer.TrySetResult(null);
    }

    public class JsPromptResult : JsResult
    {
        public void Confirm(string result) => answer.TrySetResult(result);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) => false;
    }

    public class WebView : Android.Views.ViewGroup
    {
        public static readonly List<WebView> All = new List<WebView>();
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly List<string> history = new List<string>();
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();

        public WebView(Context context) : base(context)
        {
            lock (All)
                All.Add(this);
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chrome = client;

        public void LoadUrl(string url)
        {
            history.Add(url);
            Load(url);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Print("html", baseUrl);
        }

        public void Reload() => Load(Url);

        public void GoBack()
        {
            if (history.Count < 2)
                return;
            history.RemoveAt(history.Count - 1);
            Load(history[history.Count - 1]);
        }

        /// <summary>
        /// Does nothing here; Android moves to the next page in its history.
        /// </summary>
        public void GoForward() { }

        public void ClearCache(bool includeDiskFiles) { }

        /// <summary>
        /// The script is only printed and resultCallback is never called; Android runs the script
        /// and passes its result to the callback.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Print("script", script);

        /// <summary> The page calls prompt(message, defaultValue): the answer is what the chrome client confirms </summary>
        public Task<string> Prompt(string message, string defaultValue)
        {
            var result = new JsPromptResult();
            Host.Post(() =>
            {
                if (!chrome.OnJsPrompt(this, Url, message, defaultValue, result))
                    result.Cancel();
            });
            return result.Answer;
        }

        void Print(string kind, string text) => Host.Print((Context is Android.App.Activity ? "" : "service ") + kind, text);

        /// <summary> Fetches the page off the main thread, then calls the client back on it </summary>
        void Load(string url)
        {
            Print("navigate", url);
            var request = new Request(url);
            Host.Hold();
            Task.Run(async () =>
            {
                WebResourceResponse response = client.ShouldInterceptRequest(this, request), failed = null;
                string error = null;
                try
                {
                    if (response == null)
                    {
                        var reply = await http.GetAsync(url);
                        if ((int)reply.StatusCode >= 400)
                            failed = new WebResourceResponse("text/html", "UTF-8", null) { StatusCode = (int)reply.StatusCode };
                    }
                }
                catch (Exception e)
                {
                    error = (e.InnerException ?? e).Message;
                }

                Host.Post(() =>
                {
                    Url = url;
                    client.OnPageStarted(this, url, null);
                    if (error != null)
                    {
                        Print("load error", url + ": " + error);
                        client.OnReceivedError(this, request, new WebResourceError { Description = error });
                    }
                    else if (failed != null)
                    {
                        Print("load error", url + ": HTTP " + failed.StatusCode);
                        client.OnReceivedHttpError(this, request, failed);
                    }
                    else
                        Print("loaded", url);
                    client.OnPageFinished(this, url);
                });
                Host.Release();
            });
        }

        class Request : IWebResourceRequest
        {
            public Request(string url) => Url = Android.Net.Uri.Parse(url);

            public Android.Net.Uri Url { get; }
            public bool IsForMainFrame => true;
        }
    }
}
