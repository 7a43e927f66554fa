/*
 * Checks the VASTProcessor helpers against two small VAST responses: a wrapper ad that points at
 * another ad tag, and an inline ad with linear tracking, media files and three companions. Each
 * test parses a fresh XmlDocument, so no test sees another test's edits. The helpers below pick
 * the first Ad node, render ads as id and sequence, and join trimmed node texts, so whole lists
 * compare as one string. Later tests cover merging a wrapper into a nested inline response,
 * limiting, appending and renumbering ads, and the frequency capper, which remembers played ad ids
 * and drops repeats.
 */
using System;
using System.Linq;
using System.Xml;
using IxsaZo.Ads.VAST;
using Xunit;
using static IxsaZo.Ads.VAST.VASTProcessor;

namespace IxsaZo.Tests.Ads;

public class VastTests
{
    /// <summary>
    /// The tag URI sits in CDATA padded with spaces. The wrapper carries one error, impression,
    /// start tracking, click tracking and extension, and the merge test expects each of them after
    /// the inline ad's own.
    /// </summary>
    private const string Wrapper = @"<VAST><Ad id='w'><Wrapper>
<VASTAdTagURI><![CDATA[ https://ads.example/vast?id=1 ]]></VASTAdTagURI>
<Error>https://w/error</Error><Impression>https://w/impression</Impression>
<Creatives><Creative><Linear><TrackingEvents><Tracking event='start'>https://w/start</Tracking></TrackingEvents>
<VideoClicks><ClickTracking>https://w/click</ClickTracking></VideoClicks></Linear></Creative></Creatives>
<Extensions><Extension type='w'/></Extensions></Wrapper></Ad></VAST>";

    /// <summary>
    /// Built to probe edge cases: two start events spelled Start and start, a tracking URL and a
    /// media file padded with spaces, and three companions. These are a 300x250 PNG with a
    /// click-through, a 728x90 with both an iframe and entity-escaped HTML, and a 160x600 whose
    /// static resource is JavaScript rather than an image.
    /// </summary>
    private const string Inline = @"<VAST><Ad id='i'><InLine>
<Error>https://i/error</Error><Impression>https://i/impression</Impression>
<Creatives><Creative><Linear><TrackingEvents>
<Tracking event='Start'>https://i/start1</Tracking><Tracking event='start'> https://i/start2 </Tracking>
<Tracking event='complete'>https://i/complete</Tracking></TrackingEvents>
<VideoClicks><ClickThrough>https://i/through</ClickThrough></VideoClicks>
<MediaFiles><MediaFile> https://i/ad.mp4 </MediaFile><MediaFile>https://i/ad.webm</MediaFile></MediaFiles>
</Linear></Creative><Creative><CompanionAds>
<Companion width='300' height='250'><StaticResource creativeType='image/png'>https://i/c.png</StaticResource>
<CompanionClickThrough>https://i/go</CompanionClickThrough></Companion>
<Companion width='728' height='90'><IFrameResource>https://i/frame</IFrameResource><HTMLResource>&lt;p&gt;ad&lt;/p&gt;</HTMLResource></Companion>
<Companion width='160' height='600'><StaticResource creativeType='text/javascript'>https://i/c.js</StaticResource>
<IFrameResource>https://i/frame2</IFrameResource></Companion>
</CompanionAds></Creative></Creatives>
<Extensions><Extension type='i'/></Extensions></InLine></Ad></VAST>";

    private static XmlDocument Xml(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc;
    }

    /// <summary>
    /// Returns the first Ad node of a freshly parsed document, so a test can change it freely.
    /// </summary>
    private static XmlNode Ad(string xml) => GetAllAdNodes(Xml(xml))[0];

    /// <summary>
    /// Renders each ad as its id followed by its sequence. A missing attribute gives an empty
    /// string, so an ad with id b and no sequence shows as b, and with sequence 2 as b2.
    /// </summary>
    private static string Ads(XmlDocument doc) =>
        string.Join(",", GetAllAdNodes(doc).Cast<XmlElement>().Select(ad => ad.GetAttribute("id") + ad.GetAttribute("sequence")));

    /// <summary>
    /// Trims each text so padded values compare equal to their bare form.
    /// </summary>
    private static string Texts(XmlNodeList nodes) => string.Join(",", nodes.Cast<XmlNode>().Select(node => node.InnerText.Trim()));

    [Fact]
    public void OnlyAWrapperAdHasAnAdTagUri()
    {
        var wrapper = Ad(Wrapper);
        var inline = Ad(Inline);
        Assert.True(IsWrapperWithinAdNode(wrapper) && !IsInlineWithinAdNode(wrapper));
        Assert.True(IsInlineWithinAdNode(inline) && !IsWrapperWithinAdNode(inline));
        Assert.Equal("https://ads.example/vast?id=1", GetAdTagUriFromAdNode(wrapper));
        Assert.Null(GetAdTagUriFromAdNode(inline));
    }

    [Fact]
    public void TrackingUrlsAreFoundByEventNameInAnyCase()
    {
        var inline = Ad(Inline);
        // START matches both Start and start, and start2 comes back without its padding.
        Assert.Equal(new[] { "https://i/start1", "https://i/start2" }, GetTrackingEventUrlsFromAdNodeForEventName(inline, "START"));
        Assert.Equal(new[] { "https://i/complete" }, GetTrackingEventUrlsFromAdNodeForEventName(inline, "complete"));
        Assert.Empty(GetTrackingEventUrlsFromAdNodeForEventName(inline, "pause"));
        var customClick = Xml(Inline.Replace("</ClickThrough>", "</ClickThrough><CustomClick>https://i/custom</CustomClick>"));
        // The CustomClick element is read by VASTModel for the ad with id i, not by VASTProcessor.
        Assert.Equal(new[] { "https://i/custom" }, new IxsaZo.Android.Ads.CustomVastAds.VASTModel(customClick).GetLinearCustomClickUrls("i"));
    }

    [Fact]
    public void TheMediaFileIsTheFirstOneOfTheLinearCreative()
    {
        // The first of the two media files is taken, without its surrounding spaces. The wrapper
        // has no media file, which gives null.
        Assert.Equal("https://i/ad.mp4", GetLinearMediaFileUrlForAd(Ad(Inline)));
        Assert.Null(GetLinearMediaFileUrlForAd(Ad(Wrapper)));
    }

    [Theory]
    [InlineData("<Duration>00:00:30</Duration>", 30)]
    [InlineData("", 0)]
    [InlineData("<Duration>soon</Duration>", 0)]
    public void TheLinearDurationIsReadAsHoursMinutesSecondsAndIsZeroWhenMissingOrUnreadable(string duration, int seconds)
    {
        // Each case builds a bare inline ad whose Linear holds only the given Duration element, or
        // none at all.
        var ad = Ad($"<VAST><Ad><InLine><Creatives><Creative><Linear>{duration}</Linear></Creative></Creatives></InLine></Ad></VAST>");
        Assert.Equal(TimeSpan.FromSeconds(seconds), GetLinearDurationForAd(ad));
    }

    [Fact]
    public void CompanionsAreFilteredBySizeOnlyWhenBothAreGiven()
    {
        var inline = Ad(Inline);
        Assert.Equal(3, GetCompanionAdsNodesForAd(inline).Count);
        Assert.Equal("300", GetCompanionAdsNodesForAd(inline, 300, 250).Cast<XmlElement>().Single().GetAttribute("width"));
        // Given only a width of 300, the filter is not applied, so all three companions come back
        // rather than only the 300x250 one.
        Assert.Equal(3, GetCompanionAdsNodesForAd(inline, 300).Count);
    }

    [Fact]
    public void ACompanionGivesAnImageOnlyForAnImageResourceAndHtmlBeforeAWrappedIFrame()
    {
        var companions = GetCompanionAdsNodesForAd(Ad(Inline));
        Assert.Equal("https://i/c.png", GetImageUrlForCompanionNode(companions[0]));
        Assert.Equal("https://i/go", GetClickThroughUrlForCompanionNode(companions[0]));
        // The PNG companion gives an image and a click-through but no HTML.
        Assert.Null(GetHtmlForCompanionNode(companions[0]));
        // The escaped HTMLResource text is decoded. The 728x90 companion gives this HTML even
        // though it also has an iframe.
        Assert.Equal("<p>ad</p>", GetHtmlForCompanionNode(companions[1]));
        // A static resource typed text/javascript is not an image. The 160x600 companion therefore
        // falls back to its iframe, wrapped in a full HTML page.
        Assert.Null(GetImageUrlForCompanionNode(companions[2]));
        var page = GetHtmlForCompanionNode(companions[2]);
        Assert.StartsWith("<!DOCTYPE html>", page);
        Assert.Contains("<body>\r\n\r\n<iframe src=\"https://i/frame2\"", page);
    }

    [Fact]
    public void OnlyAWrapperMergesItsTrackingAndOnlyIntoACopyOfInlineAds()
    {
        var nested = Xml(Inline);
        // Merging adds the wrapper's error, impression, start tracking, click tracking and
        // extension after the inline ad's own, in that order.
        var merged = MergeVastXML(Ad(Wrapper), nested);
        var ad = GetAllAdNodes(merged)[0];

        Assert.Equal("https://i/error,https://w/error", Texts(GetErrorNodes(ad)));
        Assert.Equal("https://i/impression,https://w/impression", Texts(GetImpressionNodes(ad)));
        Assert.Equal(new[] { "https://i/start1", "https://i/start2", "https://w/start" }, GetTrackingEventUrlsFromAdNodeForEventName(ad, "start"));
        Assert.Equal("https://i/through,https://w/click", Texts(GetVideoClicksNodes(ad)[0].ChildNodes));
        Assert.Equal(2, GetExtensionNodes(ad).Count);
        // The nested document still has its single error, so the merge worked on a copy.
        Assert.Equal(1, GetErrorNodes(GetAllAdNodes(nested)[0]).Count);

        // Merging gives null when the first ad is not a wrapper or the nested response holds no
        // inline ad.
        Assert.Null(MergeVastXML(Ad(Inline), Xml(Inline)));
        Assert.Null(MergeVastXML(Ad(Wrapper), Xml(Wrapper)));
    }

    [Fact]
    public void LimitingAndAppendingKeepTheFirstAdsUpToTheLimitAndRenumberThem()
    {
        var doc = Xml("<VAST><Ad id='a' sequence='7'/><Ad id='b'/><Ad id='c'/></VAST>");
        // Keeps the first two ads and renumbers them from 1, replacing a's sequence 7.
        LimitNumberOfAds(doc, 2);
        Assert.Equal("a1,b2", Ads(doc));

        // With a limit of 4 and two ads already present, d and e are added and renumbered 3 and 4,
        // and f is dropped.
        AppendAds(doc, Xml("<VAST><Ad id='d' sequence='1'/><Ad id='e'/><Ad id='f'/></VAST>"), 4);
        Assert.Equal("a1,b2,d3,e4", Ads(doc));
        // The document already holds four ads, so g is not added.
        AppendAds(doc, Xml("<VAST><Ad id='g'/></VAST>"), 4);
        Assert.Equal("a1,b2,d3,e4", Ads(doc));
    }

    [Fact]
    public void AnAdPlayedWithinTheRepeatCapIsDropped()
    {
        var capper = new VASTFrequencyCapper(TimeSpan.FromMinutes(30));
        var played = DateTimeOffset.UtcNow;
        capper.PlayingAd("a", played);
        var soon = Xml("<VAST><Ad id='a'/><Ad id='b'/></VAST>");
        var later = Xml("<VAST><Ad id='a'/><Ad id='b'/></VAST>");

        // Checked 29 minutes after play, inside the 30-minute cap, ad a is dropped. At exactly 30
        // minutes it is kept, so the cap does not include its end.
        capper.FrequencyCapPotentialAds(null, soon, played.AddMinutes(29));
        capper.FrequencyCapPotentialAds(null, later, played.AddMinutes(30));
        capper.Dispose();
        Assert.Equal("b", Ads(soon));
        Assert.Equal("a,b", Ads(later));
    }

    [Fact]
    public void AnAdAlreadyAcceptedForTheBlockOrRepeatedInTheResponseIsDropped()
    {
        var capper = new VASTFrequencyCapper(TimeSpan.FromMinutes(30));
        var potential = Xml("<VAST><Ad id='a'/><Ad id='b' sequence='2'/><Ad id='b' sequence='3'/></VAST>");

        // Ad a was already accepted for the block, and the second b repeats the first. Only the
        // first b, with sequence 2, survives.
        capper.FrequencyCapPotentialAds(Xml("<VAST><Ad id='a'/></VAST>"), potential);
        capper.Dispose();
        Assert.Equal("b2", Ads(potential));
    }
}
