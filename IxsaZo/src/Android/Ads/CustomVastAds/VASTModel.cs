/*
 * Answers ad-level questions by querying a parsed VAST document through VASTProcessor: the ad
 * list, impression, tracking and custom click URLs, the media file, and companion content for a
 * given size. Every call queries the XML again and nothing is cached. List lookups gather results
 * from every ad node with the requested id, while single-value lookups use only the first matching
 * ad node and its first matching companion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxsaZo.Ads.VAST;
using IxsaZo.Support;
using Com.Google.Ads.Interactivemedia.V3.Api;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	public class VASTModel : IVASTModel
	{
		private readonly XmlDocument xmlDoc;

		public VASTModel(XmlDocument xmlDoc)
		{
			this.xmlDoc = xmlDoc;
		}

		public IList<XmlNode> GetAdNodeList()
		{
			return VASTProcessor.GetAllAdNodes(xmlDoc).AsEnumerable().ToList();
		}

		public IList<IAd> GetAdList()
		{
			// Wraps each ad node in an Ad in document order, which is the order AdsManager queues
			// and plays them.
			return GetAdNodeList().Select<XmlNode, IAd>(x => new Ad(x)).ToList();
		}

		public IList<string> GetImpressionUrls(string adId)
		{
			return VASTProcessor.GetAdNodesForID(xmlDoc, adId).AsEnumerable()
				.SelectMany(adNode => VASTProcessor.GetImpressionNodes(adNode).AsEnumerable()
					.Select(impressionNode => impressionNode.ValueOrInnerText())).ToList();
		}

		public IList<string> GetTrackingUrls(string adId, string trackingEvent)
		{
			// Normalizes the event name before matching, e.g. FIRST_QUARTILE and firstQuartile
			// both become firstquartile.
			trackingEvent = trackingEvent.ToLower().Replace("_", string.Empty);
			return VASTProcessor.GetAdNodesForID(xmlDoc, adId).AsEnumerable()
				.SelectMany(adNode => VASTProcessor.GetTrackingEventUrlsFromAdNodeForEventName(adNode, trackingEvent)).ToList();
		}

		public string GetLinearMediaFileUrl(string adId) => VASTProcessor.GetLinearMediaFileUrlForAd(GetSingleAdNode(adId));

		public IList<string> GetLinearCustomClickUrls(string adId)
		{
			// Reads CustomClick URLs by XPath under Linear/VideoClicks directly instead of through
			// VASTProcessor.
			return VASTProcessor.GetAdNodesForID(xmlDoc, adId).AsEnumerable()
				.SelectMany(adNode => adNode.SelectNodes(".//Linear/VideoClicks/CustomClick").Cast<XmlNode>()
					.Select(customClickNode => customClickNode.ValueOrInnerText())).ToList();
		}

		public string GetCompanionHtmlSnippet(string adId, int width, int height) =>
			VASTProcessor.GetHtmlForCompanionNode(GetCompanionNodeForAd(adId, width, height));

		public string GetCompanionDisplayUrl(string adId, int width, int height) =>
			VASTProcessor.GetImageUrlForCompanionNode(GetCompanionNodeForAd(adId, width, height));

		public string GetCompanionClickThroughUrl(string adId, int width, int height) =>
			VASTProcessor.GetClickThroughUrlForCompanionNode(GetCompanionNodeForAd(adId, width, height));

		/// <summary>
		/// Item(0) yields null when no companion matches the size, and that null is passed on to
		/// the VASTProcessor helper that reads the companion.
		/// </summary>
		private XmlNode GetCompanionNodeForAd(string adId, int width, int height) =>
			VASTProcessor.GetCompanionAdsNodesForAd(GetSingleAdNode(adId), width, height).Item(0);

		private XmlNode GetSingleAdNode(string adId) => VASTProcessor.GetAdNodesForID(xmlDoc, adId).Item(0);
	}
}
