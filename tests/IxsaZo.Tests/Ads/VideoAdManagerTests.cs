using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxsaZo.Ads;
using Xunit;

namespace IxsaZo.Tests.Ads;

public class VideoAdManagerTests
{
    private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

    /// <summary>Each manager made here shares one settings store, as after a restart.</summary>
    private VideoAdManager Manager(VideoRules rules)
    {
        var manager = VideoAdManager.CreateTestInstance(rules);
        manager.Settings = settings;
        return manager;
    }

    private static bool Due(VideoAdManager manager, string ad) => ad == "preroll" ? manager.ShouldPlayPreroll : manager.ShouldPlayMidroll;

    [Fact]
    public void APremiumMemberGetsNoVideoAds()
    {
        var manager = Manager(new VideoRules());
        Assert.True(manager.ShouldPlayPreroll && manager.ShouldPlayMidroll);

        manager.SetTestMember(Members.Premium());
        Assert.False(manager.ShouldPlayPreroll);
        Assert.False(manager.ShouldPlayMidroll);
    }

    [Theory]
    [InlineData("preroll", nameof(VideoRules.MinimumTimeBetweenPrerolls), null)]
    [InlineData("preroll", nameof(VideoRules.PrerollMinimumAccountAge), null)]
    [InlineData("preroll", nameof(VideoRules.PrerollsEnabled), false)]
    [InlineData("midroll", nameof(VideoRules.MinimumTimeBetweenMidrolls), null)]
    [InlineData("midroll", nameof(VideoRules.MidrollMinimumAccountAge), null)]
    [InlineData("midroll", nameof(VideoRules.MidrollsEnabled), false)]
    public void AMissingRuleOrADisabledPositionMeansNoAd(string ad, string rule, object value)
    {
        var rules = new VideoRules();
        var manager = Manager(rules);
        Assert.True(Due(manager, ad));

        typeof(VideoRules).GetProperty(rule).SetValue(rules, value);
        Assert.False(Due(manager, ad));
    }

    [Theory]
    [InlineData("preroll")]
    [InlineData("midroll")]
    public async Task EitherAdsEndHoldsBackBothKindsForTheirMinimumInterval(string ad)
    {
        var interval = TimeSpan.FromMilliseconds(300);
        var manager = Manager(new VideoRules { MinimumTimeBetweenPrerolls = interval, MinimumTimeBetweenMidrolls = interval });
        if (ad == "preroll") { manager.InitiatePreroll(); manager.PrerollFinished(); }
        else { manager.InitiateMidroll(); manager.MidrollFinished(); }
        Assert.False(manager.ShouldPlayPreroll);
        Assert.False(manager.ShouldPlayMidroll);

        await Task.Delay(interval * 1.5);
        Assert.True(manager.ShouldPlayPreroll && manager.ShouldPlayMidroll);
    }

    [Theory]
    [InlineData("preroll", 1, false)]
    [InlineData("preroll", 3, true)]
    [InlineData("midroll", 1, false)]
    [InlineData("midroll", 3, true)]
    public void VideoAdsNeedTheMinimumAccountAge(string ad, int accountAgeDays, bool due)
    {
        var minimum = TimeSpan.FromDays(2);
        var manager = Manager(new VideoRules { PrerollMinimumAccountAge = minimum, MidrollMinimumAccountAge = minimum });
        manager.SetTestMember(Members.SignedUp(TimeSpan.FromDays(accountAgeDays)));
        Assert.Equal(due, Due(manager, ad));
    }

    [Fact]
    public void AnUnfinishedMidrollForcesAPrerollUntilAPrerollFinishes()
    {
        var manager = Manager(new VideoRules { MinimumTimeBetweenPrerolls = null });
        manager.InitiateMidroll();
        Assert.True(manager.ShouldPlayPreroll);

        manager.PrerollFinished();
        Assert.False(manager.ShouldPlayPreroll);
    }

    [Fact]
    public void InProgressFlagsAndTheLastAdEndSurviveARestartThroughSettings()
    {
        var rules = new VideoRules { MinimumTimeBetweenPrerolls = TimeSpan.FromHours(1), MinimumTimeBetweenMidrolls = TimeSpan.FromHours(1) };
        var first = Manager(rules);
        first.InitiatePreroll();
        first.InitiateMidroll();

        var restarted = Manager(rules);
        Assert.True(restarted.PrerollInProgress);
        Assert.True(restarted.MidrollInProgress);

        restarted.PrerollFinished();
        var again = Manager(rules);
        Assert.False(again.PrerollInProgress || again.MidrollInProgress);
        Assert.False(again.ShouldPlayPreroll);
        Assert.False(again.ShouldPlayMidroll);
    }

    [Fact]
    public void PreloadingAMidrollAsksForTheAdOncePerWindow()
    {
        var manager = Manager(new VideoRules());
        var asked = 0;
        manager.ShouldCacheAd += (sender, args) => asked++;
        foreach (var preload in new[] { true, true, false, true }) manager.ShouldPreloadMidroll = preload;
        Assert.Equal(2, asked);
    }
}
