/*
 * Hosts a Melbenex WebView element on Android by wrapping a CustomWebView native control and
 * reporting its events back to the element's WebView object. CreateControl must run before
 * RenderControl, since RenderControl reads both the Control and webView fields that CreateControl
 * sets. RenderControl attaches a WebViewClient, which turns main-frame loads into
 * NavigationStarted, NavigationEnded and NavigationFailed calls and serves the "xhttp", "xhttps"
 * and "local" schemes itself. It also attaches a ChromeClient, which routes prompt() calls
 * starting with "Melbenex:" into webView.JSI and shows native dialogs otherwise. A separate scroll
 * view renderer turns off overscroll.
 */
using System;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Melbenex.Renderer), typeof(Melbenex.Droid.Renderer))]
[assembly: ExportRenderer(typeof(Melbenex.CustomScrollView), typeof(Melbenex.Droid.CustomScrollViewRenderer))]

namespace Melbenex.Droid
{

    /// <summary>
    /// Built either by Xamarin, with the native view created later in OnElementChanged, or directly
    /// with a WebView, which creates and configures the control at once.
    /// </summary>
    public class Renderer : ViewRenderer<Melbenex.Renderer, CustomWebView>, IRenderer
    {
        WebView webView;
        CustomWebViewClient webViewClient;
        CustomChromeClient chromeClient;

        public readonly Context context;
        /// <summary>
        /// This field is what every method here uses; SetNativeControl hands the same instance to
        /// the base renderer.
        /// </summary>
        CustomWebView Control;

        public object Page => A.Helper.GetPageFromView(Element);
        /// <summary>
        /// The cast throws if the context passed to the constructor is not an Activity.
        /// </summary>
        public object NativePage => (Android.App.Activity)context;
        public object NativeControl => Control;

        public Renderer(Context context) : base(context) => this.context = context;

        public Renderer(Context context, WebView webView) : base(context)
        {
            this.context = context;
            CreateControl(webView);
            RenderControl();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Melbenex.Renderer> e)
        {
            base.OnElementChanged(e);

            // The native view is built only once per renderer; later element changes reuse it.
            if (Control == null)
            {
                CreateControl(Element.webView);
                SetNativeControl(Control);
            }

            // Each new element reruns RenderControl, which replaces both clients and calls
            // Rendered again.
            if (e.NewElement != null)
            {
                RenderControl();
            }
            if (e.OldElement != null)
            {
                webViewClient = null;
                chromeClient = null;
            }
        }

        public void CreateControl(WebView webView)
        {
            Control = new CustomWebView(context, webView);
            this.webView = webView;
            // webView is stored before Init so that Init, given this renderer, can already reach
            // it through the renderer.
            webView.Init(this, typeof(Adapter));
        }

        public void RenderControl()
        {
            Control.OverScrollMode = Android.Views.OverScrollMode.Never;
            // JavaScript must be on for EvaluateJavaScript and for the prompt-based "Melbenex:"
            // bridge in CustomChromeClient.
            Control.Settings.JavaScriptEnabled = true;
            Control.Settings.LoadWithOverviewMode = true;
            Control.Settings.SetSupportZoom(false);
            Control.Settings.BuiltInZoomControls = true;

            // Both clients hold the WebView object, not the Android control, so navigation events
            // and bridge calls reach it.
            webViewClient = new CustomWebViewClient(webView);
            chromeClient = new CustomChromeClient(webView);
            Control.SetWebViewClient(webViewClient);
            Control.SetWebChromeClient(chromeClient);
            Control.Settings.MixedContentMode = Android.Webkit.MixedContentHandling.AlwaysAllow;
            // Called last, once the settings and clients are in place.
            webView.Rendered();
        }

        public void Navigate(string url) => A.Helper.RunOnMainThread(_ => Control.LoadUrl(url));

        /// <summary>
        /// The HTML is loaded as UTF-8 text with a null history URL; relative links resolve against
        /// baseUrl, which is "about:blank" unless given.
        /// </summary>
        public void LoadHTML(string html, string baseUrl = "about:blank") => A.Helper.RunOnMainThread(_ => Control.LoadDataWithBaseURL(baseUrl, html, "text/html; charset=UTF-8", "UTF-8", null));

        public void Reload()
        {
            // ClearCache(true) also drops disk-cached files, so the reload fetches resources
            // again.
            Control.ClearCache(true);
            Control.Reload();
        }

        public void GoBack() => Control.GoBack();

        public void GoForward() => Control.GoForward();

        public void EvaluateJavaScript(string script) => A.Helper.RunOnMainThread(_ => Control.EvaluateJavascript(script, null));

        public void EvaluateJavaScript(string script, Action<string> callback) => A.Helper.RunOnMainThread(_ => Control.EvaluateJavascript(script, new EvaluateJavaScriptValueCallback(callback)));

        class EvaluateJavaScriptValueCallback : Java.Lang.Object, IValueCallback
        {
            Action<string> callback;

            public EvaluateJavaScriptValueCallback(Action<string> callback) => this.callback = callback;

            /// <summary>
            /// Results arrive JSON-encoded, so the surrounding quotes are trimmed: a script
            /// returning "abc" arrives as "\"abc\"" and is passed on as abc, 42 stays "42", and a
            /// null value becomes "".
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object value) => callback?.Invoke(value == null ? "" : value?.ToString().Trim('"'));
        }

        internal class CustomWebViewClient : WebViewClient
        {
            WebView webView;
            /// <summary>
            /// Set by the first main-frame request and cleared in OnPageFinished, so
            /// NavigationStarted fires once per page load rather than once per redirect or
            /// resource.
            /// </summary>
            bool isLoading;

            public CustomWebViewClient(WebView webView) => this.webView = webView;

