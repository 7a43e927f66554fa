using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

using Polly;

using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;

using static IxsaZo.Playback.BaseAudioPlayer;

namespace IxsaZo.Reporting
{
    public class PlaybackPerformanceReporter
    {
        #region Statics

        // 2 minutes
        private static readonly TimeSpan EventSubmissionInterval = TimeSpan.FromMinutes(2);

        // About one minute
        private const int ProgressReportIntervalSeconds = 59;

        private static PlaybackPerformanceReporter instance;

        #endregion


        #region Constants

        private const string SettingsKey = "PlaybackPerformanceReporter.UnprocessedEvents";

        /// <summary>
        /// In the case that we aren't able to download new events for a long period of time, let's cap how many we are storing
        /// in the locally-stored log, just so we don't store them forever occupying space and increasing all of our deserialization
        /// work and locking in SettingsStorage.
        /// </summary>
        private const int MaxStoredEvents = 500;

        /// <summary>
        /// We need to cap how many events we send at a time, because otherwise our requests are going to be gigantic.
        /// </summary>
        private const int MaxEventsPerSubmission = 300;

        #endregion


        #region Properties

        private static readonly Logger Logger = LogManager.GetLogger("PlaybackPerformanceReporter");

        private readonly IxsaZoApplication app;
        private readonly string appVersion;

        private readonly IxsaZoAPI api;
        private readonly AudioPlayer audioPlayer;

        /// <summary>
        /// When reporting events, we are grabbing locally-stored settings, and mutliple threads can be competing to write/update
        /// while another thread is trying to read, which is a recipe for trouble. Even just reading is dangerous if another thread
        /// is reading at the same time, so you can imagine reading and writing is comical. A SettingsStorage.Lock would be too
        /// aggressive in a lot of cases, so we are just going to store unsaved/uncommitted events in memory while we are
        /// updating the log, and then write them to the SettingsStorage when we're done.
        ///
        /// Note that even with this "fix", there's still the possibility of competing with the API Calls, which could have settings in
        /// a lock for a long time... That shouldn't happen, though, and I'm not going to add locks everywhere to guard against that,
        /// because that seems a bit ridiculous. We just aren't designed to operate that way.
        /// </summary>
        private List<IxsaZoAPI.PlaybackReportedEvent> unstoredEventLog;

        private List<IxsaZoAPI.PlaybackReportedEvent> EventLog
        {
            get
            {
                // Timing issue... we'll have to get our stored events later.
                if (!app.SettingsHaveLoaded) return unstoredEventLog;


                SettingsStorage settings = SettingsStorage.ApplicationSettings;
                if (!settings.ContainsKey(SettingsKey) || settings[SettingsKey] == null)
                    return unstoredEventLog;

                // Each read deserializes a fresh list from the stored JSON, so callers get a copy;
                // changes only persist once they are assigned back through the setter.
                return Serialization.FromJson<List<IxsaZoAPI.PlaybackReportedEvent>>((string)settings[SettingsKey]);
            }

            set
            {
                // Timing issue... we'll have to save our stored events later.
                if (!app.SettingsHaveLoaded)
                {
                    unstoredEventLog = value;
                    return;
                }

                SettingsStorage settings = SettingsStorage.ApplicationSettings;

                if (value == null)
                {
                    if (settings.ContainsKey(SettingsKey)) settings.Remove(SettingsKey);
                    return;
                }

                if (!settings.ContainsKey(SettingsKey))
                {
                    settings.Add(SettingsKey, value.ToJson());
                } else
                {
                    settings[SettingsKey] = value.ToJson();
                }
            }
        }

        private CancellationTokenSource cts;
        private CancellationTokenSource fastHistoryCts;

        private DateTimeOffset lastEvent = DateTimeOffset.Now;
        private DateTimeOffset lastSubmission = DateTimeOffset.MinValue;

        // If we aren't going to do anything, we should consider stopping the timer altogether and bailing entirely.
        private bool appDormant;
        private bool AppDormant
        {
            get
            {
                return appDormant;
            }
            set
            {
                // The timer and cancellation are only touched when the dormant state actually
                // flips, so repeated property notifications do nothing.
                if (appDormant == value) return;

                appDormant = value;

                if (!appDormant)
                {
                    StartSubmissionIntervalTimer();
                }
                else
                {
                    StopSubmissionIntervalTimer();
                    // Going dormant also aborts a batch that is in flight; its events stay in the
                    // log.
                    Cancel();
                }
            }
        }

        private Timer submissionTimer;

