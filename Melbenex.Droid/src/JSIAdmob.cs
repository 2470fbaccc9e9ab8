/*
 * Script module that drives the ads SDK: a one-time SDK start, consent gathering, three
 * full-screen formats and banners. Each full-screen format keeps an ad and its load callback. The
 * callback marks the current request, and only the current request's load sets the ad. Load either
 * reuses the pending or finished request for the same unit or replaces it. Show consumes both the
 * ad and its callback, so each ad is shown at most once and needs a new load. Banners are added to
 * and removed from named StackLayouts on the page, on the main thread.
 */
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Gms.Ads.Interstitial;
using Android.Gms.Ads.Rewarded;
using Android.Gms.Ads.RewardedInterstitial;
using Xamarin.Forms;

namespace Melbenex.Droid
{
	public class JSIAdmob : JSIModule
	{
		private bool inited = false;

		public void init (string appId)
		{
			// Only the first call starts the SDK; later calls return at once, whatever appId they
			// pass.
			if (inited) {
				return;
			}
			inited = true;
			MobileAds.Initialize (Android.App.Application.Context, new OnInitializationCompleteListener ());
		}

		public void consentInformation (bool present = true, JavascriptCallback onLoaded = null, JavascriptCallback onPresented = null)
		{
			// Requests are not tagged as under the age of consent.
			Xamarin.Google.UserMesssagingPlatform.ConsentRequestParameters parameters = new Xamarin.Google.UserMesssagingPlatform.ConsentRequestParameters.Builder ().SetTagForUnderAgeOfConsent (false).Build ();
			Xamarin.Google.UserMesssagingPlatform.IConsentInformation consentInformation = Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.GetConsentInformation (Android.App.Application.Context);
			// The renderer's native page must be an Activity, or the cast throws.
			consentInformation.RequestConsentInfoUpdate ((Android.App.Activity)this.webView.Renderer.NativePage, parameters,
				new ConsentUpdateSuccess ((WebView)this.webView, consentInformation, present, onLoaded, onPresented), new ConsentUpdateFailure (onLoaded));
		}

		public InterstitialAd interstitial = null;
		public InterstitialCallback interstitialCallback;

		public void Interstitial_load (string unitId, JavascriptCallback onLoaded = null)
		{
			// The unit id passes through HelperAdmob.DebugUnitId first, and the stored callback
			// keeps the converted id, so later comparisons use the same form.
			unitId = HelperAdmob.DebugUnitId (2, unitId);
			if (interstitialCallback != null) {
				// If the request is for the same unit and has not failed, only the callback is
				// swapped. A finished load answers now; a pending one answers the new onLoaded
				// when it completes. A different unit or a failed request is discarded and a new
				// load starts.
				if (!interstitialCallback.failed && interstitialCallback.unitId == unitId) {
					interstitialCallback.onLoaded = onLoaded;
					if (interstitialCallback.loaded && onLoaded != null) {
						onLoaded.Invoke (true, null);
					}
					return;
				} else {
					this.interstitial = null;
					this.interstitialCallback = null;
				}
			}
			this.interstitialCallback = new InterstitialCallback (this, unitId, onLoaded);
			InterstitialAd.Load (Android.App.Application.Context, unitId, new AdRequest.Builder ().Build (), this.interstitialCallback);
		}

		public bool Interstitial_isLoaded (string unitId = null)
		{
			unitId = HelperAdmob.DebugUnitId (2, unitId);
			if (this.interstitialCallback == null) {
				return false;
			}
			// If the converted id is null, the unit check is skipped and any current load counts.
			if (unitId != null && this.interstitialCallback.unitId != unitId) {
				return false;
			}
			return this.interstitialCallback.loaded;
		}

		public void Interstitial_show (JavascriptCallback onClosed = null)
		{
			if (this.interstitial == null) {
				// With no ad ready, onClosed gets a single false at once.
				if (onClosed != null) {
					onClosed.Invoke (false);
				}
				return;
			}
			// The callback is attached before Show so the dismissal is reported to onClosed.
			this.interstitial.FullScreenContentCallback = new FullScreenCallback (onClosed);
			this.interstitial.Show ((Android.App.Activity)this.webView.Renderer.NativePage);
			// Clearing the ad here means another show takes the no-ad path, and isLoaded reports
			// false until the next load.
			this.interstitial = null;
			this.interstitialCallback = null;
		}

		public RewardedAd rewarded = null;
		public RewardedCallback rewardedCallback;

		public void Rewarded_load (string unitId, JavascriptCallback onLoaded = null)
		{
			unitId = HelperAdmob.DebugUnitId (3, unitId);
			if (this.rewardedCallback != null) {
				if (!this.rewardedCallback.failed && this.rewardedCallback.unitId == unitId) {
					this.rewardedCallback.onLoaded = onLoaded;
					if (this.rewardedCallback.loaded && onLoaded != null) {
						onLoaded.Invoke (true, null);
					}
					return;
				} else {
					this.rewarded = null;
					this.rewardedCallback = null;
				}
			}
			this.rewardedCallback = new RewardedCallback (this, unitId, onLoaded);
			RewardedAd.Load (Android.App.Application.Context, unitId, new AdRequest.Builder ().Build (), this.rewardedCallback);
		}

