/*
 * Native listener objects that carry ads SDK and consent results back to optional script
 * callbacks. A consent status update goes to ConsentUpdateSuccess or ConsentUpdateFailure. On
 * success, and if presenting is wanted and a form is available, a form load follows. A loaded form
 * is shown on the web view's activity, and its dismissal listener reports the outcome. Each
 * failure reports false with the form error's code, or 0 when no error object arrives. Any
 * callback left null is skipped.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Gms.Ads.Interstitial;
using Android.Gms.Ads.Rewarded;
using Android.Gms.Ads.RewardedInterstitial;

namespace Melbenex.Droid
{
	/// <summary>
	/// The initialization result is received and ignored.
	/// </summary>
	public class OnInitializationCompleteListener : Java.Lang.Object, IOnInitializationCompleteListener
	{
		public void OnInitializationComplete (IInitializationStatus p0)
		{

		}
	}

	public class ConsentUpdateSuccess : Java.Lang.Object, Xamarin.Google.UserMesssagingPlatform.IConsentInformationOnConsentInfoUpdateSuccessListener
	{
		private WebView webView;
		private Xamarin.Google.UserMesssagingPlatform.IConsentInformation consentInformation;
		private JavascriptCallback onLoaded = null;
		private JavascriptCallback onPresented = null;
		private bool present = true;

		public void OnConsentInfoUpdateSuccess ()
		{
			// onLoaded reports success before the form checks, so it fires even when no form is
			// shown afterwards.
			if (this.onLoaded != null) {
				this.onLoaded.Invoke (true, 0);
			}
			if (!this.present) {
				return;
			}
			// On this return and on the one above, onPresented is never invoked.
			if (!this.consentInformation.IsConsentFormAvailable) {
				return;
			}
			// The form is loaded with the application context. Showing it later needs the activity
			// taken from the web view.
			Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.LoadConsentForm (Android.App.Application.Context,
				new ConsentFormUpdateSucessListener (webView, onPresented), new ConsentFormUpdateFailureListener (onPresented));
		}

		public ConsentUpdateSuccess (WebView webView, Xamarin.Google.UserMesssagingPlatform.IConsentInformation consentInformation, bool present = true, JavascriptCallback onLoaded = null, JavascriptCallback onPresented = null)
		{
			this.webView = webView;
			this.consentInformation = consentInformation;
			this.present = present;
			this.onLoaded = onLoaded;
			this.onPresented = onPresented;
		}
	}

	public class ConsentUpdateFailure : Java.Lang.Object, Xamarin.Google.UserMesssagingPlatform.IConsentInformationOnConsentInfoUpdateFailureListener
	{
		private JavascriptCallback onLoaded;

		public void OnConsentInfoUpdateFailure (Xamarin.Google.UserMesssagingPlatform.FormError e)
		{
			// A null error still counts as a failure and is reported with code 0.
			if (e == null) {
				A.Log (LogLevel.ERROR, "Admob ConsentInformation", "Failed loading Consent. Error code: null", null);
				if (this.onLoaded != null) {
					this.onLoaded.Invoke (false, 0);
				}
			} else {
				A.Log (LogLevel.ERROR, "Admob ConsentInformation", "Failed loading Consent. Error code: ", new object[] { e.ErrorCodeData (), e.Message });
				if (this.onLoaded != null) {
					this.onLoaded.Invoke (false, e.ErrorCodeData ());
				}
			}
		}

		public ConsentUpdateFailure (JavascriptCallback onLoaded = null)
		{
			this.onLoaded = onLoaded;
		}
	}

	public class ConsentFormUpdateSucessListener : Java.Lang.Object, Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.IOnConsentFormLoadSuccessListener
	{
		private WebView webView;
		private JavascriptCallback onPresented;

		public void OnConsentFormLoadSuccess (Xamarin.Google.UserMesssagingPlatform.IConsentForm form)
		{
			// The renderer's native page must be an Android Activity, or the cast throws
			// InvalidCastException.
			form.Show ((Android.App.Activity)this.webView.Renderer.NativePage,
				new ConsentFormDismissedListener (onPresented));
		}

		public ConsentFormUpdateSucessListener (WebView webView, JavascriptCallback onPresented)
		{
			this.webView = webView;
			this.onPresented = onPresented;
		}
	}

	public class ConsentFormUpdateFailureListener : Java.Lang.Object, Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.IOnConsentFormLoadFailureListener
	{
		private JavascriptCallback onPresented;

		/// <summary>
		/// Same pattern as ConsentUpdateFailure, but it reports to onPresented, because the status
		/// update succeeded and only the form failed.
		/// </summary>
		public void OnConsentFormLoadFailure (Xamarin.Google.UserMesssagingPlatform.FormError e)
		{
			if (e == null) {
				A.Log (LogLevel.ERROR, "Admob ConsentInformation Present", "Failed Getting Consent Form. Error code: null", null);
				if (this.onPresented != null) {
					this.onPresented.Invoke (false, 0);
				}
			} else {
				A.Log (LogLevel.ERROR, "Admob ConsentInformation Present", "Failed Getting Consent Form. Error code: ", new object[] { e.ErrorCodeData (), e.Message });
				if (this.onPresented != null) {
					this.onPresented.Invoke (false, e.ErrorCodeData ());
				}
			}
		}

		public ConsentFormUpdateFailureListener (JavascriptCallback onPresented)
		{
			this.onPresented = onPresented;
		}
	}

	public class ConsentFormDismissedListener : Java.Lang.Object, Xamarin.Google.UserMesssagingPlatform.IConsentFormOnConsentFormDismissedListener
	{
		private JavascriptCallback onPresented;

		public void OnConsentFormDismissed (Xamarin.Google.UserMesssagingPlatform.FormError e)
		{
			// A dismissal error returns before the status is read again.
			if (e != null) {
				A.Log (LogLevel.ERROR, "Admob ConsentInformation Present", "Failed Presenting Consent. Error code: ", new object[] { e.ErrorCodeData (), e.Message });
				if (this.onPresented != null) {
					this.onPresented.Invoke (false, e.ErrorCodeData ());
				}
				return;
			}
			// Status is read again after dismissal. The first argument is true only when consent
			// was obtained, and the raw status is passed second.
			int status = Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.GetConsentInformation (Android.App.Application.Context).ConsentStatus;
			if (this.onPresented != null) {
				this.onPresented.Invoke (status == Xamarin.Google.UserMesssagingPlatform.ConsentInformationConsentStatus.Obtained, status);
			}
		}

		public ConsentFormDismissedListener (JavascriptCallback onPresented)
		{
			this.onPresented = onPresented;
		}
	}
}