        /*
        Fast Listening History is for the simple API POSTs that update the server so that the cus is included in the listening history. There is no other event logging in these api calls.
        Send in a request when a radio track starts (PostChannelTrackChangedEvent or PostPlaylistTrackChangedEvent), once per track.
         */
        private long? lastTrackIdForFastHistory;

        #endregion


        #region Constructors

        private PlaybackPerformanceReporter(IxsaZoApplication app, string appVersion)
        {
            this.app = app;
            this.appVersion = appVersion;
            api = app.Api;
            audioPlayer = app.AudioPlayer;

            audioPlayer.TrackStart += AudioPlayerOnTrackStart;
            audioPlayer.TrackEnd += AudioPlayerOnTrackEnd;
            audioPlayer.TrackSeek += AudioPlayerOnTrackSeek;
            audioPlayer.TrackSkip += AudioPlayerOnTrackSkip;

            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            app.PropertyChanged += AppOnPropertyChanged;

            LoadUnprocessedEvents();

            // Default wait should be the EventSubmissionInterval. If it takes longer for the previous iteration to complete than the interval,
            // we are going to ignore the timer updates completely until the previously enqueued reporter method has completed... that way we
            // avoid a ton of competing calls.
            submissionTimer = new Timer(SubmitEvents, null, Timeout.InfiniteTimeSpan, EventSubmissionInterval);

            // If we are actively listening to stuff right now (which could happy for some strange reason at startup), we should be listening
            // for all of the player events we are going to be looking at to report.
            AppDormant = !app.ApplicationActive && audioPlayer.State == PlayerState.Idle;
            // Setting AppDormant to false from its default false value does not start the timer,
            // because the setter returns when nothing changes, so the timer is started here
            // directly.
            if (!AppDormant) StartSubmissionIntervalTimer();
        }

        #endregion


        #region Loading

        private async void LoadUnprocessedEvents()
        {
            await app.WaitForSettings();

            SettingsStorage settings = SettingsStorage.ApplicationSettings;

            // Events recorded before settings finished loading live only in unstoredEventLog; copy
            // them first so they can be merged with whatever was already persisted.
            var eventsSinceSettingsLoaded = unstoredEventLog == null ? null : new List<IxsaZoAPI.PlaybackReportedEvent>(unstoredEventLog);
            List<IxsaZoAPI.PlaybackReportedEvent> allStoredEvents = null;

            if (settings.ContainsKey(SettingsKey) && settings[SettingsKey] != null)
            {
                allStoredEvents = Serialization.FromJson<List<IxsaZoAPI.PlaybackReportedEvent>>((string)settings[SettingsKey]);
            }

            List<IxsaZoAPI.PlaybackReportedEvent> unprocessedEvents = new List<IxsaZoAPI.PlaybackReportedEvent>();
            if (eventsSinceSettingsLoaded != null) unprocessedEvents.AddRange(eventsSinceSettingsLoaded);
            if (allStoredEvents != null) unprocessedEvents.AddRange(allStoredEvents);
            // Merging can produce duplicates of the same event, so the event comparer removes them
            // before the combined list is written.
            unprocessedEvents = unprocessedEvents.Distinct(new IxsaZoAPI.PlaybackReportedEvent.EqualityComparer()).ToList();

            // Settings are loaded by this point, so this assignment persists the merged list, and
            // clearing unstoredEventLog afterwards stops the in-memory copy from being used again.
            EventLog = unprocessedEvents;
            unstoredEventLog = null;
            // Send right away rather than waiting for the first timer tick, so a backlog from
            // earlier sessions goes out promptly.
            SubmitEvents();
        }

        #endregion


        #region Recording and Submitting

