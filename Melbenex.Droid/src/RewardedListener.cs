/*
 * Records that the user earned the reward and reports (true, true) to onClosed at that moment.
 * FullScreenCallback reads earned on dismissal to avoid a second report.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;

namespace Melbenex.Droid
{
	public class RewardedListener : Java.Lang.Object, IOnUserEarnedRewardListener
	{
		private JavascriptCallback onClosed;
		public bool earned = false;

		public void OnUserEarnedReward (IRewardItem rewardItem)
		{
			this.earned = true;
			if (this.onClosed == null) {
				return;
			}
			this.onClosed.Invoke (true, true);
		}

		public RewardedListener (JavascriptCallback onClosed = null)
		{
			this.onClosed = onClosed;
		}
	}
}
