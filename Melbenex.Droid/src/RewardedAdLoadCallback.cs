/*
 * Base for rewarded load callbacks. It registers the Java onAdLoaded(RewardedAd) signature, so the
 * SDK's call reaches a C# virtual OnAdLoaded. The JNI handler delegate is created on first request
 * and cached in a static field. The native entry resolves the Java objects as a RewardedCallback
 * and its ad without taking handle ownership, then calls OnAdLoaded.
 */
using System;
using Android.Runtime;
using Android.Gms.Ads.Rewarded;

namespace Melbenex.Droid
{
	public abstract class RewardedAdLoadCallback : Android.Gms.Ads.Rewarded.RewardedAdLoadCallback
	{
		private static Delegate cb_onAdLoaded;

		[Register ("onAdLoaded", "(Lcom/google/android/gms/ads/rewarded/RewardedAd;)V", "GetOnAdLoadedHandler")]
		public virtual void OnAdLoaded (RewardedAd rewardedAd)
		{
		}

		private static Delegate GetOnAdLoadedHandler ()
		{
			if (cb_onAdLoaded == null) {
				cb_onAdLoaded = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_onAdLoaded));
			}
			return cb_onAdLoaded;
		}

		private static void n_onAdLoaded (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			RewardedCallback callback = Java.Lang.Object.GetObject<RewardedCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			RewardedAd rewardedAd = Java.Lang.Object.GetObject<RewardedAd> (native_p0, JniHandleOwnership.DoNotTransfer);
			callback.OnAdLoaded (rewardedAd);
		}

		protected RewardedAdLoadCallback ()
		{
		}
	}
}