        /// <summary>
        /// Submits the events to the API. Only removes from the log if it is successfully recorded in the API, otherwise leaves the events
        /// in the log in SettingsStorage to retry later.
        /// </summary>
        private async void SubmitEvents(Object stateInfo = null)
        {
            var events = default(List<IxsaZoAPI.PlaybackReportedEvent>);
            if (EventLog != null)
            {
                // So, we are going to try to grab a new audio token from the member session and assign it any event that doesn't
                // have a token assigned. I don't know if this makes sense, to be honest, but it seems reasonable. We probably aren't
                // OPENING any new audio tokens that would have the narrow window of time between start of listening and login or
                // whatever, because that would mean something else would have already had to have generated the token, and when
                // the user opened the app, we'd just be regenerating the token (which shouldn't ever happen on its own).
                if (app.MemberSession?.AudioToken != null)
                {
                    var updatedLog = new List<IxsaZoAPI.PlaybackReportedEvent>(EventLog);
                    // The updated events are the ones inside updatedLog, so the token change is
                    // only kept because the list is assigned back to EventLog.
                    updatedLog.Where(e => e.EventPayload.AudioToken == null).ToList()
                              .ForEach(e => e.EventPayload.AudioToken = app.MemberSession.AudioToken);

                    EventLog = updatedLog;
                }

                var storedCount = EventLog.Count;
                // Send only the newest MaxEventsPerSubmission events; older ones stay in the log
                // for a later tick. With 420 stored events, skip is 120 and entries 120 through
                // 419 are sent.
                if (storedCount > MaxEventsPerSubmission)
                {
                    var skip = storedCount - MaxEventsPerSubmission;
                    events = new List<IxsaZoAPI.PlaybackReportedEvent>(EventLog.GetRange(skip, MaxEventsPerSubmission));
                }
                else
                {
                    events = new List<IxsaZoAPI.PlaybackReportedEvent>(EventLog);
                }
            }
            // Both a log that was never stored and an empty log end here without starting a
            // request.
            if (events == null || !events.Any())
            {
                Logger.Info("SubmitEvents: No events to submit at this time.");
                return;
            }

            // Cancel the previous token and get a fresh one for this attempt.
            Cancel();
            var submissionCts = new CancellationTokenSource();
            cts = submissionCts;

            try
            {

                Logger.Debug("Submitting {0} playback performance events to the API...", events.Count);
                var response = await BackgroundableOperation.Perform((cancelToken) =>
                {
                    return IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() =>
                    {
                        return api.PostPlaybackPerformanceEvents(events, cancelToken);
                    });
                }, submissionCts.Token);

                // Only a 201 Created response counts as success; any other status leaves every
                // event in the log to be retried on the next tick.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    Logger.Info("{0} events successfully recorded by the API.", events.Count);

                    var updatedLog = new List<IxsaZoAPI.PlaybackReportedEvent>(EventLog);
                    // Remove only the events that were sent, compared with the event comparer, and
                    // re-read the log so events recorded during the request are kept.
                    EventLog = updatedLog.Except(events, new IxsaZoAPI.PlaybackReportedEvent.EqualityComparer()).ToList();
                    // lastSubmission is only updated on success, so after a failure the timer is
                    // restarted as if no submission had happened.
                    lastSubmission = DateTimeOffset.Now;
                }

