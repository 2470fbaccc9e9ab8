/*
 * Base for rewarded-interstitial load callbacks. It binds the Java
 * onAdLoaded(RewardedInterstitialAd) signature to a C# virtual method. The handler delegate is
 * built once and kept in a static field. The native entry resolves the callback object as a
 * RewardedInterstitialCallback and the ad from their JNI handles, without taking ownership, and
 * calls OnAdLoaded on them.
 */
using System;
using Android.Runtime;
using Android.Gms.Ads.RewardedInterstitial;

namespace Melbenex.Droid
{
	public abstract class RewardedInterstitialAdLoadCallback : Android.Gms.Ads.RewardedInterstitial.RewardedInterstitialAdLoadCallback
	{
		private static Delegate cb_onAdLoaded;

		[Register ("onAdLoaded", "(Lcom/google/android/gms/ads/rewardedinterstitial/RewardedInterstitialAd;)V", "GetOnAdLoadedHandler")]
		public virtual void OnAdLoaded (RewardedInterstitialAd rewardedInterstitialAd)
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
			RewardedInterstitialCallback callback = Java.Lang.Object.GetObject<RewardedInterstitialCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			RewardedInterstitialAd rewardedInterstitialAd = Java.Lang.Object.GetObject<RewardedInterstitialAd> (native_p0, JniHandleOwnership.DoNotTransfer);
			callback.OnAdLoaded (rewardedInterstitialAd);
		}

		protected RewardedInterstitialAdLoadCallback ()
		{
		}
	}
}
