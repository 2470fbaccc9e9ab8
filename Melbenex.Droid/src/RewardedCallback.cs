/*
 * Load callback for one rewarded request, which JSIAdmob.Rewarded_load reuses or replaces based on
 * loaded, failed and unitId. A success stores the ad on JSIAdmob only while this is the current
 * callback. A failure sets failed, which forces a fresh request next time, and reports the error
 * code.
 */
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;

namespace Melbenex.Droid
{
	public class RewardedCallback : RewardedAdLoadCallback
	{
		JSIAdmob JSIAdmob;
		public bool loaded = false;
		public bool failed = false;
		public string unitId = "";
		public JavascriptCallback onLoaded;
		public JavascriptCallback onClosed;

		public override void OnAdLoaded (RewardedAd rewardedAd)
		{
			base.OnAdLoaded (rewardedAd);
			// A load that a later load or a show has replaced keeps nothing.
			if (this.JSIAdmob.rewardedCallback != this) {
				return;
			}
			this.loaded = true;
			this.JSIAdmob.rewarded = rewardedAd;
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (true, null);
			}
		}

		public override void OnAdFailedToLoad (LoadAdError e)
		{
			base.OnAdFailedToLoad (e);
			this.loaded = false;
			// Setting failed makes the next Rewarded_load discard this callback, whatever unit it
			// asks for.
			this.failed = true;
			A.Log (LogLevel.ERROR, "Admob Rewarded", "Failed loading ad. Error: ", new object[] { e.ToString () });
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (false, e.Code);
			}
		}

		public RewardedCallback (JSIAdmob jsiAdmob, string unitId, JavascriptCallback onLoaded = null)
		{
			this.JSIAdmob = jsiAdmob;
			this.unitId = unitId;
			this.onLoaded = onLoaded;
		}
	}
}
