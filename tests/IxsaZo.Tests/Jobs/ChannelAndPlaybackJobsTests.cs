/*
 * Runs end-to-end checks against a shared running service: channel loading, favourites, radio and
 * on-demand playback routines, and the free listener's skip limit. Each instance gets the
 * collection's ServiceFixture and reads the application through it, so App state such as channels,
 * favourites and upcoming events is shared by every test in the collection. Most tests first sign
 * in a new member so that account data starts empty. Results that reach the service asynchronously
 * are polled with ServiceFixture.Eventually rather than asserted at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using Xunit;

namespace IxsaZo.Tests.Jobs
{
    /// <summary>
    /// Joining the named xUnit collection gives this class the same ServiceFixture instance as the
    /// other classes in it, and xUnit does not run those classes in parallel with each other.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ChannelAndPlaybackJobsTests
    {
        private readonly ServiceFixture service;

        public ChannelAndPlaybackJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        [Fact]
        public void ChannelsFiltersStreamSetsAndEventsAreLoadedAtStart()
        {
            // The key sequence is compared in order, so index 1 must be "baroque", which the
            // reference check at the end of this test relies on.
            Assert.Equal(new[] { "calm-piano", "baroque", "ambient-drift", "nature-sounds", "late-jazz" }, App.AllChannels.Select(c => c.Key));
            // The ids are compared in the filter's own order (3, 1, 5), not sorted. If no filter
            // has the key "popular", Find returns null and the test fails on the null.
            Assert.Equal(new long[] { 3, 1, 5 }, App.ChannelFilters.Find(f => f.Key == "popular").Channels.Select(c => c.Id));
            Assert.Contains(App.StreamSets, s => s.Key == Config.Instance.DefaultFreeWiFiStreamSet);
            Assert.True(App.NetworkHasShows);
            // Same checks reference identity, so GetChannel must hand back the very instance held
            // in AllChannels.
            Assert.Same(App.AllChannels[1], App.GetChannel("baroque"));
        }

        [Fact]
        public async Task AFavouriteIsToggledAndKeptOnTheAccount()
        {
            // Because the member is new, the favourites list starts empty, which the next line
            // asserts.
            var member = (await service.SignInNewMember()).Member;
            Assert.Empty(App.FavoriteChannels);
            var channel = App.GetChannel("late-jazz");

            // The local state changes at once and is checked synchronously; the account's copy on
            // the service is only polled for.
            App.ToggleFavorite(channel);
            Assert.True(App.ChannelIsFavorite(channel));
            await ServiceFixture.Eventually(() =>
                App.Api.GetFavorites(member.Id, member.ApiKey, CancellationToken.None).Result.Any(f => f.ChannelId == channel.Id));

            App.ToggleFavorite(channel);
            Assert.False(App.ChannelIsFavorite(channel));
            await ServiceFixture.Eventually(() =>
                App.Api.GetFavorites(member.Id, member.ApiKey, CancellationToken.None).Result.Count == 0);
        }

        [Fact]
        public async Task QuickFavouriteTogglesLeaveTheAccountOnTheAppsLastList()
        {
            var member = (await service.SignInNewMember()).Member;
            var channels = App.AllChannels;

            // Each channel in and out again, then one back in: each toggle uploads its list.
            channels.ForEach(App.ToggleFavorite);
            // The first pass added every channel and this pass removes each one again, leaving
            // none; adding channels[1] back makes the expected list that single id.
            channels.ForEach(App.ToggleFavorite);
            App.ToggleFavorite(channels[1]);

            var expected = new List<long> { channels[1].Id };
            Assert.Equal(expected, App.FavoriteChannels.Select(c => c.Id));
            // Kept asks the service afresh on each call, blocking on Result inside the polled
            // predicate.
            List<long> Kept() => App.Api.GetFavorites(member.Id, member.ApiKey, CancellationToken.None).Result.Select(f => f.ChannelId).ToList();
            await ServiceFixture.Eventually(() => Kept().SequenceEqual(expected));
            await Task.Delay(500); // room for an older list that should not come
            // This second check fails if an upload sent earlier lands after the last one and
            // overwrites the account's list.
            Assert.Equal(expected, Kept());
        }

        [Fact]
        public async Task TuningInFetchesTheChannelsScheduledTracksAndTheLiveShowsTracksWhileItAirs()
        {
            await service.SignInNewMember();

            var radio = new RadioPlaybackRoutine(App, App.GetChannel("calm-piano"));
            // Cast throws if any returned track is not a TrackWithContext.
            var tracks = (await radio.GetTracks()).Cast<TrackWithContext>().ToList();
            Assert.NotEmpty(tracks);
            Assert.All(tracks, t =>
            {
                Assert.Equal(BaseAudioPlayer.PlayerContext.Radio, t.Context);
                Assert.True(t.IsScheduled());
                Assert.NotNull(t.GetTrackUri());
            });
            // Piano Portraits airs on Calm Piano from 15 minutes after the service starts, every two
            // hours, and the routine looks a few tracks ahead: its episodes' tracks may come in.
            Assert.All(tracks, t => Assert.Contains(t.Id, new long[] { 101, 102, 103, 114, 211, 212, 213, 214 }));

            // Ambient Drift airs a live show now: its tracks come from the event.
            var live = new RadioPlaybackRoutine(App, App.GetChannel("ambient-drift"));
            var showTracks = await live.GetTracks();
            Assert.NotEmpty(showTracks);
            // The live show's tracks are ids 201 to 203, unlike the channel's scheduled tracks
            // checked above.
            Assert.All(showTracks, t => Assert.InRange(t.Id, 201, 203));
            Assert.NotNull(App.ScheduledEventMonitor.GetEventInProgress(App.GetChannel("ambient-drift")));

            // A show starting in two minutes has its information asked for at once.
            var airings = App.UpcomingEvents.Where(e => e.Show.Id == 2).ToList();
            // The original start times are kept so the finally block can restore them, because
            // UpcomingEvents belongs to the shared App.
            var starts = airings.Select(e => e.StartAt).ToList();
            var monitor = new ScheduledEventMonitor(App);
            long? requested = null;
            // The handler records the event id passed with the request.
            monitor.RequestLiveShowInformation += (sender, eventId) => requested = eventId;
            try
            {
                // Each airing is moved to two minutes after server time, offset by i seconds, so
                // airings[0] is the earliest one and is the one whose request is awaited.
                for (var i = 0; i < airings.Count; i++) airings[i].StartAt = App.ServerTime.AddMinutes(2).AddSeconds(i);
                monitor.ScheduleTimersForNextLiveShow(App.GetChannel("calm-piano"));
                await ServiceFixture.Eventually(() => requested == airings[0].Id, 5);
            }
            finally
            {
                monitor.Dispose();
                // The restore runs after the monitor is disposed, even when the wait fails.
                for (var i = 0; i < airings.Count; i++) airings[i].StartAt = starts[i];
            }
        }

        [Fact]
        public async Task OnDemandATrackAnEpisodeAndAPlaylistAreFetchedWithTheirAudio()
        {
            await service.SignInNewMember();

            // Single throws unless the routine for track 105 returns exactly one track.
            var track = (await new TrackPlaybackRoutine(App, 105, null).GetTracks(null)).Single();
            Assert.Equal(105, track.Id);
            Assert.NotNull(track.GetTrackUri());

            var episode = (await App.Api.GetShowEpisodes(2, 1, 10, CancellationToken.None)).Data.First();
            var episodeTracks = await new ShowPlaybackRoutine(App, episode).GetTracks(null);
            // The episode routine must yield exactly one track, the episode's first.
            Assert.Equal(episode.Tracks.First().Id, episodeTracks.Single().Id);
            Assert.Equal(BaseAudioPlayer.PlayerContext.Show, ((TrackWithContext)episodeTracks[0]).Context);

            var playlist = await App.Api.GetPlaylistDetail("deep-focus", CancellationToken.None);
            var routine = new PlaylistPlaybackRoutine(App) { Playlist = playlist };
            var playlistTracks = (await routine.GetTracks()).Cast<TrackWithContext>().ToList();
            Assert.NotEmpty(playlistTracks);
            Assert.All(playlistTracks, t => Assert.Equal(BaseAudioPlayer.PlayerContext.Playlist, t.Context));
            Assert.InRange(routine.GetProgressForTrack(playlistTracks.Last()), 0.0, 1.0);
            // Last must score higher than first, so this fails for a playlist with only one track;
            // progress therefore grows along the playlist.
            Assert.True(routine.GetProgressForTrack(playlistTracks.Last()) > routine.GetProgressForTrack(playlistTracks.First()));
        }

        [Fact]
        public async Task AFreeListenerSkipsUpToTheLimitAndNoFurther()
        {
            await service.SignInNewMember();
            var skipping = new TrackSkippingManager(App);
            // CanSkip is polled until it turns true before the skip period and limit are read.
            await ServiceFixture.Eventually(() => skipping.CanSkip);
            Assert.Equal("hour", skipping.SkipPeriod);

            var allowed = 0;
            // Two more attempts than the limit are made, so the extra ones must be refused;
            // allowed counts only the skips that returned true.
            for (var i = 0; i < skipping.SkipLimit + 2; i++)
            {
                if (skipping.Skip(IxsaZoAPI.SkipEvent.CreateForChannel(30, 101, 1))) allowed++;
            }

            // The cast makes SkipLimit comparable with the int count, which must match it exactly.
            Assert.Equal((int)skipping.SkipLimit, allowed);
            Assert.False(skipping.CanSkip);
        }
    }
}
