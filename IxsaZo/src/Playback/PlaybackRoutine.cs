/*
 * Fetches the track lists that playback works from. The abstract base holds the context and the
 * app, cancels outstanding work on Cancel or Dispose, and downloads one track artwork at a time,
 * with each new download cancelling the previous one. The radio subclass serves a channel's
 * routine tracks and, when the network has shows, swaps in the tracks of a live event; the event
 * monitor's callbacks prefetch those tracks or raise an interruption, and GetTracks consumes the
 * cached event once. Each radio and show fetch replaces one shared cancellation source, so
 * starting one cancels any other still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Playback
{
    public abstract class PlaybackRoutine : IDisposable
    {
        private const int PreferredTrackArtworkSize = 640;
        private readonly Logger logger = LogManager.GetLogger("PlaybackRoutine");
        /// <summary>
        /// Holds the source for the artwork download in flight; it is null when none is running and
        /// is replaced on every GetImageInformation call.
        /// </summary>
        private CancellationTokenSource imageCts;
        private bool disposed;

        public PlaybackRoutine(IxsaZoApplication app, BaseAudioPlayer.PlayerContext context)
        {
            Context = context;
            App = app;
        }

        public BaseAudioPlayer.PlayerContext Context { get; }

        protected IxsaZoApplication App { get; }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, and outstanding requests are cancelled
            // only on the disposing path.
            if (!disposed) {
                if (disposing) {
                    Cancel();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Cancel()
        {
            // Cancels the subclass's track requests first, then any artwork download.
            CancelRequests();
            CancelImageRequests();
        }

        public abstract Task<List<IxsaZoAPI.Track>> GetTracks(long? eventId = default(long?));
        protected abstract void CancelRequests();

        public async Task<Tuple<string, byte[]>> GetImageInformation(IxsaZoAPI.Track track)
        {
            // Cancelling before creating the new source means only the latest call can finish; an
            // earlier call still awaiting then ends in OperationCanceledException and returns
            // null. A track without artwork still cancels the earlier download.
            CancelImageRequests();
            imageCts = new CancellationTokenSource();

            if (!track.HasDefaultArtwork) {
                return null;
            }

            var imageUrlTemplate = track.DefaultImageUrlString;
            logger.Debug("Downloading track artwork for {0} from {1}", track.TrackTitle, imageUrlTemplate);

            try {
                var bytes = await BackgroundableOperation.Perform(async token => {
                    return await App.Api.GetProportionallyScaledImage(
                        imageUrlTemplate, 
                        PreferredTrackArtworkSize, 
                        token);
                }, imageCts.Token);
                logger.Info("Track artwork downloaded.");
                CancelImageRequests();

                // The result pairs the URL template the image came from with the downloaded bytes.
                return new Tuple<string, byte[]>(imageUrlTemplate, bytes);
            } catch (OperationCanceledException) {
                return null;
            } catch (Exception e) {
                logger.ErrorException("Couldn't download track artwork", e);
            }
            return null;
        }

        /// <summary>
        /// Safe to call repeatedly: it returns at once when no source exists and skips Cancel on a
        /// source that is already cancelled, before disposing it and clearing the field.
        /// </summary>
        private void CancelImageRequests()
        {
            if (imageCts == null) {
                return;
            }

            if (!imageCts.IsCancellationRequested) {
                imageCts.Cancel();
            }

            imageCts?.Dispose();
            imageCts = null;
        }
    }

    public class RadioPlaybackRoutine : PlaybackRoutine
    {
        private readonly Logger logger = LogManager.GetLogger("RadioPlaybackRoutine");
        /// <summary>
        /// Stays null when NetworkHasShows was false at construction; the show paths run only
        /// behind that check or from this monitor's own events.
        /// </summary>
        private ScheduledEventMonitor scheduledEventMonitor;
        private IxsaZoAPI.Channel channel;
        private CancellationTokenSource cts;
        /// <summary>
        /// Cached playable tracks for the event in eventIdForShowTracks. A set id with an empty
        /// list marks an event that was fetched but had nothing playable.
        /// </summary>
        private List<TrackWithContext> showTracks;
        private long? eventIdForShowTracks;
        /// <summary>
        /// The live event currently being served; GetTracks will not hand out that event's tracks
        /// again while this matches.
        /// </summary>
        private long? currentPlayingEventId;
        private bool disposed;
        /// <summary>
        /// Routine to ask for again on the next fetch; cleared on a channel change so the next
        /// fetch asks by channel instead.
        /// </summary>
        private long? lastRoutineId;
        /// <summary>
        /// The show download in flight, kept in a field so the interrupt handler can await it
        /// instead of starting a second download that would cancel it.
        /// </summary>
        private Task downloadShowTracksTask;

        public RadioPlaybackRoutine(IxsaZoApplication app, IxsaZoAPI.Channel channel) : base(app, BaseAudioPlayer.PlayerContext.Radio)
        {
            // The monitor field is still null here, so the setter only stores the channel (its
            // Cancel finds nothing to cancel yet); the monitor subscription and the first
            // scheduling follow below.
            Channel = channel;

            if (!App.NetworkHasShows) {
                return;
            }

            scheduledEventMonitor = App.ScheduledEventMonitor;
            scheduledEventMonitor.RequestLiveShowInformation += LiveShowMonitorOnRequestLiveShowInformation;
            scheduledEventMonitor.InterruptRadioForLiveShow += LiveShowMonitorOnInterruptRadioForLiveShow;

            if (channel != null) {
                scheduledEventMonitor.ScheduleTimersForNextLiveShow(channel);
            }
        }

        public event EventHandler InterruptWithNewTracks;

        [NotNull]
        public IxsaZoAPI.Channel Channel
        {
            get { return channel; }
            set {
                // Setting the same channel again, by Equals, or null over null changes nothing and
                // keeps lastRoutineId and any fetch in progress.
                if (channel?.Equals(value) ?? value == null) {
                    return;
                }

                channel = value;
                // Clearing both ids makes the next fetch ask by channel, and keeps a live event on
                // the new channel from counting as already playing.
                lastRoutineId = null;
                currentPlayingEventId = null;

                Cancel();

                // Timers for the old channel's next show are dropped before the new channel's
                // timers are set.
                scheduledEventMonitor?.UnscheduleTimersForLiveShow();
                if (channel != null) {
                    scheduledEventMonitor?.ScheduleTimersForNextLiveShow(channel);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is cached or the cache is empty. Unlike GetTracks, it leaves
        /// the cache and event ids untouched; only tracks with at least one asset are returned.
        /// </summary>
        public List<IxsaZoAPI.Track> GetCurrentEventTracks()
        {
            if (showTracks == null || showTracks.Count == 0) {
                return null;
            }

            return
                showTracks.Where(t => t.Content?.Assets != null && t.Content.Assets.Count > 0)
                          .Select(t => t as IxsaZoAPI.Track)
                          .ToList();
        }

        public override async Task<List<IxsaZoAPI.Track>> GetTracks(long? targetEventId = default(long?))
        {
            if (App.NetworkHasShows) {
                // An explicit target event wins; otherwise the monitor's in-progress event for the
                // channel is used. With neither, or when that event is already playing, control
                // falls through to the routine tracks.
                var eventId = targetEventId ?? scheduledEventMonitor?.GetEventInProgress(channel)?.Id;
                if (eventId != null && !AlreadyPlayingLiveEvent(eventId.Value)) {
                    // Cache hit: the monitor is told playback began, the event becomes current,
                    // and eventIdForShowTracks is cleared so the same cache is not served twice.
                    // An event cached with no tracks falls back to the routine.
                    if (showTracks != null && eventId == eventIdForShowTracks) {
                        // we already have the tracks for this event and it hasn't finished playing, return the stored list
                        var tracks = showTracks;
                        scheduledEventMonitor.BeganPlaybackForShow(eventIdForShowTracks.Value);
                        currentPlayingEventId = eventIdForShowTracks;
                        eventIdForShowTracks = null;
                        scheduledEventMonitor.ScheduleTimersForNextLiveShow(channel);
                        return tracks.Count == 0 ? await GetRadioRoutineTracks() :
                            tracks.Where(t => t.Content?.Assets != null && t.Content.Assets.Count > 0)
                                  .Select(t => t as IxsaZoAPI.Track)
                                  .ToList();
                    }

                    try {
                        // Stored so that a concurrent live-show interruption can join this
                        // download.
                        downloadShowTracksTask = GetShowTracks(eventId);
                        await downloadShowTracksTask;
                    } catch (OperationCanceledException) {
                        // A newer request for the show's tracks cancelled this one, so they are
                        // asked for again.
                        return await GetTracks(eventId);
                    } catch (Exception ex) {
                        // Any other download failure also falls back to the channel's routine
                        // tracks.
                        logger.Error("Exception while downloading show tracks for a currently live show {0}", ex);
                        return await GetRadioRoutineTracks();
                    } finally {
                        downloadShowTracksTask = null;
                    }

                    try {
                        // If the download cached this event, for example a call for event 42
                        // leaves eventIdForShowTracks at 42, the recursive call takes the
                        // cache-hit path above. A missing session, no matching event, or a cache
                        // for another event falls back to routine tracks.
                        if (showTracks == null || eventId != eventIdForShowTracks) {
                            return await GetRadioRoutineTracks();
                        }
                        return await GetTracks(eventId);
                    } catch (StackOverflowException ex) {
                        logger.Error("Stack overflow while downloading show tracks for a currently live show {0}", ex);
                        return await GetRadioRoutineTracks();
                    }
                }
            }

            return await GetRadioRoutineTracks();
        }

        /// <summary>
        /// Detaching both handlers removes the monitor's references to this routine, and the cache
        /// is cleared. The channel field is set directly, bypassing the setter, so no timers are
        /// rescheduled; the base then cancels outstanding requests.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed) {
                if (disposing) {
                    channel = null;

                    if (scheduledEventMonitor != null) {
                        scheduledEventMonitor.RequestLiveShowInformation -= LiveShowMonitorOnRequestLiveShowInformation;
                        scheduledEventMonitor.InterruptRadioForLiveShow -= LiveShowMonitorOnInterruptRadioForLiveShow;
                        scheduledEventMonitor = null;
                    }
                    
                    showTracks = null;
                    eventIdForShowTracks = null;
                }
                base.Dispose(disposing);
                disposed = true;
            }
        }

        /// <summary>
        /// After this, GetTracks may serve the same live event's tracks again.
        /// </summary>
        public void ResetCurrentPlayingEvent()
        {
            currentPlayingEventId = null;
        }

        /// <summary>
        /// A single source is shared by routine and show fetches, so this cancels whichever one is
        /// in flight.
        /// </summary>
        protected override void CancelRequests()
        {
            if (cts == null) {
                return;
            }

            if (!cts.IsCancellationRequested) {
                cts.Cancel();
            }

            cts?.Dispose();
            cts = null;
        }

        /// <summary>
        /// Prefetches an upcoming event into the cache so a later GetTracks can hit it. Because the
        /// handler is async void, every failure is caught here, and cancellation is ignored
        /// silently.
        /// </summary>
        private async void LiveShowMonitorOnRequestLiveShowInformation(object sender, long eventId)
        {
            logger.Info($"Requesting show data for an upcoming event {eventId}");
            try {
                downloadShowTracksTask = GetShowTracks(eventId);
                await downloadShowTracksTask;
            } catch (OperationCanceledException) {
            } catch (Exception ex) {
                logger.Error("Exception while downloading show tracks for a currently live show {0}", ex);
            } finally {
                downloadShowTracksTask = null;
            }
        }

        private async void LiveShowMonitorOnInterruptRadioForLiveShow(object sender, EventArgs args)
        {
            // The cast throws InvalidCastException for any other EventArgs type. When the args
            // carry no event, the monitor's in-progress event for the channel is used instead.
            var e = ((EventMonitorArgs) args).Event;
            var eventId = e?.Id ?? scheduledEventMonitor.GetEventInProgress(Channel)?.Id;
            if (eventId == null) {
                logger.Warn("LiveShowMonitorOnInterruptRadioForLiveShow: No event currently live");
                return;
            }

            // With a non-empty cache for this event, the interruption is raised without any
            // download.
            if ((showTracks?.Count ?? 0) > 0 && eventIdForShowTracks == eventId) {
                // We already have the event handy
                InterruptWithNewTracks?.Invoke(this, args);
                return;
            }

            try {
                // Joins a download already running, since starting another would cancel it through
                // the shared source.
                if (downloadShowTracksTask != null) {
                    await downloadShowTracksTask;
                } else {
                    downloadShowTracksTask = GetShowTracks(eventId);
                    await downloadShowTracksTask;
                }
            } catch (OperationCanceledException) {
            } catch (Exception ex) {
                logger.Error("Exception while downloading show tracks for a currently live show {0}", ex);
            } finally {
                downloadShowTracksTask = null;
            }

            // Raises no interruption when the cache ended up missing or empty after the download.
            if ((showTracks?.Count ?? 0) == 0) {
                logger.Warn("Calendar event was completely empty on channel {0} with eventId {1}", Channel.Name, eventId);
                return;
            }

            logger.Info("Requesting an interruption with new tracks");
            InterruptWithNewTracks?.Invoke(this, args);
        }

        /// <summary>
        /// Keeps only tracks with at least one asset. Every failure becomes null; a 403 response
        /// also calls App.HandleApiRequestForbidden, and other status codes are only logged.
        /// </summary>
        private async Task<List<IxsaZoAPI.Track>> GetRadioRoutineTracks()
        {
            try {
                var trackList = await GetRadioRoutineTracksWithContext();
                return trackList == null ? null :
                    trackList
                        .Where(t => t.Content?.Assets != null && t.Content.Assets.Count > 0)
                        .Select(t => t as IxsaZoAPI.Track)
                        .ToList();
            } catch (OperationCanceledException) {
                return null;
            } catch (IxsaZoAPI.HttpRequestExceptionWithResponse ex) {
                logger.Error("HttpRequestException while downloading radio tracks {0}", ex);
                switch (ex.HttpExceptionStatusCode) {
                    case HttpStatusCode.Forbidden:
                        App.HandleApiRequestForbidden();
                        break;
                }
            } catch (Exception ex) {
                logger.Error("RadioRoutine had an unexpected error {0}", ex);
            }

            return null;
        }

        private async Task<List<TrackWithContext>> GetRadioRoutineTracksWithContext()
        {
            // Cancels any earlier routine or show fetch before creating the source this fetch will
            // use.
            CancelRequests();
            cts = new CancellationTokenSource();

            if (App.MemberSession == null) {
                logger.Warn("GetRadioRoutineTracks: no member session, not fetching tracks.");
                return null;
            }

            logger.Info("GetRadioRoutineTracks: requesting new set of tracks");
            IxsaZoAPI.RadioRoutine routine = null;
            if (lastRoutineId != null) {
                routine = await BackgroundableOperation.Perform(async token => {
                    return await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(
                                  async () => {
                                      return await App.Api.GetRadioRoutineByRoutineId(
                                          lastRoutineId.Value,
                                          App.MemberSession.AudioToken,
                                          App.MemberSession.Key,
                                          App.MemberSession.Member.ApiKey,
                                          App.ActiveNetworkType.ConnectionClassString(), null, false,
                                          token);
                                  });
                }, cts.Token);
            }

            // With no lastRoutineId the first request is skipped, routine stays null, and the
            // count check sends the request by channel. A remembered routine that comes back with
            // zero tracks also falls through to the request by channel.
            if ((routine?.Tracks?.Count ?? 0) == 0) {
                routine = await BackgroundableOperation.Perform(async token => {
                    return await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(async () => {
                                  return await App.Api.GetRadioRoutineByChannel(
                                    channel.Id,
                                    App.MemberSession.AudioToken,
                                    App.MemberSession.Key,
                                    App.MemberSession.Member.ApiKey,
                                    App.ActiveNetworkType.ConnectionClassString(), null, true,
                                    token);
                                  });
                }, cts.Token);
            }

            var trackList = routine.Tracks;
            // Each track is stamped with this routine's context and expiry, and the routine id is
            // remembered for the next fetch.
            lastRoutineId = routine.RoutineId;

            trackList.ForEach(t => {
                t.Context = Context;
                t.ExpiresOn = routine.ExpiresOn;
            });

            logger.Info("GetRadioRoutineTracks: got {0} new tracks.", trackList.Count);
            return trackList;
        }

        private async Task GetShowTracks(long? eventId = null)
        {
            // Shares the single cancellation source, so this cancels a routine fetch in progress
            // and the reverse.
            CancelRequests();
            cts = new CancellationTokenSource();

            if (App.MemberSession == null) {
                logger.Warn("GetShowTracks: no member session, not fetching tracks.");
                return;
            }

            var calendarEvent = scheduledEventMonitor.GetUpcomingEvent(channel, eventId);
            // Returning here leaves the cache unchanged; callers detect that because
            // eventIdForShowTracks does not match the event they asked for.
            if (calendarEvent == null)
                return;
            logger.Info("GetShowTracks: requesting set of tracks associated with event {0} | id {1}", calendarEvent.Show.Name,
                calendarEvent.Id);

            var scheduledEvent = await BackgroundableOperation.Perform(async token => {
                return await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync( async () => { 
                   return await App.Api.GetAuthenticatedCalendarData(
                        calendarEvent.Id,
                        App.MemberSession.Key,
                        App.MemberSession.Member.ApiKey,
                        App.ActiveNetworkType.ConnectionClassString(),
                        token); }
                );
            }, cts.Token);

            var trackList = scheduledEvent?.Tracks;
            if ((trackList?.Count ?? 0) > 0) {
                eventIdForShowTracks = calendarEvent.Id;
                // Keeps only tracks with assets and stamps each one with the Radio context and the
                // event's start time. If every track is filtered out, an empty list is still
                // cached under the event id.
                showTracks = trackList.Where(t => t.Content?.Assets != null && t.Content.Assets.Count > 0)
                                      .Select(t => {
                                          t.Context = Context;
                                          t.StartsAt = calendarEvent.StartAt;
                                          return t;
                                      }).ToList();
            } else {
                // An event with no tracks is cached as an empty list, so callers can tell "fetched
                // but empty" apart from "not fetched".
                eventIdForShowTracks = calendarEvent.Id;
                showTracks = new List<TrackWithContext>();
            }

            logger.Info("GetShowTracks: got {0} tracks for event {1} | id {2}", showTracks?.Count ?? 0, calendarEvent.Show.Name, calendarEvent.Id);
        }

        private bool AlreadyPlayingLiveEvent(long liveEventId)
        {
            // True only when a current event is recorded and it equals the given id.
            if (currentPlayingEventId != null && currentPlayingEventId == liveEventId) {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Plays an episode through the track routine, starting from the id of the episode's first
    /// track and using the Show context. First() throws InvalidOperationException when the episode
    /// has no tracks.
    /// </summary>
    public class ShowPlaybackRoutine : TrackPlaybackRoutine
    {
        public ShowPlaybackRoutine(IxsaZoApplication app, IxsaZoAPI.Episode episode,
                                   string bannerUrl = null) : base(app, episode.Tracks.First().Id, bannerUrl, 
                                                                   BaseAudioPlayer.PlayerContext.Show)
        {
        }
    }
}
