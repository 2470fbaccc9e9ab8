// Stand-in for Google Mobile Ads and the User Messaging Platform: ads load for any unit id but an
// empty one, show at once, and the user watches them to the end and closes them; consent updates
// and its form is dismissed with consent obtained.
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class LoadAdError : Java.Lang.Object
    {
        public LoadAdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }

        public override string ToString() => "Code: " + Code + ", Message: " + Message;

        /// <summary> An ad request: it fails for an empty unit id and loads for any other </summary>
        internal static void Request(string unitId, string format, System.Action loaded, System.Action<LoadAdError> failed) => Host.Post(() =>
        {
            if (string.IsNullOrEmpty(unitId))
            {
                Host.Print("ad", format + " failed: no unit id");
                failed(new LoadAdError(1, "Invalid request: no ad unit id"));
                return;
            }
            Host.Print("ad", format + " loaded " + unitId);
            loaded();
        });
    }

    public class AdSize : Java.Lang.Object
    {
        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public static readonly AdSize Banner = new AdSize(320, 50), LargeBanner = new AdSize(320, 100), MediumRectangle = new AdSize(300, 250),
            FullBanner = new AdSize(468, 60), Leaderboard = new AdSize(728, 90), SmartBanner = new AdSize(-1, -2);

        /// <summary>
        /// The height here is always 50, while the SDK works out an anchored adaptive height from
        /// the device and the width.
        /// </summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width) => new AdSize(width, 50);
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
            => LoadAdError.Request(AdUnitId, "banner " + AdSize?.Width + "x" + AdSize?.Height, () => AdListener?.OnAdLoaded(), error => AdListener?.OnAdFailedToLoad(error));
    }

    public class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdDismissedFullScreenContent() { }
    }

    public interface IRewardItem { }

    public interface IOnUserEarnedRewardListener
    {
        void OnUserEarnedReward(IRewardItem reward);
    }

    public static class MobileAds
    {
        /// <summary>
        /// The listener gets null here, whereas the SDK passes an initialization status that holds
        /// each adapter's state.
        /// </summary>
        public static void Initialize(Context context, Initialization.IOnInitializationCompleteListener listener)
            => Host.Post(() => listener.OnInitializationComplete(null));
    }

    /// <summary> A full-screen ad: shown, watched to the end (with its reward), then closed </summary>
    public abstract class FullScreenAd : Java.Lang.Object
    {
        class Reward : IRewardItem { }

        protected FullScreenAd(string unitId) => AdUnitId = unitId;

        public string AdUnitId { get; }
        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        protected void Present(Activity activity, IOnUserEarnedRewardListener listener)
        {
            Host.Print("ad", GetType().Name + " shown " + AdUnitId);
            var callback = FullScreenContentCallback;
            Host.Post(() =>
            {
                listener?.OnUserEarnedReward(new Reward());
                Host.Print("ad", GetType().Name + " closed");
                callback?.OnAdDismissedFullScreenContent();
            });
        }
    }
}

namespace Android.Gms.Ads.Initialization
{
    public interface IInitializationStatus { }

    public interface IOnInitializationCompleteListener
    {
        void OnInitializationComplete(IInitializationStatus status);
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public class InterstitialAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(InterstitialAd ad) { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public class InterstitialAd : FullScreenAd
    {
        InterstitialAd(string unitId) : base(unitId) { }

        public void Show(Activity activity) => Present(activity, null);

        public static void Load(Context context, string unitId, AdRequest request, InterstitialAdLoadCallback callback)
            => LoadAdError.Request(unitId, "interstitial", () => callback.OnAdLoaded(new InterstitialAd(unitId)), callback.OnAdFailedToLoad);
    }
}

namespace Android.Gms.Ads.Rewarded
{
    /// <summary> The loaded ad reaches the callback's registered onAdLoaded, as from Java </summary>
    public class RewardedAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public class RewardedAd : FullScreenAd
    {
        RewardedAd(string unitId) : base(unitId) { }

        public void Show(Activity activity, IOnUserEarnedRewardListener listener) => Present(activity, listener);

