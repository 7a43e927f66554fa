/*
 * Queries over a parsed VAST ad document: list the ad XML nodes, then, by ad id, read impression
 * and tracking URLs, the linear media file and its click URLs, and companion URLs matched by size.
 */
using System.Collections.Generic;
using System.Xml;

namespace IxsaZo.Ads.VAST
{
    public interface IVASTModel
    { 
        IList<XmlNode> GetAdNodeList();
            
        IList<string> GetImpressionUrls(string adId);
        IList<string> GetTrackingUrls(string adId, string trackingEvent);

        string GetLinearMediaFileUrl(string adId);
        IList<string> GetLinearCustomClickUrls(string adId);

        string GetCompanionDisplayUrl(string adId, int width, int height);
        string GetCompanionClickThroughUrl(string adId, int width, int height);
    }
}
