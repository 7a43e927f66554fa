using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Google.Android.Exoplayer2;
using IxsaZo.Ads;
using IxsaZo.Api;
using IxsaZo.Playback;
using Xunit;
using ExoPlayer = Com.Google.Android.Exoplayer2.Player;

namespace IxsaZo.Tests.Ads
{
    /// <summary>
    /// The ad rules as the app joins them: an AdManager made as the app makes its own, on the app's
    /// AudioPlayer and the service's rules for Android (audio prerolls 15 minutes apart, audio
    /// midrolls 30 minutes into a session; video prerolls an hour apart, to accounts a day old, and
    /// no video midroll; an ad of one kind 15 minutes after one of the other).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public sealed class AdManagerTests : IAsyncLifetime
    {
        private readonly ServiceFixture service;
        private AdManager ads;

        public AdManagerTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        public async Task InitializeAsync()
        {
            await service.SignInNewMember();
            await ServiceFixture.Eventually(() => App.AdBlocks?.Count > 0 && App.NetworkSettings.Mobile != null);
            ads = new AdManager(App);
        }

        public Task DisposeAsync()
        {
            ads.Dispose();
            global::Android.OS.Looper.MainLooper.Invoke(() => App.MemberSession = null);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tunes in, the host acting meanwhile, until ExoPlayer is told to play; then the engine
        /// reports that it plays.
        /// </summary>
        private async Task TuneIn()
        {
            App.AudioPlayer.PlayChannel(App.GetChannel("calm-piano"), AudioPlayer.ChannelListContext.All);
            var exo = ExoPlayerFactory.Players.Last();
            await ServiceFixture.Eventually(() =>
            {
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
                return exo.PlayWhenReady && App.AudioPlayer.Track != null;
            });
            ((PlayerDefaultEventListener)exo.Listeners.Single()).OnPlayerStateChanged(true, ExoPlayer.StateReady);
            Assert.True(App.AudioPlayer.IsPlaying);
        }

        private static IxsaZoAPI.Member SignedUpDaysAgo(int days) => new IxsaZoAPI.Member { SignupDate = DateTimeOffset.Now.AddDays(-days) };

        [Fact]
        public async Task AFreeListenerGetsAnAudioPrerollAndThenNoAudioAdUntilItsIntervalHasPassed()
        {
            Assert.True(ads.ShouldPlayAudioPreroll);
            await TuneIn();
            // The first midroll waits its interval from the session's start.
            Assert.False(ads.ShouldPlayAudioMidroll);

            ads.InitiateAudioPreroll();
            Assert.True(ads.AnyAudioAdPlaying);
            Assert.Equal(IxsaZoAPI.AdBlock.AdPosition.Preroll, ads.AdPositionForCurrentAudioAd);
            ads.AudioAdFinished();
            Assert.False(ads.AnyAudioAdPlaying);
            Assert.False(ads.ShouldPlayAudioPreroll);
        }

        [Fact]
        public void APremiumMemberGetsNoAd()
        {
            var premium = new IxsaZoAPI.Service { Key = Config.Instance.PremiumServiceKey };
            ads.SetTestMember(new IxsaZoAPI.Member
            {
                Subscriptions = new List<IxsaZoAPI.Subscription> { new IxsaZoAPI.Subscription { Status = "active", Services = new List<IxsaZoAPI.Service> { premium } } }
            });

            Assert.False(ads.ShouldPlayAudioPreroll);
            ads.InitiateVideoMidroll();
            Assert.False(ads.ShouldPlayVideoPreroll);
        }

        [Fact]
        public void AVideoPrerollWaitsForTheAccountsAgeAndKeepsAudioAndVideoAdsApart()
        {
            Assert.False(ads.ShouldPlayVideoPreroll);
            ads.SetTestMember(SignedUpDaysAgo(2));
            Assert.True(ads.ShouldPlayVideoPreroll);

            ads.InitiateVideoPreroll();
            ads.VideoPrerollFinished();
            Assert.False(ads.ShouldPlayVideoPreroll);
            Assert.False(ads.ShouldPlayAudioPreroll);

            using (var afterAudio = new AdManager(App))
            {
                afterAudio.SetTestMember(SignedUpDaysAgo(2));
                afterAudio.InitiateAudioPreroll();
                afterAudio.AudioAdFinished();
                Assert.False(afterAudio.ShouldPlayVideoPreroll);
            }
        }

        [Fact]
        public async Task WithoutAVideoMidrollBlockNoVideoMidrollComesButAnUnfinishedOneForcesAPreroll()
        {
            await TuneIn();
            Assert.False(ads.ShouldPlayVideoMidroll);

            ads.InitiateVideoMidroll();
            Assert.True(ads.ShouldPlayVideoPreroll);
            ads.VideoPrerollFinished();
            Assert.False(ads.ShouldPlayVideoPreroll);
        }
    }
}