            public override WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView sender, IWebResourceRequest request)
            {
                var url = request.Url.ToString();
                if (url.StartsWith("xhttp://") || url.StartsWith("xhttps://"))
                {
                    try
                    {
                        using var ws = new System.Net.WebClient();
                        return new WebResourceResponse("", "", new System.IO.MemoryStream(ws.DownloadData(url[1..])));
                    }
                    catch
                    {
                        return null;
                    }
                }
                else if (url.StartsWith("local://"))
                {
                    // Only files inside the app's data folder are served
                    var path = System.IO.Path.GetFullPath(url[8..]);
                    if (!path.StartsWith(JSIEnviorement.Path_data()) || !System.IO.File.Exists(path)) return null;
                    return new WebResourceResponse("", "", new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path)));
                }
                // Requests to the schemes above return early and never trigger NavigationStarted.
                var requestAction = base.ShouldInterceptRequest(sender, request);

                // Subframe and resource requests, and any request while a load is already
                // underway, pass through without events.
                if (isLoading || !request.IsForMainFrame)
                {
                    return requestAction;
                }

                isLoading = true;
                webView.Internal.NavigationStarted(url);
                return requestAction;
            }

            public override void OnPageStarted(global::Android.Webkit.WebView sender, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(sender, url, favicon);

                // The current URL is updated at every page start, including ones where
                // NavigationStarted was skipped.
                webView.Internal.SetCurrentURL(url);
            }

            public override void OnPageFinished(global::Android.Webkit.WebView sender, string url)
            {
                base.OnPageFinished(sender, url);

                isLoading = false;
                webView.Internal.NavigationEnded(url);
            }

            public override void OnReceivedHttpError(global::Android.Webkit.WebView sender, IWebResourceRequest request, WebResourceResponse response)
            {
                base.OnReceivedHttpError(sender, request, response);

                // Errors from subframes and resources are ignored; only the page itself counts as
                // a failed navigation.
                if (!request.IsForMainFrame) return;

                var url = request.Url.ToString();
                var statusCode = response.StatusCode;
                webView.Internal.NavigationFailed(url, statusCode);
            }

            public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);

                if (!request.IsForMainFrame) return;

                var url = request.Url.ToString();
                // Connection-level errors have no HTTP status, so 0 is reported to tell them apart
                // from the HTTP failures above.
                webView.Internal.NavigationFailed(url, 0);
            }
        }

        internal class CustomChromeClient : WebChromeClient
        {
            WebView webView;

            public CustomChromeClient(WebView webView) => this.webView = webView;

            public override bool OnJsPrompt(global::Android.Webkit.WebView webview, string url, string prompt, string defaultValue, JsPromptResult completionHandler)
            {
                // The length check keeps the slice from throwing on short prompts. A prompt of
                // "Melbenex:foo" skips the dialog and calls JSI.Invoke("foo", defaultValue), whose
                // return value becomes the result of the page's prompt() call.
                if (prompt.Length < 9 || prompt[0..9] != "Melbenex:")
                {
                    var context = webview.Context;
                    var input = new EditText(context)
                    {
                        InputType = Android.Text.InputTypes.ClassText,
                        Text = defaultValue ?? ""
                    };
                    input.SetLines(1);
                    input.SetMaxLines(1);

                    var dialog = new Android.App.AlertDialog.Builder(context)
                                .SetTitle(prompt)
                                .SetView(input)
                                .SetPositiveButton("Ok", (senderAlert, args) => { completionHandler.Confirm(input.Text.ToString()); })
                                .SetNegativeButton("Cancel", (senderAlert, args) => { completionHandler.Cancel(); })
                                .Create();
                    // Outside taps do not dismiss the dialog, leaving the Ok and Cancel buttons to
                    // settle completionHandler.
                    dialog.SetCanceledOnTouchOutside(false);
                    dialog.Show();
                    // Returning true tells the WebView that the app settles the prompt result
                    // itself.
                    return true;
                }

                completionHandler.Confirm(webView.JSI.Invoke(prompt[9..], defaultValue));
                return true;
            }

            public override bool OnJsAlert(global::Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                var dialog = new Android.App.AlertDialog.Builder(view.Context)
                            .SetTitle("")
                            .SetMessage(message)
                            .SetPositiveButton("Ok", (senderAlert, args) => { result.Confirm(); })
                            .Create();
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
                return true;
            }

            public override bool OnJsConfirm(global::Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                // Ok makes the page's confirm() return true and Cancel makes it return false.
                var dialog = new Android.App.AlertDialog.Builder(view.Context)
                            .SetTitle("")
                            .SetMessage(message)
                            .SetPositiveButton("Ok", (senderAlert, args) => { result.Confirm(); })
                            .SetNegativeButton("Cancel", (senderAlert, args) => { result.Cancel(); })
                            .Create();
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
                return true;
            }
        }
    }

    /// <summary>
    /// When the outer scroll is not active, each intercepted touch makes this view ask its parents
    /// not to intercept, so the web content keeps the gesture.
    /// </summary>
    public class CustomWebView : Android.Webkit.WebView
    {
        WebView webView;

        public CustomWebView(Context context, WebView webView) : base(context) => this.webView = webView;

        public override bool OnInterceptTouchEvent(Android.Views.MotionEvent e)
        {
            if (!webView.Internal.IsOuterScrollActive) RequestDisallowInterceptTouchEvent(true);
            return base.OnInterceptTouchEvent(e);
        }
    }

    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        /// <summary>
        /// Overscroll effects are turned off as soon as the native scroll view is created.
        /// </summary>
        public CustomScrollViewRenderer(Context context) : base(context) => OverScrollMode = Android.Views.OverScrollMode.Never;

        protected override void OnElementChanged(VisualElementChangedEventArgs e) => base.OnElementChanged(e);
    }
}
