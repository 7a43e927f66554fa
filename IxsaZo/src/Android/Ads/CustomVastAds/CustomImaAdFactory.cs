/*
 * Returns the loader, display container and ad request as IMA interfaces through one shared
 * instance built on first access of Instance; the private constructor makes that property the only
 * way to obtain it.
 */
using Android.Content;
using Com.Google.Ads.Interactivemedia.V3.Api;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	public class CustomImaAdFactory
	{
		private static CustomImaAdFactory instance;

		private CustomImaAdFactory()
		{
		}

		public static CustomImaAdFactory Instance => instance ?? (instance = new CustomImaAdFactory());

		public virtual IAdsLoader CreateAdsLoader(Context context, NetworkSettings networkSettings) =>
			new AdsLoader(context, networkSettings);

		public virtual IAdDisplayContainer CreateAdDisplayContainer() => new AdDisplayContainer();

		public virtual IAdsRequest CreateAdsRequest() => new AdsRequest();
	}
}
