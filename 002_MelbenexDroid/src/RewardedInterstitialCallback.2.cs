using Android.Gms.Ads;
using Android.Gms.Ads.Appopen;
using Android.Gms.Ads.InterstitialAd;
using Android.Gms.AdsActivity;
using Android.Gms.Ads.Rewarded;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Android.Views.Animations;
using Android.Gms.Ads.Admanager;
using Android.Gms.Ads.Nativead;
using AndroidX.Core.Widget;
using Android.Widget;
using Android.Content;
using Android.App;
using Google.Android.Ump.Gms;
using Xamarin.Forms;
using static Android.Views.ViewGroup;
using Android.Gms.Ads.RewardedInterstitial;

namespace Melbenex.Droid
{
    /// <summary>
    /// Load callback for one rewarded interstitial unit. It hands the loaded ad to the owning
    /// JSIAdmob and reports the outcome to the page once through onLoaded.
    /// </summary>
    public class RewardedInterstitialCallback : RewardedInterstitialAdLoadCallback
    {
        private JSIAdmob JSIAdmob;
        public bool loaded = false;
        public bool failed = false;
        public JavascriptCallback onLoaded = null;
        public JavascriptCallback onClosed = null;
        public string unitId = "";

        public RewardedInterstitialCallback(JSIAdmob jsiAdmob, string unitId, JavascriptCallback onLoaded = null)
        {
            JSIAdmob = jsiAdmob;
            this.unitId = unitId;
            this.onLoaded = onLoaded;
        }

        public override void OnAdLoaded(RewardedInterstitialAd rewardedInterstitialAd)
        {
            base.OnAdLoaded(rewardedInterstitialAd);
            
            loaded = true;
            // The ad is published on the owner before onLoaded runs, so a page that shows the ad
            // from inside the callback finds it set.
            JSIAdmob.rewardedInterstitial = rewardedInterstitialAd;
            onLoaded?.Invoke(true, null);
        }

        public override void OnAdFailedToLoad(LoadAdError e)
        {
            base.OnAdFailedToLoad(e);
            loaded = false;
            // failed stays true after this; the object is not reset for a retry, so a new load
            // needs a new callback instance.
            failed = true;
            A.Log(LogSeverity.Error, "Admob RewardedInterstitial", $"Failed loading ad. Error: ", e.ToString());
            // The page gets (false, error code) on failure and (true, null) on success.
            onLoaded?.Invoke(false, e.Code);
        }

    }



}