		public bool Rewarded_isLoaded (string unitId = null)
		{
			unitId = HelperAdmob.DebugUnitId (3, unitId);
			if (this.rewardedCallback == null) {
				return false;
			}
			if (unitId != null && this.rewardedCallback.unitId != unitId) {
				return false;
			}
			return this.rewardedCallback.loaded;
		}

		public void Rewarded_show (JavascriptCallback onClosed = null)
		{
			if (this.rewarded == null) {
				if (onClosed != null) {
					// With no ad ready, onClosed gets (false, false). A closed ad gives (false,
					// true), and an earned reward gives (true, true).
					onClosed.Invoke (false, false);
				}
				return;
			}
			// The same listener goes to Show and to the dismissal callback, so the dismissal can
			// tell whether the reward was already reported.
			RewardedListener rewardedListener = new RewardedListener (onClosed);
			this.rewarded.FullScreenContentCallback = new FullScreenCallback (onClosed, rewardedListener);
			this.rewarded.Show ((Android.App.Activity)this.webView.Renderer.NativePage, rewardedListener);
			this.rewarded = null;
			this.rewardedCallback = null;
		}

		public RewardedInterstitialAd rewardedInterstitial = null;
		public RewardedInterstitialCallback rewardedInterstitialCallback;

		public void RewardedInterstitial_load (string unitId, JavascriptCallback onLoaded = null)
		{
			// Same reuse-or-replace rule as Interstitial_load, for rewarded interstitials.
			unitId = HelperAdmob.DebugUnitId (4, unitId);
			if (this.rewardedInterstitialCallback != null) {
				if (!this.rewardedInterstitialCallback.failed && this.rewardedInterstitialCallback.unitId == unitId) {
					this.rewardedInterstitialCallback.onLoaded = onLoaded;
					if (this.rewardedInterstitialCallback.loaded && onLoaded != null) {
						onLoaded.Invoke (true, null);
					}
					return;
				} else {
					this.rewardedInterstitial = null;
					this.rewardedInterstitialCallback = null;
				}
			}
			this.rewardedInterstitialCallback = new RewardedInterstitialCallback (this, unitId, onLoaded);
			RewardedInterstitialAd.Load (Android.App.Application.Context, unitId, new AdRequest.Builder ().Build (), this.rewardedInterstitialCallback);
		}

		public bool RewardedInterstitial_isLoaded (string unitId = null)
		{
			unitId = HelperAdmob.DebugUnitId (4, unitId);
			if (this.rewardedInterstitialCallback == null) {
				return false;
			}
			if (unitId != null && this.rewardedInterstitialCallback.unitId != unitId) {
				return false;
			}
			return this.rewardedInterstitialCallback.loaded;
		}

		public void RewardedInterstitial_show (JavascriptCallback onClosed = null)
		{
			if (this.rewardedInterstitial == null) {
				if (onClosed != null) {
					onClosed.Invoke (false, false);
				}
				return;
			}
			// Same wiring as Rewarded_show, with the same onClosed values.
			RewardedListener rewardedListener = new RewardedListener (onClosed);
			this.rewardedInterstitial.FullScreenContentCallback = new FullScreenCallback (onClosed, rewardedListener);
			this.rewardedInterstitial.Show ((Android.App.Activity)this.webView.Renderer.NativePage, rewardedListener);
			this.rewardedInterstitial = null;
			this.rewardedInterstitialCallback = null;
		}

		/// <summary>
		/// Puts a banner into the page's holder at that position ("top" or "bottom") and shows
		/// the holders.
		/// </summary>
		public void Banner_show (string unitId, string position = "bottom", string unitSize = "adaptive")
		{
			// Any earlier banner in the holder is cleared first, so each position holds one
			// banner.
			A.Helper.RunOnMainThread (() => {
				Page page = (Page)this.webView.Renderer.Page;
				StackLayout holder = page.FindByName<StackLayout> ("bannerview_" + position);
				holder.Children.Clear ();
				holder.Children.Add (new AdmobBannerView { unitId = unitId, unitSize = unitSize, width = page.Width, webView = this.webView, viewName = "bannerview_" + position });
				holder.IsVisible = true;
				page.FindByName<StackLayout> ("adview_" + position).IsVisible = true;
			});
		}

		public void Banner_hide (string viewName)
		{
			A.Helper.RunOnMainThread (() => {
				Page page = (Page)this.webView.Renderer.Page;
				StackLayout holder = page.FindByName<StackLayout> (viewName);
				holder.Children.Clear ();
				holder.IsVisible = false;
				// The container name is derived from the holder name: "bannerview_top" gives
				// "adview_top".
				page.FindByName<StackLayout> (viewName.Replace ("bannerview_", "adview_")).IsVisible = false;
			});
		}

		public JSIAdmob (IWebView webView) : base (webView)
		{

		}
	}
}
