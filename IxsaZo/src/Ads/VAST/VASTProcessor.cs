/*
 * Reads and rewrites VAST ad XML through fixed XPath expressions held as constants. Static lookups
 * pull ad nodes, titles, tracking, error, impression, click and extension nodes, linear media and
 * companion resources out of a document or a single Ad node. The manipulation helpers append or
 * trim ads under the root VAST element and then renumber their sequence attributes. MergeVastXML
 * clones a nested response and copies a wrapper ad's error, impression, tracking, click and
 * extension nodes into each inline ad of that clone, so the nested document passed in is left
 * unchanged. Failed lookups mostly come back as null or empty lists rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Ads.VAST
{
    /// <summary>
    /// This processor class helps out with organizing nodes for VAST documents.
    /// </summary>
    public class VASTProcessor
    {
        /// <summary>
        /// VASTTagName is searched by tag name in ModifyVastDocumentForAdProviders; the value of
        /// the ProviderParameterKey query parameter is compared exactly against ADSWIZZProvider.
        /// </summary>
        public const string VASTTagName = "VASTAdTagURI";
        public const string ADSWIZZProvider = "ADSWIZZ";
        public const string ProviderParameterKey = "providerKey";

        public const string VASTPath = "/VAST";

        #region Ads

        /// <summary>
        /// "//Ad" matches Ad elements at any depth, not only direct children of VAST, so counts
        /// from GetAllAdNodes include nested ones.
        /// </summary>
        public const string DocumentAdsPath = "//Ad";
        /// <summary>
        /// The id is inserted verbatim between single quotes by string.Format.
        /// </summary>
        public const string DocumentAdsWithIdPathTemplate = ".//Ad[@id='{0}']";
        #endregion

        #region Ads > Ad

        public const string AdWrapperPath = "Wrapper";
        public const string AdInlinePath = "InLine";

        // Wrapper
        public const string AdVASTAdTagURIPath = "Wrapper/VASTAdTagURI";

        // General
        public const string AdTitlePath = ".//AdTitle";
        /// <summary>
        /// The "*" step goes through any child of the Ad, so these paths match Impression and Error
        /// under both Wrapper and InLine.
        /// </summary>
        public const string AdImpressionPath = "*/Impression";
        public const string AdErrorPath = "*/Error";

        // Extensions
        public const string AdExtensionPath = "*/Extensions/Extension";

        // Tracking
        public const string AdTrackingElementsPathTemplate = ".//Tracking[translate(@event, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='{0}']";

        // Companions
        public const string AdCompanionElementsPath = ".//CompanionAds/Companion";
        public const string AdCompanionWithWidthAndHeightTemplate = AdCompanionElementsPath + "[@width='{0}'][@height='{1}']";

        // Linear
        public const string AdVideoClicksElementsPath =  "*/Creatives/Creative/Linear/VideoClicks";
        public const string AdLinearElementsPath = ".//Creatives/Creative/Linear";
        public const string AdTrackingEventsElementsPath = ".//TrackingEvents";
        #endregion

        #region Ads > Ad > Linear

        /// <summary>
        /// These paths are relative to the Linear node; "MediaFiles//MediaFile" finds MediaFile
        /// elements at any depth below MediaFiles.
        /// </summary>
        public const string LinearDurationElementPath = "Duration";
        public const string LinearMediaFileElementsPath = "MediaFiles//MediaFile";
        public const string LinearCustomClickElementsPath = ".//CustomClick";
        #endregion

        #region Ads > Compaion

        /// <summary>
        /// Matches only a StaticResource whose creativeType contains "image", such as "image/png".
        /// </summary>
        public const string CompanionStaticResourceImageElementPath = "StaticResource[contains(@creativeType, 'image')]";
        public const string CompanionHTMLResourceElementPath = "HTMLResource";
        public const string CompanionIFrameResourceElementPath = "IFrameResource";
        public const string CompanionCompanionClickThroughElementPath = "CompanionClickThrough";
        #endregion

        private static readonly Logger logger = LogManager.GetLogger(nameof(VASTProcessor));

        public VASTProcessor()
        {
        }

        public static bool IsVastDocument(XmlDocument doc)
        {
            // True only when the document root is a single VAST element; any other root name gives
            // false.
            return doc.SelectNodes(VASTPath).Count == 1;
        }

        public static void ModifyVastDocumentForAdProviders(XmlDocument xmlDoc)
        {
            // Only the first VASTAdTagURI in document order is used; the XmlNodeList indexer
            // returns null when none exist, so such documents are left untouched.
            XmlNode adTagUriXmlNode = xmlDoc.GetElementsByTagName(VASTTagName)[0];
            if (adTagUriXmlNode == null)
                return;

            // The Uri constructor throws for text that is not an absolute URI, and that exception
            // reaches the caller.
            Uri adTagUri = new Uri(adTagUriXmlNode.InnerText);

            Dictionary<string, string> parameters = adTagUri.DecodeQueryParameters();
            if (parameters.TryGetValue(ProviderParameterKey, out string provider) &&
                provider != null &&
                provider == ADSWIZZProvider)
            {
                var dataPreferenceContainer = IxsaZoApplication.Instance.DataPreferences;
                // A missing DataPreferences container counts as not personalized.
                bool personalizeAds = dataPreferenceContainer?.PersonalizeAds ?? false;

                // bool.ToString gives "True" or "False", which is lowered here, producing for
                // example "&aw_0_req.gdpr=false".
                var gdprString = "&aw_0_req.gdpr=" + personalizeAds.ToString().ToLower();

                // The parameter is added to the end of the original text with a leading ampersand;
                // no other part of the URI is changed.
                var newUrl = adTagUri.OriginalString + gdprString;

                adTagUriXmlNode.InnerText = newUrl;
            }
        }

        public static XmlNodeList GetAllAdNodes(XmlDocument doc)
        {
            return doc.SelectNodes(DocumentAdsPath);
        }

        public static XmlNodeList GetAdNodesForID(XmlDocument doc, string adId)
        {
            return doc.SelectNodes(string.Format(DocumentAdsWithIdPathTemplate, adId));
        }

        public static string GetTitleFromAd(XmlNode adNode)
        {
            return adNode.SelectSingleNode(AdTitlePath)?.InnerText;
        }


        #region XML Inspection

        public static bool IsWrapperWithinAdNode(XmlNode node)
        {
            // Only direct Wrapper children of the given node are checked.
            return node.SelectNodes(AdWrapperPath).Count > 0;
        }

        public static bool IsInlineWithinAdNode(XmlNode node)
        {
            return node.SelectNodes(AdInlinePath).Count > 0;
        }

        public static string GetAdTagUriFromAdNode(XmlNode node)
        {
            // Non-wrapper ads return null without searching for a tag URI.
            if (!VASTProcessor.IsWrapperWithinAdNode(node))
                return null;

            var urlNode = node.SelectSingleNode(AdVASTAdTagURIPath);
            return urlNode?.ValueOrInnerText();
        }

        public static IList<string> GetTrackingEventUrlsFromAdNodeForEventName(XmlNode node, string eventName)
        {
            // The event name is lowercased, and the event attribute is lowercased by XPath
            // translate, so "Start" and "start" match alike; a null name formats as an empty
            // string and matches only empty event attributes.
            var xpath = string.Format(AdTrackingElementsPathTemplate, eventName?.ToLower());
            var firedEvents = node.SelectNodes(xpath);

            // Each matching Tracking element adds one string, in document order; with no matches
            // the list is empty.
            return firedEvents.AsEnumerable().Select(x => x.ValueOrInnerText()).ToList();
        }

        public static XmlNodeList GetErrorNodes(XmlNode node)
        {
            return node.SelectNodes(AdErrorPath);
        }

        public static XmlNodeList GetImpressionNodes(XmlNode node)
        {
            return node.SelectNodes(AdImpressionPath);
        }

        public static XmlNodeList GetVideoClicksNodes(XmlNode node)
        {
            return node.SelectNodes(AdVideoClicksElementsPath);
        }

        public static XmlNodeList GetExtensionNodes(XmlNode node)
        {
            return node.SelectNodes(AdExtensionPath);
        }

        public static XmlNode GetLinearCreativeForAd(XmlNode adNode)
        {
            return adNode.SelectSingleNode(AdLinearElementsPath);
        }

        public static TimeSpan GetLinearDurationForAd(XmlNode adNode)
        {
            try
            {
                XmlNode linearNode = GetLinearCreativeForAd(adNode);
                // TimeSpan.Parse expects text such as "00:00:30" for thirty seconds.
                string durationString = linearNode?.SelectSingleNode(LinearDurationElementPath).ValueOrInnerText();

                return TimeSpan.Parse(durationString);
            }
            catch (Exception ex)
            {
                // Any exception while reading or parsing, including a missing Linear node that
                // leaves durationString null, is logged and reported as a zero duration.
                logger.ErrorException("Problem reading duration from XML.", ex);
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gets the media file URL for the ad, if it exists.
        /// </summary>
        /// <param name="adNode">Ad node.</param>
        public static string GetLinearMediaFileUrlForAd(XmlNode adNode)
        {
            XmlNodeList mediaFiles = GetLinearMediaFileNodesForAd(adNode);

            if (mediaFiles == null)
                return null;

            // Item(0) returns null for an empty list, so an ad without media files gives null;
            // only the first MediaFile is used.
            XmlNode firstMediaFile = mediaFiles.Item(0);
            if (firstMediaFile == null)
                return null;

            return firstMediaFile.ValueOrInnerText();
        }

        /// <summary>
        /// Returns media files node list.
        /// </summary>
        /// <param name="adNode">Ad node.</param>
        public static XmlNodeList GetLinearMediaFileNodesForAd(XmlNode adNode)
        {
            return GetLinearCreativeForAd(adNode)?.SelectNodes(LinearMediaFileElementsPath);
        }

        public static XmlNodeList GetLinearCustomClickNodesForAd(XmlNode adNode)
        {
            return GetLinearCreativeForAd(adNode)?.SelectNodes(LinearCustomClickElementsPath);
        }

        public static XmlNodeList GetCompanionAdsNodesForAd(XmlNode adNode, int width = -1, int height = -1)
        {
            // Filtering happens only when both sizes are positive; the default -1, or any zero or
            // negative value, returns all companions.
            if (width > 0 && height > 0)
            {
                return adNode.SelectNodes(string.Format(AdCompanionWithWidthAndHeightTemplate, width, height));
            }

            return adNode.SelectNodes(AdCompanionElementsPath);
        }

        public static string GetHtmlForCompanionNode(XmlNode companionNode)
        {
            // HTMLResource wins; IFrameResource is tried only when it is absent, and
            // StaticResource is never used here.
            string html = companionNode?.SelectSingleNode(CompanionHTMLResourceElementPath)?.ValueOrInnerText();

            if (html != null)
            {
                logger.Debug("Using HtmlResource.");
                return html;   
            }

            string iFrame = companionNode?.SelectSingleNode(CompanionIFrameResourceElementPath)?.ValueOrInnerText();

            if (iFrame != null)
            {
                logger.Debug($"Using wrapped {CompanionIFrameResourceElementPath}.");
                // The iframe resource URL is loaded by an iframe inside a minimal HTML page so it
                // can be rendered as a full document.
                return $"<!DOCTYPE html>\r\n<html>\r\n<body>\r\n\r\n<iframe src=\"{System.Net.WebUtility.HtmlEncode(iFrame.Trim())}\" frameborder=\"0\" scrolling=\"no\"></iframe>\r\n\r\n</body>\r\n</html>";
            }

            logger.Debug($"No HtmlResource or {CompanionIFrameResourceElementPath} for companion node, returning null.");
            return null;
        }

        public static string GetImageUrlForCompanionNode(XmlNode companionNode)
        {
            return companionNode?.SelectSingleNode(CompanionStaticResourceImageElementPath)?.ValueOrInnerText();
        }

        public static string GetClickThroughUrlForCompanionNode(XmlNode companionNode)
        {
            return companionNode?.SelectSingleNode(CompanionCompanionClickThroughElementPath)?.ValueOrInnerText();
        }
        #endregion

        #region XML Manipulation helpers

        public static void AppendAds(XmlDocument destinationXml, XmlDocument fromXml, int limit)
        {
            // Null documents make this a no-op.
            if (destinationXml == null || fromXml == null)
                return;

            // Nothing is added when the destination already holds limit or more ads, so a limit of
            // zero or less always stops here.
            if (VASTProcessor.GetAllAdNodes(destinationXml).Count >= limit)
                return;

            XmlNode mainVastNode = destinationXml.SelectSingleNode(VASTPath);
            if (mainVastNode == null)
                return;

            XmlNodeList allAds = VASTProcessor.GetAllAdNodes(fromXml);

            // Source ads are imported in order and appended after existing children, and the count
            // is checked after each append; with limit 3 and one existing ad, only the first two
            // source ads are added.
            foreach (XmlNode node in allAds)
            {
                XmlNode importNode = destinationXml.ImportNode(node, true);
                mainVastNode.AppendChild(importNode);

                if (VASTProcessor.GetAllAdNodes(destinationXml).Count >= limit)
                    break;
            }

            // Renumbers every ad so the appended ones continue the sequence.
            UpdateAdSequenceValues(destinationXml);
        }

        public static void LimitNumberOfAds(XmlDocument xmlDoc, int limit)
        {
            if (xmlDoc == null)
                return;

            var allRootAds = GetAllAdNodes(xmlDoc);

            if (allRootAds.Count <= limit)
                return;

            List<XmlNode> nodesToRemove = new List<XmlNode>();

            int nodeCount = 0;
            // The first limit ads in document order are kept; the rest are collected here and
            // removed in a separate pass.
            foreach (XmlNode node in allRootAds)
            {
                nodeCount++;
                if (nodeCount > limit)
                {
                    nodesToRemove.Add(node);
                    continue;
                }
            }

            var mainVastNode = xmlDoc.SelectSingleNode(VASTPath);

            foreach (XmlNode node in nodesToRemove)
            {
                mainVastNode?.RemoveChild(node);
            }

            // Remaining ads are renumbered from 1 so no gaps are left by the removals.
            UpdateAdSequenceValues(xmlDoc);
        }

        /// <summary>
        /// Updates the ad sequence values.
        /// </summary>
        /// <param name="xmlDoc">Xml document.</param>
        public static void UpdateAdSequenceValues(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
                return;

            var allRootAds = GetAllAdNodes(xmlDoc);
            if (allRootAds.Count > 0)
            {
                int nodeCount = 0;

                foreach (XmlNode node in allRootAds)
                {
                    nodeCount++;
                    var element = node as XmlElement;
                    // Sets sequence to the 1-based position in document order, replacing any
                    // existing value, so three ads get "1", "2", "3".
                    element?.SetAttribute("sequence", nodeCount.ToString());
                }
            }
        }

        public static XmlDocument MergeVastXML(XmlNode parentAdNode, XmlDocument nestedXml)
        {
            XmlNodeList nestedAdNodes = GetAllAdNodes(nestedXml);
            // Returns null unless the parent is a wrapper, the nested document has at least one
            // Ad, and every nested Ad has an InLine child.
            if (nestedAdNodes.Count < 1 || !IsWrapperWithinAdNode(parentAdNode))
                return null;

            foreach (XmlNode childAdNode in nestedAdNodes)
            {
                if (!IsInlineWithinAdNode(childAdNode))
                    return null;
            }

            //Let's deepclone the nested Xml so that we're not doing in-place modifications.
            var mergedClone = nestedXml.Clone() as XmlDocument;
            // Ad nodes are selected again from the clone so the merges write into it and not into
            // nestedXml.
            XmlNodeList allNestedAdNodes = GetAllAdNodes(mergedClone);

            // Errors and impressions are both appended to InLine, so this order puts the copied
            // errors ahead of the copied impressions.
            MergeErrorNodes(allNestedAdNodes, parentAdNode);
            MergeImpressionNodes(allNestedAdNodes, parentAdNode);
            MergeTrackingNodes(allNestedAdNodes, parentAdNode);
            MergeClickTrackingNodes(allNestedAdNodes, parentAdNode);
            MergeExtensionNodes(allNestedAdNodes, parentAdNode);

            return mergedClone;
        }

        static void MergeErrorNodes(XmlNodeList allMergedAdNodes, XmlNode parentAdNode)
        {
            XmlNodeList parentErrorNodes = GetErrorNodes(parentAdNode);

            foreach (XmlNode mergedAdNode in allMergedAdNodes)
            {
                // Takes the first InLine child; MergeVastXML has already checked that one exists.
                XmlNode inlineMeragedNode = mergedAdNode.SelectNodes(AdInlinePath)[0];

                foreach (XmlNode parentNode in parentErrorNodes)
                {
                    // ImportNode makes a deep copy owned by the clone's document, which lets it be
                    // appended there.
                    XmlNode importingNode = inlineMeragedNode.OwnerDocument.ImportNode(parentNode, true);
                    inlineMeragedNode.AppendChild(importingNode);
                }
            }
        }

        static void MergeImpressionNodes(XmlNodeList allMergedAdNodes, XmlNode parentAdNode)
        {
            XmlNodeList parentImpressionNodes = GetImpressionNodes(parentAdNode);

            foreach (XmlNode mergedAdNode in allMergedAdNodes)
            {
                XmlNode inlineMeragedNode = mergedAdNode.SelectNodes(AdInlinePath)[0];

                foreach (XmlNode parentNode in parentImpressionNodes)
                {
                    XmlNode importingNode = inlineMeragedNode.OwnerDocument.ImportNode(parentNode, true);
                    inlineMeragedNode.AppendChild(importingNode);
                }
            }
        }

        static void MergeTrackingNodes(XmlNodeList allMergedAdNodes, XmlNode parentAdNode)
        {
            // Collects every TrackingEvents container anywhere under the parent ad; the children
            // of these containers are copied, not the containers themselves.
            XmlNodeList parentTrackingNodes = parentAdNode.SelectNodes(AdTrackingEventsElementsPath);

            foreach (XmlNode adNode in allMergedAdNodes)
            {
                // Only linear TrackingEvents inside InLine receive copies; an inline ad without
                // one gets none of the parent's tracking.
                XmlNodeList allInlineTrackingNodes = adNode.SelectNodes(AdInlinePath + "/Creatives/Creative/Linear/TrackingEvents");

                foreach (XmlNode verticalInlineNode in allInlineTrackingNodes)
                {
                    foreach (XmlNode horizontalParentNode in parentTrackingNodes)
                    {
                        // All child nodes are copied, not only Tracking elements.
                        foreach (XmlNode trackingNode in horizontalParentNode.ChildNodes)
                        {
                            XmlNode importingNode = verticalInlineNode.OwnerDocument.ImportNode(trackingNode, true);
                            verticalInlineNode.AppendChild(importingNode);
                        }
                    }
                }
            }
        }

        static void MergeClickTrackingNodes(XmlNodeList allMergedAdNodes, XmlNode parentAdNode)
        {
            // Parent VideoClicks from either Wrapper or InLine are gathered, and their children
            // are appended into each inline VideoClicks.
            XmlNodeList parentClickTrackingNodes = VASTProcessor.GetVideoClicksNodes(parentAdNode);

            foreach (XmlNode adNode in allMergedAdNodes)
            {
                XmlNodeList allInlineTrackingNodes = VASTProcessor.GetVideoClicksNodes(adNode);

                foreach (XmlNode trackingVerticalNode in allInlineTrackingNodes)
                {
                    foreach (XmlNode trackingHorizontalNode in parentClickTrackingNodes)
                    {
                        foreach (XmlNode trackingNode in trackingHorizontalNode.ChildNodes)
                        {
                            XmlNode importingNode = trackingVerticalNode.OwnerDocument.ImportNode(trackingNode, true);
                            trackingVerticalNode.AppendChild(importingNode);
                        }
                    }
                }
            }
        }

        static void MergeExtensionNodes(XmlNodeList allMergedAdNodes, XmlNode parentAdNode)
        {
            // Whole Extension elements are copied into each InLine/Extensions container; inline
            // ads without Extensions receive none.
            XmlNodeList parentExtensionNodes = VASTProcessor.GetExtensionNodes(parentAdNode);

            foreach (XmlNode adNode in allMergedAdNodes)
            {
                XmlNodeList allInlineExtensionNodes = adNode.SelectNodes(AdInlinePath + "/Extensions");

                foreach (XmlNode inlineVerticalNode in allInlineExtensionNodes)
                {
                    foreach (XmlNode extensionNode in parentExtensionNodes)
                    {
                        XmlNode importingNode = inlineVerticalNode.OwnerDocument.ImportNode(extensionNode, true);
                        inlineVerticalNode.AppendChild(importingNode);
                    }
                }
            }
        }
        #endregion
    }
}
