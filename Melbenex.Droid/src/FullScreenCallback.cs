/*
 * Reports the closing of a full-screen ad to onClosed. With no RewardedListener, closing reports
 * true. For rewarded ads, it reports (false, true) only when no reward was earned; otherwise
 * RewardedListener has already reported (true, true).
 */
using Android.Gms.Ads;

namespace Melbenex.Droid
{
	public class FullScreenCallback : FullScreenContentCallback
	{
		private JavascriptCallback onClosed;
		private RewardedListener rewardedListener;

		public override void OnAdDismissedFullScreenContent ()
		{
			base.OnAdDismissedFullScreenContent ();
			if (this.onClosed == null) {
				return;
			}
			if (this.rewardedListener == null) {
				this.onClosed.Invoke (true);
				return;
			}
			if (!this.rewardedListener.earned) {
				this.onClosed.Invoke (false, true);
			}
		}

		public FullScreenCallback (JavascriptCallback onClosed = null, RewardedListener rewardedListener = null)
		{
			this.onClosed = onClosed;
			this.rewardedListener = rewardedListener;
		}
	}
}
