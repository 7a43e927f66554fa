/*
 * Presents one VAST Ad XML node as an IMA IAd. Id, duration, linearity and title are read from the
 * node through VASTProcessor on each access, and every other member returns a fixed null, false or
 * zero.
 */
using System.Collections.Generic;
using System.Xml;

using IxsaZo.Ads.VAST;
using IxsaZo.Logging;

using Android.Runtime;
using Com.Google.Ads.Interactivemedia.V3.Api;
using IxsaZo.Support;

namespace IxsaZo.Android.Ads.CustomVastAds
{
    public class Ad : Java.Lang.Object, IAd
    {
        readonly XmlNode adNode;

        public Ad(XmlNode adNode)
        {
            this.adNode = adNode;
        }

        public string AdId => adNode.GetId();
        /// <summary>
        /// Converts the linear creative's duration to seconds, so a duration of 00:00:30 gives
        /// 30.0.
        /// </summary>
        public double Duration => VASTProcessor.GetLinearDurationForAd(adNode).TotalSeconds;
        public bool IsLinear => VASTProcessor.GetLinearCreativeForAd(adNode) != null;
        public string Title => VASTProcessor.GetTitleFromAd(adNode);

        public IAdPodInfo AdPodInfo => null;

        public string AdSystem => null;

        public string ContentType => null;

        public string Description => null;

        public bool IsSkippable => false;

        public string TraffickingParameters => null;

        public ICollection<IUiElement> UiElements => null;

        public int Height => 0;

        public int Width => 0;

        public string[] GetAdWrapperIds()
        {
            return null;
        }

        public string[] GetAdWrapperSystems()
        {
            return null;
        }
    }
}
