/*
 * Load callback for one rewarded-interstitial request, read by JSIAdmob.RewardedInterstitial_load
 * to reuse or replace it. A success stores the ad on JSIAdmob only while this callback is still
 * current. A failure sets failed and reports the error code; it is logged under the same tag that
 * rewarded ads use.
 */
using Android.Gms.Ads;
using Android.Gms.Ads.RewardedInterstitial;

namespace Melbenex.Droid
{
	public class RewardedInterstitialCallback : RewardedInterstitialAdLoadCallback
	{
		JSIAdmob JSIAdmob;
		public bool loaded = false;
		public bool failed = false;
		public string unitId = "";
		public JavascriptCallback onLoaded;
		public JavascriptCallback onClosed;

		public override void OnAdLoaded (RewardedInterstitialAd rewardedInterstitialAd)
		{
			base.OnAdLoaded (rewardedInterstitialAd);
			// A load that a later load or a show has replaced keeps nothing.
			if (this.JSIAdmob.rewardedInterstitialCallback != this) {
				return;
			}
			this.loaded = true;
			this.JSIAdmob.rewardedInterstitial = rewardedInterstitialAd;
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (true, null);
			}
		}

		public override void OnAdFailedToLoad (LoadAdError e)
		{
			base.OnAdFailedToLoad (e);
			this.loaded = false;
			// With failed set, the next RewardedInterstitial_load starts a new request, even for
			// the same unit.
			this.failed = true;
			A.Log (LogLevel.ERROR, "Admob Rewarded", "Failed loading ad. Error: ", new object[] { e.ToString () });
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (false, e.Code);
			}
		}

		public RewardedInterstitialCallback (JSIAdmob jsiAdmob, string unitId, JavascriptCallback onLoaded = null)
		{
			this.JSIAdmob = jsiAdmob;
			this.unitId = unitId;
			this.onLoaded = onLoaded;
		}
	}
}
