/*
 * Load callback for one interstitial request. It holds loaded, failed and unitId, which
 * JSIAdmob.Interstitial_load reads to decide whether to reuse this request or start a new one. A
 * success stores the ad on JSIAdmob only while this callback is still the current one; a failure
 * marks it failed and reports the error code.
 */
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;

namespace Melbenex.Droid
{
	public class InterstitialCallback : InterstitialAdLoadCallback
	{
		JSIAdmob JSIAdmob;
		public bool loaded = false;
		public bool failed = false;
		public string unitId = "";
		public JavascriptCallback onLoaded;
		public JavascriptCallback onClosed;

		public override void OnAdLoaded (InterstitialAd interstitialAd)
		{
			base.OnAdLoaded (interstitialAd);
			// A load that a later load or a show has replaced keeps nothing.
			if (this.JSIAdmob.interstitialCallback != this) {
				return;
			}
			this.loaded = true;
			this.JSIAdmob.interstitial = interstitialAd;
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (true, null);
			}
		}

		public override void OnAdFailedToLoad (LoadAdError e)
		{
			base.OnAdFailedToLoad (e);
			// Setting failed makes the next Interstitial_load for any unit drop this callback and
			// request again.
			this.loaded = false;
			this.failed = true;
			A.Log (LogLevel.ERROR, "Admob Interstitial", "Failed loading ad. Error: ", new object[] { e.ToString () });
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (false, e.Code);
			}
		}

		public InterstitialCallback (JSIAdmob jsiAdmob, string unitId, JavascriptCallback onLoaded = null)
		{
			this.JSIAdmob = jsiAdmob;
			this.unitId = unitId;
			this.onLoaded = onLoaded;
		}
	}
}
