/*
 * Declares two interfaces: a renderer that loads pages, navigates and runs scripts, and a web view
 * that exposes its renderer with related objects plus loading and scrolling options as settable
 * properties.
 */
using System;

namespace Melbenex {
	public interface IRenderer {
		object Page { get; }
		object NativePage { get; }
		object NativeControl { get; }
		void Navigate (string url);
		/// <summary>
		/// When the caller gives no baseUrl, "about:blank" is used.
		/// </summary>
		void LoadHTML (string html, string baseUrl = "about:blank");
		void Reload ();
		void GoBack ();
		void GoForward ();
		void EvaluateJavaScript (string script);
		/// <summary>
		/// Unlike the overload above, this one takes a callback that receives a string.
		/// </summary>
		void EvaluateJavaScript (string script, Action<string> callback);
	}

	public interface IWebView {
		IRenderer Renderer { get; }
		IAdapter Adapter { get; }

		Driver Driver { get; }
		DriverInternal Internal { get; }
		JSI JSI { get; }

		bool IsRendered { get; }
		Action OnRenderer { get; set; }
		bool OuterScroll { get; set; }
		bool HideWhileLoading { get; set; }
		string LoadingViewName { get; set; }
		bool UseLoadingView { get; set; }
		bool ReloadErrorOnFail { get; set; }
	}
}