                return;
            } catch (HttpRequestException ex)
            {
                Logger.Error("Http Exception occured trying to submit events: {0}", ex.Message);
            } catch (WebException ex)
            {
                Logger.Error("Web Exception occured trying to submit events: {0}", ex.Message);
            } catch (OperationCanceledException)
            { } finally
            {
                if (cts == submissionCts) Cancel();
            }
        }


        private void Cancel()
        {
            if (cts != null && !cts.IsCancellationRequested) cts.Cancel();
            // The source is not disposed here, only cancelled and dropped, so the next submission
            // always starts with a new one.
            cts = null;
        }

        private void StartSubmissionIntervalTimer()
        {
            // Start at zero and tick every 2 minutes
            var timeSinceSubmission = EventSubmissionInterval - (DateTimeOffset.Now - lastSubmission);
            if (timeSinceSubmission < TimeSpan.Zero) timeSinceSubmission = TimeSpan.Zero;
            Logger.Debug("Starting submission interval timer. Time until first next submission: {0}s", timeSinceSubmission.TotalSeconds);
            submissionTimer.Change(timeSinceSubmission, EventSubmissionInterval);
        }

        private void StopSubmissionIntervalTimer()
        {
            Logger.Debug("Stopping submission interval timer.");
            // Infinite due time and period suspend the timer without disposing it, so
            // StartSubmissionIntervalTimer can restart it.
            submissionTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        #endregion


        #region Event Event Handlers

        private void AudioPlayerOnTrackStart(object sender, PlaybackEventArgs args)
        {
            // Events are built with the session's audio token, so without a session nothing is
            // recorded.
            if (app.MemberSession == null) return;

            var @event = CreatePerformanceEvent(args);
            @event.EventPayload.Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Start;
            RecordEvent(@event);

            // Fast history is sent once per radio track: repeated start events for the same track
            // ID are ignored until a different track starts.
            if (args.TrackWithContext.ContentPurpose == IxsaZoAPI.PlaybackReportedEvent.ContentPurposeType.Radio &&
               lastTrackIdForFastHistory != args.TrackWithContext.Id)
            {
                lastTrackIdForFastHistory = args.TrackWithContext.Id;
                SubmitTrackStartedToFastListeningHistory(args);
            }
        }

        private void AudioPlayerOnTrackEnd(object sender, PlaybackEventArgs args)
        {
            if (app.MemberSession == null) return;

            var @event = CreatePerformanceEvent(args);
            @event.EventPayload.Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.End;
            RecordEvent(@event);
        }

        private void AudioPlayerOnTrackSeek(object sender, PlaybackEventArgs args)
        {
            if (app.MemberSession == null) return;

            var @event = CreatePerformanceEvent(args);
            @event.EventPayload.Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Seek;
            @event.EventPayload.DestinationTime = args.DestinationTimeInTrack;
            RecordEvent(@event);
        }

        private void AudioPlayerOnTrackSkip(object sender, PlaybackEventArgs args)
        {
            if (app.MemberSession == null) return;

            var @event = CreatePerformanceEvent(args);
            @event.EventPayload.Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Skip;
            RecordEvent(@event);
        }


        private IxsaZoAPI.PlaybackReportedEvent CreatePerformanceEvent(PlaybackEventArgs args)
        {
            var @event = new IxsaZoAPI.PlaybackReportedEvent
            {
                Event = IxsaZoAPI.PlaybackReportedEvent.EventType.Audio,
                EventPayload = new IxsaZoAPI.PlaybackReportedEvent.Payload
                {
                    AppVersion = appVersion,
                    AudioToken = app.MemberSession.AudioToken,
                    TrackId = args.TrackWithContext.Id,
                    ContentPurpose = args.TrackWithContext.ContentPurpose,
                    EventTime = args.TimeInTrack,
                    RecordedAt = app.ServerTime,
                }
            };

            if (args.EventContext == PlaybackEventArgs.PlaybackEventContext.Channels)
            {
                // Only the ID matching the playback context is set; the other stays unset on the
                // payload.
                @event.EventPayload.ChannelId = args.Channel?.Id;
            }
            else if (args.EventContext == PlaybackEventArgs.PlaybackEventContext.Playlists)
            {
                @event.EventPayload.PlaylistId = args.Playlist?.Id;
            }

            return @event;
        }

        #endregion


        #region UI Event Handlers

        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudioPlayer.CurrentPlaybackTime):
                    // Progress checkpoints are limited to one every 59 seconds, counted from the
                    // last recorded event of any kind, and only while the player is playing with a
                    // known position.
                    if (audioPlayer.State != PlayerState.Playing || audioPlayer.CurrentPlaybackTime == null ||
                       (DateTimeOffset.Now - lastEvent).TotalSeconds < ProgressReportIntervalSeconds) return;

                    // Checkpoints need the track's ID and content purpose, which only a
                    // TrackWithContext carries.
                    var trackWithContext = audioPlayer.Track as TrackWithContext;
                    if (trackWithContext == null) return;

                    // We always need to have a session to send events.
                    if (app.MemberSession == null) return;

                    var @event = new IxsaZoAPI.PlaybackReportedEvent
                    {
                        Event = IxsaZoAPI.PlaybackReportedEvent.EventType.Audio,
                        EventPayload = new IxsaZoAPI.PlaybackReportedEvent.Payload
                        {
                            AppVersion = appVersion,
                            AudioToken = app.MemberSession.AudioToken,
                            TrackId = trackWithContext.Id,
                            ContentPurpose = trackWithContext.ContentPurpose,
                            Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Checkpoint,
                            EventTime = audioPlayer.CurrentPlaybackTime.GetValueOrDefault(),
                            RecordedAt = app.ServerTime,
                        }
                    };

                    if (trackWithContext.Context == PlayerContext.Radio)
                    {
                        @event.EventPayload.ChannelId = audioPlayer.CurrentChannel?.Id;
                    }
                    else if (trackWithContext.Context == PlayerContext.Playlist)
                    {
                        @event.EventPayload.PlaylistId = audioPlayer.CurrentPlaylist?.Id;
                    }

                    RecordEvent(@event);
                    break;

                case nameof(AudioPlayer.State):
                    // Set to dormant if we are backgrounded and already playing on an event. Otherwise going from dormant to not creates that happen.
                    AppDormant = !app.ApplicationActive && audioPlayer.State == PlayerState.Idle;
                    break;
            }
        }

        /// <summary>
        /// Check for changing application active state to schedule appDormnat state.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IxsaZoApplication.ApplicationActive)) return;

            AppDormant = !app.ApplicationActive && audioPlayer.State == PlayerState.Idle;
        }

        #endregion


        #region Recording of Events

        private void RecordEvent(IxsaZoAPI.PlaybackReportedEvent @event)
        {
            // Build a new list and assign it back, so the log is stored once with the new event
            // appended.
            var updatedLog = new List<IxsaZoAPI.PlaybackReportedEvent>(EventLog ?? Enumerable.Empty<IxsaZoAPI.PlaybackReportedEvent>()) { @event };

            // Make sure we aren't exceeding our max number of stored events, discarding old ones.
            var numToDiscard = updatedLog.Count - MaxStoredEvents;
            // Trim from the front, where the oldest events are. With 500 stored and one new event,
            // 501 minus 500 gives one discarded event.
            if (numToDiscard > 0)
            {
                Logger.Warn("Exceeded max number of stored events, discarding {0}", numToDiscard);
                updatedLog.RemoveRange(0, numToDiscard);
            }

            EventLog = updatedLog;

            // The event is serialized and read back to get a copy, so the audio token can be
            // blanked for the log line without changing the event that was stored.
            var loggedEvent = Serialization.FromJson<IxsaZoAPI.PlaybackReportedEvent>(@event.ToJson());
            if (loggedEvent?.EventPayload != null) loggedEvent.EventPayload.AudioToken = null;

            Logger.Info("Recorded event. Now have {0} unsubmitted events. JSON for new event:\n    {1}", EventLog.Count,
                        loggedEvent.ToJson());

            lastEvent = DateTimeOffset.Now;
        }

        #endregion

        public static void Initialize(IxsaZoApplication app, string appVersion)
        {
            // Only the first call creates the reporter; later calls are logged and ignored, so the
            // player events are never subscribed twice.
            if (instance != null)
            {
                Logger.Error("Initialize: Already have an instance, aborting.");
                return;
            }
            instance = new PlaybackPerformanceReporter(app, appVersion);
        }


        private async void SubmitTrackStartedToFastListeningHistory(PlaybackEventArgs args)
        {
            long? trackId = args.TrackWithContext?.Id;
            long? channelId = args.Channel?.Id;
            long? playlistId = args.Playlist?.Id;

            var track = args.TrackWithContext;

            // The history posts need a track ID, an audio token and either a channel or playlist
            // ID; if any is missing nothing is sent.
            if (trackId == null || app.MemberSession?.AudioToken == null ||
                (channelId == null && playlistId == null))
            {
                var audioTokenState = app.MemberSession?.AudioToken == null ? "missing" : "present";
                Logger.Error($"Track starting, but we do not know track ID {trackId} or channel ID {channelId} or playlist ID {playlistId} or don't have an audio token ({audioTokenState})");
                return;
            }

            // A new track start cancels the history post still in progress for the previous track.
            CancelFastListeningCts();
            var historyCts = new CancellationTokenSource();
            fastHistoryCts = historyCts;
            try
            {
                Logger.Debug($"Submitting fast history track changed because track is starting {trackId} for {track.DisplayTitle}.");
                // The context must match the ID that is present; a channel context with only a
                // playlist ID falls through to the warning.
                if (args.EventContext == PlaybackEventArgs.PlaybackEventContext.Channels && channelId != null)
                {
                    await BackgroundableOperation.Perform((cancelToken) =>
                    {
                        return IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() =>
                        {
                            return api.PostChannelTrackChangedEvent((long)channelId, (long)trackId, cancelToken);
                        });
                    }, historyCts.Token);
                }
                else if (args.EventContext == PlaybackEventArgs.PlaybackEventContext.Playlists && playlistId != null)
                {
                    await BackgroundableOperation.Perform((cancelToken) =>
                    {
                        return IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() =>
                        {
                            return api.PostPlaylistTrackChangedEvent((long)playlistId, (long)trackId, cancelToken);
                        });
                    }, historyCts.Token);
                }
                else
                {
                    Logger.Warn("Incorrect reporting event context");
                }
            }
            catch (HttpRequestException ex)
            {
                Logger.Error("Http Exception occured trying to submit track started: " + ex.Message);
            }
            catch (WebException ex)
            {
                Logger.Error("Web Exception occured trying to submit track started: " + ex.Message);
            }
            catch (OperationCanceledException)
            { }
            finally
            {
                if (fastHistoryCts == historyCts) CancelFastListeningCts();
            }
        }

        private void CancelFastListeningCts()
        {
            if (fastHistoryCts != null && !fastHistoryCts.IsCancellationRequested) fastHistoryCts.Cancel();
            fastHistoryCts = null;
        }
    }

}