        public static void Load(Context context, string unitId, AdRequest request, RewardedAdLoadCallback callback)
            => LoadAdError.Request(unitId, "rewarded", () => Jni.Call(callback, "onAdLoaded", new RewardedAd(unitId)), callback.OnAdFailedToLoad);
    }
}

namespace Android.Gms.Ads.RewardedInterstitial
{
    public class RewardedInterstitialAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public class RewardedInterstitialAd : FullScreenAd
    {
        RewardedInterstitialAd(string unitId) : base(unitId) { }

        public void Show(Activity activity, IOnUserEarnedRewardListener listener) => Present(activity, listener);

        public static void Load(Context context, string unitId, AdRequest request, RewardedInterstitialAdLoadCallback callback)
            => LoadAdError.Request(unitId, "rewarded interstitial", () => Jni.Call(callback, "onAdLoaded", new RewardedInterstitialAd(unitId)), callback.OnAdFailedToLoad);
    }
}

namespace Xamarin.Google.UserMesssagingPlatform
{
    public class FormError : Java.Lang.Object
    {
        public string Message { get; set; }
        public int ErrorCodeData() => 0;
    }

    public class ConsentRequestParameters : Java.Lang.Object
    {
        public class Builder
        {
            /// <summary>
            /// The under-age tag is dropped here; in the SDK it is sent with the consent request.
            /// </summary>
            public Builder SetTagForUnderAgeOfConsent(bool underAge) => this;
            public ConsentRequestParameters Build() => new ConsentRequestParameters();
        }
    }

    public interface IConsentInformationOnConsentInfoUpdateSuccessListener
    {
        void OnConsentInfoUpdateSuccess();
    }

    public interface IConsentInformationOnConsentInfoUpdateFailureListener
    {
        void OnConsentInfoUpdateFailure(FormError error);
    }

    public interface IConsentFormOnConsentFormDismissedListener
    {
        void OnConsentFormDismissed(FormError error);
    }

    public static class ConsentInformationConsentStatus
    {
        public const int Required = 2, Obtained = 3;
    }

    public interface IConsentInformation
    {
        bool IsConsentFormAvailable { get; }
        int ConsentStatus { get; }
        void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure);
    }

    public interface IConsentForm
    {
        void Show(Activity activity, IConsentFormOnConsentFormDismissedListener onDismissed);
    }

    public static class UserMessagingPlatform
    {
        public interface IOnConsentFormLoadSuccessListener
        {
            void OnConsentFormLoadSuccess(IConsentForm form);
        }

        public interface IOnConsentFormLoadFailureListener
        {
            void OnConsentFormLoadFailure(FormError error);
        }

        class Consent : IConsentInformation, IConsentForm
        {
            /// <summary>
            /// Here the form counts as available even before any update, whereas the SDK reports it
            /// only after an update finds a form.
            /// </summary>
            public bool IsConsentFormAvailable => true;
            /// <summary>
            /// The status starts at Required and an update leaves it unchanged; in the SDK it
            /// starts at Unknown (0) and the update sets it.
            /// </summary>
            public int ConsentStatus { get; set; } = ConsentInformationConsentStatus.Required;

            public void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure)
                => Android.Host.Post(onSuccess.OnConsentInfoUpdateSuccess);

            public void Show(Activity activity, IConsentFormOnConsentFormDismissedListener onDismissed)
            {
                Android.Host.Print("consent", "form shown, the user consents");
                ConsentStatus = ConsentInformationConsentStatus.Obtained;
                Android.Host.Post(() => onDismissed.OnConsentFormDismissed(null));
            }
        }

        static readonly Consent consent = new Consent();

        public static IConsentInformation GetConsentInformation(Context context) => consent;

        /// <summary>
        /// Here the form always loads and the failure listener is never called, unlike the SDK,
        /// which reports load failures.
        /// </summary>
        public static void LoadConsentForm(Context context, IOnConsentFormLoadSuccessListener onSuccess, IOnConsentFormLoadFailureListener onFailure)
            => Android.Host.Post(() => onSuccess.OnConsentFormLoadSuccess(consent));
    }
}
