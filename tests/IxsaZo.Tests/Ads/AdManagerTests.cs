using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IxsaZo.Ads;
using IxsaZo.Playback;
using Xunit;
using State = IxsaZo.Playback.BaseAudioPlayer.PlayerState;

namespace IxsaZo.Tests.Ads;

/// <summary>Mostly only video or only audio rules: AudioAdWithin reads the absent app when video is due too.</summary>
public class AdManagerTests : IAsyncLifetime
{
    private readonly BaseAudioPlayer player = TestPlayer.Create();

    public Task InitializeAsync() => AdServer.LoadNetworkSettings();
    public Task DisposeAsync() => Task.CompletedTask;

    private AdManager Manager(IVideoAdRuleContainer video, IAudioAdRuleContainer audio, bool play = true)
    {
        var manager = AdManager.CreateTestInstance(player, video, audio);
        if (play) player.Play();
        return manager;
    }

    private static bool Due(AdManager manager, string ad) => ad switch
    {
        "video preroll" => manager.ShouldPlayVideoPreroll,
        "video midroll" => manager.ShouldPlayVideoMidroll,
        "audio preroll" => manager.ShouldPlayAudioPreroll,
        _ => manager.ShouldPlayAudioMidroll,
    };

    private AdManager ManagerFor(string ad, VideoRules video, AudioRules audio, bool play = true) =>
        ad.StartsWith("video") ? Manager(video, null, play) : Manager(null, audio, play);

    [Fact]
    public void APremiumMemberGetsNeitherVideoNorAudioAds()
    {
        var video = Manager(new VideoRules(), null);
        var audio = Manager(null, new AudioRules());
        Assert.True(video.ShouldPlayVideoPreroll);
        Assert.True(audio.ShouldPlayAudioPreroll);

        video.SetTestMember(Members.Premium());
        audio.SetTestMember(Members.Premium());
        Assert.False(video.ShouldPlayVideoPreroll);
        Assert.False(audio.ShouldPlayAudioPreroll);
    }

    [Theory]
    [InlineData("video preroll", nameof(VideoRules.MinimumTimeBetweenPrerolls), null)]
    [InlineData("video preroll", nameof(VideoRules.PrerollMinimumAccountAge), null)]
    [InlineData("video preroll", nameof(VideoRules.PrerollsEnabled), false)]
    [InlineData("video midroll", nameof(VideoRules.MinimumTimeBetweenMidrolls), null)]
    [InlineData("video midroll", nameof(VideoRules.MidrollMinimumAccountAge), null)]
    [InlineData("video midroll", nameof(VideoRules.MidrollsEnabled), false)]
    [InlineData("audio preroll", nameof(AudioRules.Interval), null)]
    [InlineData("audio preroll", nameof(AudioRules.PrerollsEnabled), false)]
    [InlineData("audio midroll", nameof(AudioRules.MidrollsEnabled), false)]
    public void AMissingRuleOrADisabledPositionMeansNoAd(string ad, string rule, object value)
    {
        var video = new VideoRules();
        var audio = new AudioRules();
        var manager = ManagerFor(ad, video, audio);
        Assert.True(Due(manager, ad));

        object rules = ad.StartsWith("video") ? video : audio;
        rules.GetType().GetProperty(rule).SetValue(rules, value);
        Assert.False(Due(manager, ad));
    }

    [Theory]
    [InlineData("video preroll")]
    [InlineData("video midroll")]
    [InlineData("audio preroll")]
    [InlineData("audio midroll")]
    [InlineData("audio reset")]
    public async Task AnAdWaitsTheMinimumIntervalFromTheLastAdsEndAndMidrollsFromTheSessionStart(string ad)
    {
        var interval = TimeSpan.FromMilliseconds(300);
        var manager = ManagerFor(ad, new VideoRules { MinimumTimeBetweenPrerolls = interval, MinimumTimeBetweenMidrolls = interval },
            new AudioRules { Interval = interval });
        Assert.Equal(ad.EndsWith("preroll"), Due(manager, ad));
        await Task.Delay(interval * 1.5);
        Assert.True(Due(manager, ad));

        Action[] playAd = ad switch
        {
            "video preroll" => new Action[] { manager.InitiateVideoPreroll, manager.VideoPrerollFinished },
            "video midroll" => new Action[] { manager.InitiateVideoMidroll, manager.VideoMidrollFinished },
            "audio preroll" => new Action[] { manager.InitiateAudioPreroll, manager.AudioAdFinished },
            "audio midroll" => new Action[] { manager.InitiateAudioMidroll, manager.AudioAdFinished },
            _ => new Action[] { manager.ResetAudioAdInfo },
        };
        foreach (var step in playAd) step();
        Assert.False(Due(manager, ad));
        await Task.Delay(interval * 1.5);
        Assert.True(Due(manager, ad));
    }

