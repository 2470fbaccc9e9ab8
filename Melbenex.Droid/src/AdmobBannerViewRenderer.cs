/*
 * Bridges the shared AdmobBannerView element to a native Android AdView. When no native control
 * exists yet, OnElementChanged copies the element's webView and viewName and builds the banner
 * through CreateBannerView. CreateBannerView sizes the banner from the element, marks it as
 * loading, attaches a BannerListener and starts the ad request. On any later element change, the
 * renderer asks the page's script bridge to run "Banner_hide" for the saved view name and disposes
 * the current control.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Ads;
using Android.Content;
using Android.App;

[assembly: ExportRenderer (typeof (Melbenex.AdmobBannerView), typeof (Melbenex.Droid.AdmobBannerViewRenderer))]

namespace Melbenex.Droid
{
	public class AdmobBannerViewRenderer : ViewRenderer<AdmobBannerView, AdView>
	{
		Context context;
		IWebView webView;
		string viewName;

		public AdmobBannerViewRenderer (Context context) : base (context)
		{
			this.context = context;
		}

		private AdView CreateBannerView (IWebView webView)
		{
			var adView = new AdView (this.context);
			this.webView = webView;
			adView.AdUnitId = this.Element.unitId;
			// Unknown or missing size names fall to the default case, which uses the same anchored
			// adaptive size as "adaptive". "smartLandscape" gets the same size as "smart". The
			// element width is rounded to a whole number, so 360.6 gives 361.
			switch (this.Element.unitSize) {
				case "standard":
					adView.AdSize = AdSize.Banner;
					break;
				case "large":
					adView.AdSize = AdSize.LargeBanner;
					break;
				case "medium":
					adView.AdSize = AdSize.MediumRectangle;
					break;
				case "full":
					adView.AdSize = AdSize.FullBanner;
					break;
				case "leaderboard":
					adView.AdSize = AdSize.Leaderboard;
					break;
				case "smart":
					adView.AdSize = AdSize.SmartBanner;
					break;
				case "smartLandscape":
					adView.AdSize = AdSize.SmartBanner;
					break;
				case "adaptive":
					adView.AdSize = AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize (Android.App.Application.Context, Convert.ToInt32 (this.Element.width));
					break;
				default:
					adView.AdSize = AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize (Android.App.Application.Context, Convert.ToInt32 (this.Element.width));
					break;
			}
			// isLoading is set before LoadAd, so it is already true when the listener reports the
			// result.
			this.Element.isLoading = true;
			adView.AdListener = new BannerListener (this.Element, this.Control);
			AdRequest adRequest = new AdRequest.Builder ().Build ();
			adView.LoadAd (adRequest);
			return adView;
		}

		protected override void OnElementChanged (ElementChangedEventArgs<AdmobBannerView> e)
		{
			base.OnElementChanged (e);
			if (this.Control == null) {
				this.webView = this.Element.webView;
				this.viewName = this.Element.viewName;
				this.SetNativeControl (this.CreateBannerView (this.webView));
			} else {
				try {
					// Any exception from hiding or disposing is swallowed, so a failed cleanup
					// leaves no trace.
					this.webView.JSI.Invoke ("Admob", "Banner_hide", new object[] { this.viewName }, false);
					this.Control.Dispose ();
				} catch { }
			}
		}
	}
}
