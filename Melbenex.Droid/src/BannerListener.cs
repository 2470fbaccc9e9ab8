/*
 * Forwards banner load results from the ads SDK to the AdmobBannerView element. A failure is
 * logged with its code and message and then passed on as the code; a success calls Loaded.
 */
using Android.Gms.Ads;

namespace Melbenex.Droid
{
	public class BannerListener : AdListener
	{
		private AdmobBannerView Element;
		private AdView Control;

		public BannerListener (AdmobBannerView element, AdView control)
		{
			this.Element = element;
			this.Control = control;
		}

		public override void OnAdFailedToLoad (LoadAdError adError)
		{
			A.Log (LogLevel.ERROR, "Admob Banner", "Failed loading ad. Error code: ", new object[] { adError.Code, adError.Message });
			this.Element.Failed (adError.Code);
		}

		public override void OnAdLoaded ()
		{
			this.Element.Loaded ();
		}
	}
}