    [Fact]
    public void VideoAndAudioAdsKeepMaxAdFrequencyApartWhileTheOtherKindIsEnabled()
    {
        // The video interval keeps the next video preroll out of the audio check's look-ahead.
        var audio = new AudioRules();
        var afterVideo = Manager(new VideoRules { MinimumTimeBetweenPrerolls = TimeSpan.FromHours(1) }, audio);
        afterVideo.InitiateVideoPreroll();
        afterVideo.VideoPrerollFinished();
        Assert.False(afterVideo.ShouldPlayAudioPreroll);

        var afterAudio = Manager(new VideoRules(), audio);
        afterAudio.InitiateAudioPreroll();
        afterAudio.AudioAdFinished();
        Assert.False(afterAudio.ShouldPlayVideoPreroll);
        audio.PrerollsEnabled = audio.MidrollsEnabled = false;
        Assert.True(afterAudio.ShouldPlayVideoPreroll);
    }

    [Theory]
    [InlineData("video midroll")]
    [InlineData("audio midroll")]
    public void MidrollsNeedASessionThatPlayingStarts(string ad)
    {
        var manager = ManagerFor(ad, new VideoRules(), new AudioRules(), play: false);
        player.Set(nameof(BaseAudioPlayer.State), State.Buffering);
        Assert.False(Due(manager, ad));

        player.Play();
        Assert.True(Due(manager, ad));
    }

    [Fact]
    public async Task AStopEndsTheSessionAfterTheSessionTimeoutUnlessPlaybackResumes()
    {
        var manager = Manager(new VideoRules { SessionTimeout = TimeSpan.FromMilliseconds(100) }, null);
        player.Set(nameof(BaseAudioPlayer.State), State.Idle);
        player.Play();
        await Task.Delay(300);
        Assert.True(manager.ShouldPlayVideoMidroll);

        player.Set(nameof(BaseAudioPlayer.State), State.Idle);
        var clock = Stopwatch.StartNew();
        while (manager.ShouldPlayVideoMidroll && clock.Elapsed < TimeSpan.FromSeconds(5)) await Task.Delay(20);
        Assert.False(manager.ShouldPlayVideoMidroll);
        Assert.True(manager.ShouldPlayVideoPreroll);
    }

    [Theory]
    [InlineData("video preroll", 1, false)]
    [InlineData("video preroll", 3, true)]
    [InlineData("video midroll", 1, false)]
    [InlineData("video midroll", 3, true)]
    public void VideoAdsNeedTheMinimumAccountAge(string ad, int accountAgeDays, bool due)
    {
        var minimum = TimeSpan.FromDays(2);
        var manager = Manager(new VideoRules { PrerollMinimumAccountAge = minimum, MidrollMinimumAccountAge = minimum }, null);
        manager.SetTestMember(Members.SignedUp(TimeSpan.FromDays(accountAgeDays)));
        Assert.Equal(due, Due(manager, ad));
    }

    [Fact]
    public void CarPlaybackGetsNoVideoAdsButStillGetsAudioAds()
    {
        var manager = Manager(new VideoRules(), new AudioRules());
        Assert.True(manager.ShouldPlayVideoPreroll);

        player.Set(nameof(BaseAudioPlayer.CurrentPlaybackDeviceType), BaseAudioPlayer.PlaybackDeviceType.Car);
        Assert.False(manager.ShouldPlayVideoPreroll);
        Assert.True(manager.ShouldPlayAudioPreroll);
    }

    [Fact]
    public void AnUnfinishedVideoMidrollForcesAPrerollUntilAPrerollFinishes()
    {
        var manager = Manager(new VideoRules { MinimumTimeBetweenPrerolls = null }, null);
        manager.InitiateVideoMidroll();
        Assert.True(manager.ShouldPlayVideoPreroll);

        manager.VideoPrerollFinished();
        Assert.False(manager.ShouldPlayVideoPreroll);
    }
}
