/*
 * Holds the settings of one ad request as plain properties behind the IMA request interface. Extra
 * parameters live in a dictionary where setting a key replaces its value and reading a missing key
 * returns null.
 */
using System.Collections.Generic;
using Com.Google.Ads.Interactivemedia.V3.Api;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	public class AdsRequest : Java.Lang.Object, IAdsRequest
	{
		private readonly IDictionary<string, string> extraParameters;
		// NOTE Not using this at the moment
		private bool adWillAutoplay;

		public AdsRequest()
		{
			extraParameters = new Dictionary<string, string>();
		}

		public IAdDisplayContainer AdDisplayContainer { get; set; }

		public string AdTagUrl { get; set; }

		public string AdsResponse { get; set; }

		public IContentProgressProvider ContentProgressProvider { get; set; }

		public IDictionary<string, string> ExtraParameters => extraParameters;

		public Java.Lang.Object UserRequestContext { get; set; }

		public string GetExtraParameter(string key)
		{
			extraParameters.TryGetValue(key, out string value);
			return value;
		}

		public void SetAdWillAutoPlay(bool autoplay)
		{
			adWillAutoplay = autoplay;
		}

		public void SetExtraParameter(string key, string extra)
		{
			extraParameters[key] = extra;
		}
	}
}
