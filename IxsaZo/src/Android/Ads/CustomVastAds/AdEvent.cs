/*
 * An immutable IMA ad event carrying the ad, its string key-value data and the event type, all
 * fixed at construction.
 */
using System.Collections.Generic;
using Android.Runtime;
using Com.Google.Ads.Interactivemedia.V3.Api;

namespace IxsaZo.Android.Ads.CustomVastAds
{
    public class AdEvent : 
        Java.Lang.Object,
        IAdEvent
    {
        /// <summary>
        /// A shared key string, so code that writes AdData and code that reads it use the same
        /// entry name.
        /// </summary>
        public const string NumAdsQueuedInManager = "NumAdsQueuedInManager";

        public AdEvent(IAd ad, IDictionary<string, string> adData, AdEventAdEventType type)
        {
            Ad = ad;
            AdData = adData;
            Type = type;
        }

        public IAd Ad { get; }
        public IDictionary<string, string> AdData { get; }
        public AdEventAdEventType Type { get; }
    }
}
