using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;


// ReSharper disable once CheckNamespace
namespace IxsaZo.Playback
{
	public class AudioPlayer : BaseAudioPlayer
	{
		/// <summary>
		/// Used as the buffering timeout: each time State enters Buffering, a delay of this length
		/// is started, and the track player is stopped if it runs out before State leaves
		/// Buffering.
		/// </summary>
		private static readonly TimeSpan ReconnectTimeLimit = TimeSpan.FromMinutes(4);
		/// <summary>
		/// Length of the fade when the sleep timer ends. PlaybackTimeUpdated starts the stop 4
		/// seconds (5 minus 1) before StopAt.
		/// </summary>
		private static readonly TimeSpan SleepTimerFadeDuration = TimeSpan.FromSeconds(5);
		/// <summary>
		/// Interactive seeks that follow each other within this window are merged into a single
		/// TrackSeek event by the debounced task in SeekTo.
		/// </summary>
		private static readonly TimeSpan SeekEventDebounceTime = TimeSpan.FromSeconds(3);

		/// <summary>
		/// Settings key under which CurrentChannel's id is saved on every non-null assignment and
		/// read back by PreselectChannel.
		/// </summary>
		private const string LastChannelIdSettingsKey = "LastChannelId";
		private readonly IxsaZoApplication app;
		/// <summary>
		/// The radio and playlist routines are created once and reused; the PlaybackRoutine setter
		/// never disposes either of them, only transient show or track routines.
		/// </summary>
		private readonly RadioPlaybackRoutine radioPlaybackRoutine;
		private readonly PlaylistPlaybackRoutine playlistPlaybackRoutine;
		private readonly Logger logger = LogManager.GetLogger(nameof(AudioPlayer));
		private readonly Random random = new Random();
		private ITrackPlayer trackPlayer;
		private bool isGoogleCastPlayer;
		private PlayerState state;
		private Channel currentChannel;
		private long lastChannelId;
		private Playlist currentPlaylist;
		/// <summary>
		/// MaxValue means no sleep timer is armed; see the StopAt setter for how a past value is
		/// turned back into MaxValue.
		/// </summary>
		private DateTimeOffset stopAt = DateTimeOffset.MaxValue;
		/// <summary>
		/// Cancels the pending buffering timeout. It is replaced every time State enters Buffering
		/// and is disposed and cleared when State leaves Buffering.
		/// </summary>
		private CancellationTokenSource bufferingCts;
		/// <summary>
		/// Forces a TrackStart event when the player returns to Playing after being Idle, even if
		/// the track is unchanged.
		/// </summary>
		private bool beenIdleSinceLastPlaying = true;
		private Track track;
		private TimeSpan? currentPlaybackTime;
		private byte[] trackImage;
		private string trackImageUrlTemplate;
		private Event currentEvent;
		private Show currentShow;
		private PlaybackRoutine playbackRoutine;
		/// <summary>
		/// The last track for which TrackStart was raised, compared against Track to avoid raising
		/// it twice for the same track.
		/// </summary>
		private Track lastPlayingTrack;
		/// <summary>
		/// Playback position recorded when the first interactive seek of a debounce window begins.
		/// </summary>
		private TimeSpan seekStartTime;
		private DebouncedTask seekEventDebouncedTask;
		private bool canPause;
		/// <summary>
		/// Guards against overlapping fetches: QueueRequestMoreTracks sets it and GetMoreTracks
		/// clears it on each of its exit paths.
		/// </summary>
		private bool fetchingForMoreTracks;
		/// <summary>
		/// One-shot backoff timer started after each fetch. While it exists, new fetch requests are
		/// only recorded in moreTracksRequested.
		/// </summary>
		private Timer moreTracksRetryTimer;
		/// <summary>
		/// Number of fetches since playback last advanced; it drives the backoff delay and is reset
		/// by PlaybackTimeUpdated.
		/// </summary>
		private int moreTracksRetryAttempt;
		private bool moreTracksRequested;
		/// <summary>
		/// Set when a playlist reaches its end; ResetCurrentPlaylistRoutine and Play use it to
		/// restart the playlist from scratch.
		/// </summary>
		private bool currentPlaylistFinished;
		private TrackSkippingManager TrackSkippingManager { get; set; }
		private TrackVote currentTrackVote;

		/// <summary>
		/// Moves the PropertyChanged subscription from the old caster to the new one, so that
		/// ReadyToCast changes on the current caster call ResetTrackPlayer.
		/// </summary>
		public override IGoogleCaster GoogleCaster
		{
			get => base.GoogleCaster;
			set
			{
				if (GoogleCaster != null)
					GoogleCaster.PropertyChanged -= GoogleCasterOnPropertyChanged;

				base.GoogleCaster = value;

				base.GoogleCaster.PropertyChanged += GoogleCasterOnPropertyChanged;
			}
		}

		/// <summary>
		/// PreselectChannel is async and first awaits settings, so the CurrentChannel given to the
		/// radio routine here may still be null; the routine's Channel is set again later through
		/// SetupRadioPlaybackRoutineForChannel.
		/// </summary>
		public AudioPlayer([NotNull] IxsaZoApplication app)
		{
			this.app = app;

			app.PropertyChanged += AppOnPropertyChanged;

			PreselectChannel();

			radioPlaybackRoutine = new RadioPlaybackRoutine(App, CurrentChannel);
			radioPlaybackRoutine.InterruptWithNewTracks += PlaybackRoutineOnInterruptWithNewTracks;

			playlistPlaybackRoutine = new PlaylistPlaybackRoutine(App);

			// Radio is the default routine until a playlist, show or track is played.
			PlaybackRoutine = radioPlaybackRoutine;

			// The skipping manager owns the skip limits; its IsSkippingEnabled and CanSkip changes
			// are re-raised from this object.
			TrackSkippingManager = new TrackSkippingManager(app);

			TrackSkippingManager.PropertyChanged +=
				TrackSkippingManagerOnPropertyChanged;
		}

		public event EventHandler<PlaybackEventArgs> TrackStart;
		public event EventHandler<PlaybackEventArgs> TrackSkip;
		public event EventHandler<PlaybackEventArgs> TrackSeek;
		public event EventHandler AdImminent;
		public event EventHandler DisablingPlaybackForDisabledCellular;
		public event EventHandler PlaylistFinished;

		/// <summary>
		/// A connected car system takes precedence over a ready cast receiver; if neither is
		/// present the device type is Phone.
		/// </summary>
		public override PlaybackDeviceType CurrentPlaybackDeviceType
		{
			get
			{
				var type = PlaybackDeviceType.Phone;
				var hasCarSystem = CarConnectionDetector?.CarSystemConnected ?? false;

				if (hasCarSystem)
				{
					type = PlaybackDeviceType.Car;
				}
				else
				{
					var readyToCast = GoogleCaster?.ReadyToCast ?? false;

					if (readyToCast)
					{
						type = PlaybackDeviceType.Googlecast;
					}
				}

				return type;
			}
		}

		public void ResetTrackPlayer()
		{
			// The provider is chosen by cast readiness. Assigning TrackPlayer runs the whole
			// handover in its setter: queue transfer, event rewiring and position restore.
			if (GoogleCaster?.ReadyToCast ?? false)
			{
				logger.Info("Connected to Google Cast receiver, switching to GoogleCast players.");

				// This sets the TrackPlayer
				TrackPlayer = ((ITrackPlayerProvider) GoogleCaster)?.GetTrackPlayer(this);
			}
			else
			{
				logger.Info("Switched back to local players.");

				// This sets the TrackPlayer
				TrackPlayer = NativeTrackPlayerProvider?.GetTrackPlayer(this);
			}

			OnPropertyChanged(nameof(CurrentPlaybackDeviceType));
		}

		/// <summary>
		/// A track's own context wins over the routine's. For example, after a seek during radio
		/// playback the track is switched to Track context while the routine is still radio. The
		/// setter ignores its value.
		/// </summary>
		public override PlayerContext Context
		{
			get => (Track as TrackWithContext)?.Context ?? PlaybackRoutine.Context;
			internal set { }
		}

		/// <summary>
		///  Currently selected voting option for the currently playing track(if any). Value is cleared when another track is selected.
		/// </summary>
		[CanBeNull]
		public TrackVote CurrentTrackVote
		{
			// The vote is cleared lazily: it is returned only while it belongs to the current
			// Track, and it is dropped on the first read after the track changes.
			get
			{
				if (currentTrackVote == null)
				{
					return null;
				}

				if (Track == null)
				{
					return null;
				}

				if (currentTrackVote.TrackId != Track.Id)
				{
					currentTrackVote = null;
					return null;
				}

				return currentTrackVote;
			}
			set
			{
				// An equal non-null vote is ignored; null is always stored.
				if (value != null && value.Equals(currentTrackVote))
					return;

				currentTrackVote = value;
			}
		}

		/// <summary>
		/// True if anything is selected or queued. trackPlayer is read directly here, so it must
		/// have been assigned.
		/// </summary>
		public bool HasPlaybackItem =>
			CurrentChannel != null ||
			CurrentPlaylist != null ||
			CurrentShow != null ||
			CurrentEvent != null ||
			Track != null ||
			trackPlayer.NumberOfSongsInQueue > 0;


		/// <summary>
		/// Hands playback over to a new track player. It captures the current track, the old queue
		/// and the position, stops and detaches the old player, attaches the new one, and then
		/// either resumes playback or queues the old tracks while idle.
		/// </summary>
		[NotNull]
		private ITrackPlayer TrackPlayer
		{
			set
			{
				if (value == trackPlayer)
				{
					return;
				}

				var isGoogleCast = value is IGoogleCastPlayer;
				var getMoreTracks = false;

				if (State != PlayerState.Idle && Track != null)
				{
					// This simplifies to "new player is cast, or old player was not cast". It is
					// false only when falling back from a cast player to a local one, in which
					// case the tracks are queued but playback is not resumed.
					getMoreTracks = isGoogleCast || !isGoogleCast && !(trackPlayer is IGoogleCastPlayer);
				}

				var playbackTime = CurrentPlaybackTime;
				var oldTracks = trackPlayer?.Queue?.ToList();

				if (Track != null)
				{
					// The current track goes first so that the new player starts from the same
					// track, followed by the rest of the old queue.
					oldTracks?.Insert(0, Track);
				}

				if (State != PlayerState.Idle)
				{
					Stop();
				}

				if (trackPlayer != null)
				{
					// Handlers are removed before the old player is disposed, so none of its later
					// events reach this instance.
					trackPlayer.PropertyChanged -= TrackPlayerPropertyChanged;
					trackPlayer.TrackFinished -= TrackPlayerOnTrackFinished;
					trackPlayer.TrackSkipped -= TrackPlayerOnTrackSkipped;
					trackPlayer.TracksQueueExhausted -= TrackPlayerOnTracksQueueExhausted;
					trackPlayer.TrackChangeImminent -= TrackPlayerOnTrackChangeImminent;
				}

				trackPlayer?.Dispose();

				trackPlayer = value;

				// A cast player that is recovering a connection restores nothing: no tracks are
				// moved, no seek is made and playback is not resumed here.
				var isRecoveringConnection = (trackPlayer as IGoogleCastPlayer)?.IsRecoveringConnection ?? false;
				if (isRecoveringConnection)
				{
					getMoreTracks = false;
					playbackTime = null;
					oldTracks = null;
				}

				trackPlayer.AudioPlayer = this;

				IsGoogleCastPlayer = isGoogleCast;

				trackPlayer.PropertyChanged += TrackPlayerPropertyChanged;
				trackPlayer.TrackFinished += TrackPlayerOnTrackFinished;
				trackPlayer.TrackSkipped += TrackPlayerOnTrackSkipped;
				trackPlayer.TracksQueueExhausted += TrackPlayerOnTracksQueueExhausted;
				trackPlayer.TrackChangeImminent += TrackPlayerOnTrackChangeImminent;

				// The channel is preselected again so that a fallback selection exists after the
				// switch.
				PreselectChannel();

				if (getMoreTracks)
				{
					if (oldTracks != null)
					{
						// Tracks are placed at the front with startPlaying set, so playback
						// continues on the new player.
						trackPlayer.PrependPlaylist(oldTracks, true, true);
					}
					else
					{
						// If there was no old queue, the player buffers and a fresh batch is
						// fetched from the active routine.
						State = PlayerState.Buffering;

						GetMoreTracks();
					}
				}
				else
				{
					PreselectChannel();

					if (oldTracks != null)
					{
						trackPlayer.AppendPlaylist(oldTracks);
					}
					else if (Track != null)
					{
						trackPlayer.AppendPlaylist(new List<Track> { Track });
					}

					State = PlayerState.Idle;
				}

				// The seek is non-interactive, so no TrackSeek event is raised and the track's
				// context is not changed.
				if (playbackTime.HasValue)
				{
					SeekTo(playbackTime.Value, false);
				}

				OnPropertyChanged(nameof(TrackPlayer));
			}
		}

		public bool IsGoogleCastPlayer
		{
			get => isGoogleCastPlayer;
			private set
			{
				if (isGoogleCastPlayer == value)
				{
					return;
				}

				isGoogleCastPlayer = value;

				OnPropertyChanged(nameof(IsGoogleCastPlayer));
			}
		}

		public string DeviceName => (trackPlayer as IGoogleCastPlayer)?.DeviceName ?? string.Empty;

		public ChannelListContext ListContext { get; private set; }
		public ChannelFilter ListContextFilter { get; private set; }
		public IxsaZoApplication App => app;

		public bool IsSkippingEnabled => TrackSkippingManager.IsSkippingEnabled;
		public bool CanSkip => TrackSkippingManager.CanSkip;
		public string SkipPeriod => TrackSkippingManager.SkipPeriod;
		public uint SkipLimit => TrackSkippingManager.SkipLimit;

		/// <summary>
		/// Besides storing the state, this setter raises TrackStart when Playing begins for a new
		/// track or after an Idle spell, raises change notifications for the derived IsIdle,
		/// IsBuffering and IsPlaying flags, and arms or cancels the buffering timeout.
		/// </summary>
		public override PlayerState State
		{
			get => state;
			internal set
			{
				if (value == state)
				{
					return;
				}

				logger.Info("Player state changed from {0} to {1}", state, value);

				var oldState = state;
				state = value;

				if (state == PlayerState.Idle)
				{
					beenIdleSinceLastPlaying = true;
				}

				if (state == PlayerState.Playing)
				{
					// TrackStart is raised when the track differs from the last one reported, or
					// when the player passes through Idle. For example, Stop followed by Play on
					// the same track reports it again.
					if (!Equals(lastPlayingTrack, Track) || beenIdleSinceLastPlaying)
					{
						if (Track is TrackWithContext trackWithContext)
						{
							var args = CreatePlaybackEventArguments(trackWithContext);

							TrackStart?.Invoke(this, args);
							lastPlayingTrack = Track;

							CurrentChannel?.UpdateCurrentTrackWithTrack(Track);
						}
					}
				}

				if (state == PlayerState.Playing)
				{
					beenIdleSinceLastPlaying = false;
				}

				OnPropertyChanged(nameof(State));

				// Derived flags are notified only when the transition touches their state, e.g.
				// Buffering to Playing raises IsBuffering and IsPlaying but not IsIdle.
				if (oldState == PlayerState.Idle || state == PlayerState.Idle)
				{
					OnPropertyChanged(nameof(IsIdle));
				}

				if (oldState == PlayerState.Buffering || state == PlayerState.Buffering)
				{
					OnPropertyChanged(nameof(IsBuffering));
				}

				if (oldState == PlayerState.Playing || state == PlayerState.Playing)
				{
					OnPropertyChanged(nameof(IsPlaying));
				}

				// Every entry into Buffering restarts the timeout from zero, so Buffering to
				// Playing to Buffering gets a fresh four minutes. Any other state cancels it.
				if (state == PlayerState.Buffering)
				{
					bufferingCts?.Cancel();
					bufferingCts?.Dispose();
					bufferingCts = new CancellationTokenSource();

					StopBufferingAfterTimeout(ReconnectTimeLimit, bufferingCts.Token);
				}
				else
				{
					bufferingCts?.Cancel();
					bufferingCts?.Dispose();
					bufferingCts = null;
				}
			}
		}

		public bool CanPause
		{
			get => canPause;
			set
			{
				if (canPause == value)
				{
					return;
				}

				canPause = value;

				OnPropertyChanged(nameof(CanPause));
			}
		}

		/// <summary>
		/// Scheduled tracks cannot be paused. In radio context the channel's current track is
		/// updated unless the event was skipped. TrackStart is raised here when the track changes
		/// during Playing.
		/// </summary>
		[CanBeNull]
		public override Track Track
		{
			get => track;
			internal set
			{
				if (Equals(value, track))
				{
					return;
				}

				track = value;

				CanPause = !track.IsScheduled();

				var currentEventSkipped = CurrentEvent?.Skipped ?? false;

				if (Context == PlayerContext.Radio && !currentEventSkipped)
				{
					CurrentChannel?.UpdateCurrentTrackWithTrack(Track);
				}

				OnPropertyChanged(nameof(Context));
				OnPropertyChanged(nameof(IsSkippingEnabled));
				OnPropertyChanged(nameof(CanSkip));

				OnPropertyChanged(nameof(Track));

				// While an audio ad or video midroll is active, no TrackStart is raised and
				// lastPlayingTrack is left unchanged, so the ad does not count as the track
				// starting.
				var adPlaying = App.AdManager.AnyAudioAdPlaying || App.AdManager.VideoMidrollInProgress;

				if (State == PlayerState.Playing && !Equals(lastPlayingTrack, track))
				{
					if (track is TrackWithContext trackWithContext && !adPlaying)
					{
						var args = CreatePlaybackEventArguments(trackWithContext);

						TrackStart?.Invoke(this, args);
						lastPlayingTrack = track;
					}
				}
			}
		}

		[CanBeNull]
		public Track LastPlayingTrack => lastPlayingTrack;

		public byte[] TrackImage
		{
			get => trackImage;
			set
			{
				if (Equals(value, trackImage))
				{
					return;
				}

				trackImage = value;

				OnPropertyChanged(nameof(TrackImage));
			}
		}

		[CanBeNull]
		public string TrackImageUrlTemplate
		{
			get => trackImageUrlTemplate;
			set
			{
				if (trackImageUrlTemplate == value)
				{
					return;
				}

				trackImageUrlTemplate = value;

				OnPropertyChanged(nameof(TrackImageUrlTemplate));
			}
		}

		[CanBeNull]
		public override Channel CurrentChannel
		{
			get => currentChannel;
			set
			{
				// If currentChannel is null this compares value with null, so assigning null twice
				// is a no-op, as is assigning an equal channel.
				if (currentChannel?.Equals(value) ?? value == null)
				{
					return;
				}

				currentChannel = value;

				OnPropertyChanged(nameof(CurrentChannel));

				// Only non-null channels are saved; clearing the channel keeps the saved id, so
				// PreselectChannel can restore it later.
				if (currentChannel != null)
				{
					lastChannelId = currentChannel.Id;

					var settings = SettingsStorage.ApplicationSettings;
					settings[LastChannelIdSettingsKey] = lastChannelId;
					settings.Save();
				}
			}
		}

		public override Playlist CurrentPlaylist
		{
			get => currentPlaylist;
			set
			{
				if (currentPlaylist?.Equals(value) ?? value == null)
				{
					return;
				}

				currentPlaylist = value;

				OnPropertyChanged(nameof(CurrentPlaylist));
			}
		}

		public Event CurrentEvent
		{
			get
			{
				// Without shows on the network there is never an event. In radio context with a
				// channel, the event is looked up live from the monitor, and the stored field is
				// used only in other contexts.
				if (!App.NetworkHasShows)
				{
					return null;
				}

				if (Context == PlayerContext.Radio && CurrentChannel != null)
				{
					return app.ScheduledEventMonitor.GetEventInProgress(CurrentChannel);
				}

				return currentEvent;
			}
			set
			{
				if (Equals(value, currentEvent))
				{
					return;
				}

				currentEvent = value;

				OnPropertyChanged(nameof(CurrentEvent));
				OnPropertyChanged(nameof(CurrentShow));
			}
		}

		public Show CurrentShow
		{
			// The event's show, when there is one, overrides the stored show.
			get => CurrentEvent?.Show ?? currentShow;
			set
			{
				if (Equals(value, currentShow))
				{
					return;
				}

				currentShow = value;

				OnPropertyChanged(nameof(CurrentShow));
			}
		}

		public override TimeSpan? CurrentPlaybackTime
		{
			get => currentPlaybackTime;
			internal set
			{
				if (value.Equals(currentPlaybackTime))
				{
					return;
				}

				currentPlaybackTime = value;

				OnPropertyChanged(nameof(CurrentPlaybackTime));
			}
		}

		public TimeSpan? CurrentTrackDuration => track?.Length;

		/// <summary>
		/// A future time arms the sleep timer and starts playback. A past time disarms it by
		/// resetting to MaxValue. A cast player receives the remaining span, or zero when disarmed.
		/// For example, now plus 30 minutes calls Play and sends 30 minutes to the receiver.
		/// </summary>
		public DateTimeOffset StopAt
		{
			get => stopAt;
			set
			{
				if (value.Equals(stopAt))
				{
					return;
				}

				var start = false;

				stopAt = value;

				OnPropertyChanged(nameof(StopAt));

				if (stopAt > DateTimeOffset.UtcNow)
				{
					Play();

					start = true;
				}
				else
				{
					stopAt = DateTimeOffset.MaxValue;
				}

				if (trackPlayer is IGoogleCastPlayer googleCastPlayer)
				{
					googleCastPlayer.SetSleepTimer(start ? StopAt - DateTimeOffset.UtcNow : TimeSpan.Zero);
				}
			}
		}

		public List<Playlist> PlaylistsContext { get; set; }

		/// <summary>
		/// Only transient routines, such as show and track routines, are disposed when replaced.
		/// Context is re-notified because it can fall back to the routine's context.
		/// </summary>
		private PlaybackRoutine PlaybackRoutine
		{
			get => playbackRoutine;
			set
			{
				if (playbackRoutine != radioPlaybackRoutine && playbackRoutine != playlistPlaybackRoutine)
				{
					playbackRoutine?.Dispose();
				}

				playbackRoutine = value;

				OnPropertyChanged(nameof(Context));
			}
		}


		/// <summary>
		/// The channel list that Next and Previous walk through, chosen by ListContext. Search and
		/// All fall through to all channels.
		/// </summary>
		private List<Channel> ContextChannelList
		{
			get
			{
				switch (ListContext)
				{
					case ChannelListContext.Favorites:
						return app.FavoriteChannels;
					case ChannelListContext.Style:
						return ListContextFilter.Channels;
					case ChannelListContext.Popular:
					{
						// If the filter is itself the popular filter, its channels are used.
						// Otherwise the popular filter's channels are kept only when they also
						// appear in the current filter, in popular order.
						return ListContextFilter.Key == "popular"
							? ListContextFilter.Channels
							: app.ChannelFilters.Find(cf => cf.Key == "popular")
								.Channels.FindAll(channel => ListContextFilter.Channels.Contains(channel));
					}
					default:
						return app.AllChannels;
				}
			}
		}

		/// <summary>
		/// True only while on cellular with the cellular quality set to the disabled option.
		/// </summary>
		private bool ShouldDisablePlayingBecauseOfDisabledCellular =>
			app.ActiveNetworkType == IxsaZoApplication.NetworkType.Cellular &&
			app.QualitySettingsManager.SelectedCellularQuality?.Id == QualitySettingsManager.DisabledCellularQuality.Id;

		/// <summary>
		/// Tunes into a channel. If the player is idle in radio context on the same channel and the
		/// player still holds tracks, playback simply resumes. If it is already playing that
		/// channel, nothing happens. Otherwise it cancels the routine, stops the player, fetches a
		/// new batch and starts it.
		/// </summary>
		public async void PlayChannel([NotNull] Channel channel)
		{
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling channel {channel.Name} playback");
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.ChangeChannelAfterAd(new PlayChannelBundle(channel));
				return;
			}

			SetupRadioPlaybackRoutineForChannel(channel);

			// The skipped flag is read before it is reset; a skipped event forces a full restart
			// even for the same channel.
			var skippedEvent = CurrentEvent?.Skipped ?? false;
			if (CurrentEvent != null)
			{
				CurrentEvent.Skipped = false;
			}

			if (!skippedEvent && state == PlayerState.Idle && Context == PlayerContext.Radio)
			{
				if (channel.Id == CurrentChannel?.Id)
				{
					if (trackPlayer.CurrentTrack != null || trackPlayer.NumberOfSongsInQueue > 0)
					{
						if (!await RequestAudioFocus())
						{
							logger.Info("PlayChannel: failed to obtain audio focus");
							return;
						}

						StartPlaybackOnTrackPlayer();

						State = PlayerState.Playing;

						return;
					}
				}
			}

			CurrentShow = null;
			CurrentEvent = null;
			CurrentPlaylist = null;

			if (!skippedEvent && state != PlayerState.Idle)
			{
				if (channel.Id == CurrentChannel?.Id && Context == PlayerContext.Radio)
				{
					return;
				}
			}

			// The routine is cancelled before the player is stopped so that an in-flight fetch for
			// the old selection does not deliver tracks.
			PlaybackRoutine.Cancel();

			logger.Info("Playing channel: {0}", channel.Name);

			// Stopping the player can start an ad, so the ad check is repeated after it and the
			// channel change is deferred until the ad ends.
			StopPlaybackOnTrackPlayer();

			if (App.AdManager.AnyAudioAdPlaying)
			{
				logger.Debug("Ad has started by stopping player, changing channel after ad.");
				App.AdManager.AudioAdController.ChangeChannelAfterAd(new PlayChannelBundle(channel));
				return;
			}

			CurrentShow = null;
			CurrentEvent = null;
			CurrentPlaylist = null;
			CurrentChannel = channel;
			StopPlaybackOnTrackPlayer();

			Track = null;

			State = PlayerState.Buffering;

			var playlist = await PlaybackRoutine
				.GetTracks();

			// After the await, the selection may have been replaced by another PlayChannel call;
			// the else branches tell that case apart from a truly empty routine.
			if (playlist != null && playlist.Count > 0)
			{
				CurrentPlaybackTime = null;

				if (!await RequestAudioFocus())
				{
					StopPlaybackOnTrackPlayer();
					return;
				}

				trackPlayer.AppendPlaylist(playlist);

				StartPlaybackOnTrackPlayer();

				CurrentEvent = app.ScheduledEventMonitor.GetEventInProgress(channel);

				logger.Info("PlayChannel: CurrentEvent: {0}", CurrentEvent != null ? CurrentEvent.Show.Name : "[null]");
			}
			else if (channel.Id != CurrentChannel.Id)
			{
				logger.Info("Channel was changed while requesting tracks");
			}
			else
			{
				logger.Warn("Radio routine was completely empty or did not have any content {0}", channel.Name);
				State = PlayerState.Idle;
			}
		}

		/// <summary>
		/// Starts a playlist from scratch unless it is the same idle playlist with tracks still
		/// queued. The tracks arrive through GetMoreTracks, which starts playback when State is
		/// still Buffering. The async work is not awaited here beyond the focus request.
		/// </summary>
		public async Task PlayPlaylist(Playlist playlist)
		{
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling playlist {playlist.Name} playback");
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayPlaylistAfterAd(new PlayPlaylistBundle(playlist));
				return;
			}

			SetupPlaylistPlaybackRoutine(playlist);

			if (state == PlayerState.Idle && IsInPlaylistsMode)
			{
				if (playlist.Id == CurrentPlaylist?.Id)
				{
					if (trackPlayer.CurrentTrack != null || trackPlayer.NumberOfSongsInQueue > 0)
					{
						if (!await RequestAudioFocus())
						{
							logger.Info("PlayPlaylist: failed to obtain audio focus");
							return;
						}

						StartPlaybackOnTrackPlayer();
						State = PlayerState.Playing;
						return;
					}
				}
			}

			StopPlaybackOnTrackPlayer();

			if (App.AdManager.AnyAudioAdPlaying)
			{
				logger.Debug("Ad has started by stopping player, changing playlist after ad.");
				App.AdManager.AudioAdController.PlayPlaylistAfterAd(new PlayPlaylistBundle(playlist));
				return;
			}

			CurrentShow = null;
			CurrentEvent = null;
			CurrentPlaybackTime = null;
			CurrentChannel = null;
			Track = null;
			PlaybackRoutine.Cancel();
			// Clearing the radio routine's channel and the live-show timers detaches this playback
			// from radio events.
			radioPlaybackRoutine.Channel = null;

			App.ScheduledEventMonitor.UnscheduleTimersForLiveShow();

			CurrentPlaylist = playlist;
			State = PlayerState.Buffering;
			currentPlaylistFinished = false;

			GetMoreTracks();
		}

		public async Task PlayPlaylist(PlayPlaylistBundle playlistBundle)
		{
			await PlayPlaylist(playlistBundle.Playlist);
		}

		/// <summary>
		/// The playlist routine is cleared only once the playlist has finished and the routine
		/// reports it served its last tracks, so the next PlayPlaylist begins at the start.
		/// </summary>
		public void ResetCurrentPlaylistRoutine()
		{
			if (ShouldTurnOffPlaylistPlayback() && currentPlaylistFinished)
			{
				playlistPlaybackRoutine.Playlist = null;
			}
		}

		/// <summary>
		/// Plays the event's episode. The delegated call runs synchronously up to its first await
		/// and sets CurrentShow to the show; the two lines after it then clear the show and store
		/// the event, so CurrentShow resolves through the event's Show.
		/// </summary>
		public void PlayEpisode(UpcomingEvent upcomingEvent, Episode episode,
			bool resumingGoogleCastConnection = false, Channel channelContext = null)
		{
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling episode {upcomingEvent.Event?.Show?.Name} playback");
				return;
			}

			if (!CanPlayEpisode(episode))
			{
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayTrackAfterAd(
					new PlayTrackBundle(episode, upcomingEvent, resumingGoogleCastConnection, channelContext));
				return;
			}

			PlayEpisode(upcomingEvent.Event.Show, episode, upcomingEvent.PreferredBannerImageUrlTemplate,
				resumingGoogleCastConnection, channelContext);
			CurrentShow = null;
			CurrentEvent = upcomingEvent.Event;
		}

		/// <summary>
		/// Runs playback of an episode.
		/// </summary>
		/// <param name="show">The episode's Show instance to reference</param>
		/// <param name="episode">The Episode instance to play</param>
		/// <param name="fallbackBannerUrlTemplate">The banner URL template for the Show to use if the Show doesn't have its own</param>
		/// <param name="resumingGoogleCastConnection">True if we are regaining buffered data at connection recovery</param>
		/// <param name="channelContext">Used for show playback one day from a scheduled event.</param>
		public async void PlayEpisode(Show show, Episode episode, string fallbackBannerUrlTemplate = null,
			bool resumingGoogleCastConnection = false, Channel channelContext = null)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling episode {show.Name} playback");
				return;
			}

			// Sanity check
			if (!CanPlayEpisode(episode))
			{
				return;
			}

			// The show's own compact image template wins over the fallback passed in.
			var bannerUrlTemplate = fallbackBannerUrlTemplate;
			if (show.Images != null && show.Images.ContainsKey("compact"))
			{
				bannerUrlTemplate = show.Images["compact"];
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayTrackAfterAd(
					new PlayTrackBundle(show, episode, bannerUrlTemplate, resumingGoogleCastConnection, channelContext));
				return;
			}

			CurrentEvent = null;
			CurrentShow = show;
			CurrentPlaybackTime = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("PlayEpisode: Failed to obtain audio focus, aborting");
				return;
			}

			CurrentChannel = null;

			CurrentPlaybackTime = null;
			// The player is paused rather than stopped while the new routine fetches, and State is
			// set to Buffering until tracks arrive.
			PausePlaybackOnTrackPlayer();
			State = PlayerState.Buffering;

			if (channelContext != null)
			{
				if (CurrentChannel != null && CurrentChannel.Id != channelContext.Id)
				{
					StopPlaybackOnTrackPlayer();
					if (App.AdManager.AnyAudioAdPlaying)
					{
						logger.Debug("Ad has started by stopping player, playing episode after ad.");
						App.AdManager.AudioAdController.PlayTrackAfterAd(new PlayTrackBundle
							(show, episode, bannerUrlTemplate, resumingGoogleCastConnection, channelContext));
						return;
					}
				}

				CurrentChannel = channelContext;
			}

			// An existing show routine is kept when its TrackId is one of this episode's tracks;
			// otherwise a new routine is built for the episode.
			var showPlaybackRoutine = PlaybackRoutine as ShowPlaybackRoutine;
			if (!episode.Tracks.Any(t => t.Id == showPlaybackRoutine?.TrackId))
			{
				PlaybackRoutine = new ShowPlaybackRoutine(App, episode, bannerUrlTemplate);
			}

			radioPlaybackRoutine.Channel = null;

			var playlist = await PlaybackRoutine
				.GetTracks();

			// When there is no playlist and the cast connection is not being resumed, the player
			// falls back to idle radio with a preselected channel.
			if (playlist == null)
			{
				logger.Debug("PlayEpisode: No playlist generated for episode with startedAt {0} and tagline {1}",
					episode.StartAt, episode.ArtistsTagline);

				if (!resumingGoogleCastConnection)
				{
					State = PlayerState.Idle;

					PreselectChannel();
					SetupRadioPlaybackRoutineForChannel(CurrentChannel);

					return;
				}
			}

			// When resuming a cast connection nothing is prepended here. The second
			// PrependPlaylist argument is the start-playing flag, as in PrependNewTracks.
			if (!resumingGoogleCastConnection)
			{
				CurrentPlaybackTime = null;

				if (!await RequestAudioFocus())
				{
					logger.Info("PlayEpisode: no audio focus, aborting");
					return;
				}

				trackPlayer.PrependPlaylist(playlist, true, true);
			}
		}

		/// <summary>
		/// Runs playback of a single track via a URI.
		/// </summary>
		public async void PlayTrackFromUri([NotNull] Uri trackUriToPlay, string bannerUrl = null)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling playback of track from {trackUriToPlay.AbsolutePath}");
				return;
			}

			// A URI track clears the channel but keeps the old one locally, so a failed fetch can
			// restore it instead of preselecting a new one.
			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayTrackAfterAd(new PlayTrackBundle(trackUriToPlay, bannerUrl));
				return;
			}

			State = PlayerState.Buffering;
			Track = null;

			logger.Info("Play track from url: {0}", trackUriToPlay.AbsoluteUri);

			CurrentShow = null;
			CurrentEvent = null;
			var oldChannel = CurrentChannel;
			CurrentChannel = null;
			CurrentPlaybackTime = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("PlayTrackFromUri: no audio focus, aborting");
				return;
			}

			PausePlaybackOnTrackPlayer();
			PlaybackRoutine = new TrackPlaybackRoutine(App, trackUriToPlay, bannerUrl);

			var playlist = await PlaybackRoutine
				.GetTracks();

			if (playlist == null)
			{
				logger.Debug("No playlist generated for track by url {0}", trackUriToPlay.AbsoluteUri);

				State = PlayerState.Idle;

				if (oldChannel == null)
				{
					PreselectChannel();
				}
				else
				{
					CurrentChannel = oldChannel;
				}

				SetupRadioPlaybackRoutineForChannel(CurrentChannel);

				return;
			}

			CurrentPlaybackTime = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("PlayTrackFromUri: no audio focus, aborting");
				return;
			}

			trackPlayer.PrependPlaylist(playlist, true, true);
		}

		/// <summary>
		/// Runs playback of a single track via a Track ID.
		/// </summary>
		/// <param name="trackId">The track ID.</param>
		/// <param name="resumingGoogleCastConnection">True if we are regaining buffered data at connection recovery</param>
		/// <param name="channelContext">The channel to play with</param>
		public async void PlayTrack(long trackId, string bannerUrl, bool resumingGoogleCastConnection = false,
			Channel channelContext = null)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling playback of track with ID {trackId}");
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayTrackAfterAd(new
					PlayTrackBundle(trackId, bannerUrl, resumingGoogleCastConnection, channelContext));
				return;
			}

			// Unlike the URI and object variants, this path sets a channel only when
			// channelContext is given, and otherwise leaves CurrentChannel as it was.
			State = PlayerState.Buffering;

			logger.Info("Playing track: {0}", trackId);

			CurrentShow = null;
			CurrentEvent = null;

			CurrentPlaybackTime = null;
			CurrentPlaylist = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("PlayTrack: Failed to obtain audio focus, aborting");
				return;
			}

			PausePlaybackOnTrackPlayer();

			if (channelContext != null)
			{
				if (CurrentChannel != null && CurrentChannel.Id != channelContext.Id)
				{
					StopPlaybackOnTrackPlayer();
					if (App.AdManager.AnyAudioAdPlaying)
					{
						logger.Debug("Ad has started by stopping player, playing track after ad.");
						App.AdManager.AudioAdController.PlayTrackAfterAd(new
							PlayTrackBundle(trackId, bannerUrl, resumingGoogleCastConnection, channelContext));
						return;
					}
				}

				CurrentChannel = channelContext;
			}

			radioPlaybackRoutine.Channel = null;

			// The current track routine is reused when it is already for this track id; otherwise
			// a new one is built in Track context.
			if (!(PlaybackRoutine is TrackPlaybackRoutine trackPlaybackRoutine) ||
			    trackPlaybackRoutine.TrackId != trackId)
			{
				PlaybackRoutine = new TrackPlaybackRoutine(App, trackId, bannerUrl,
					PlayerContext.Track);
			}

			var playlist = await PlaybackRoutine
				.GetTracks();

			if (playlist == null)
			{
				logger.Debug("No playlist generated for track {0}", trackId);

				if (!resumingGoogleCastConnection)
				{
					State = PlayerState.Idle;

					PreselectChannel();
					SetupRadioPlaybackRoutineForChannel(CurrentChannel);

					return;
				}
			}

			if (!resumingGoogleCastConnection)
			{
				if (!await RequestAudioFocus())
				{
					logger.Info("Play: no audio focus, aborting");
					return;
				}

				trackPlayer.PrependPlaylist(playlist, true, true);
			}
		}

		/// <summary>
		/// Plays a ready-made track object, with the same restore-on-failure handling of the
		/// previous channel as PlayTrackFromUri.
		/// </summary>
		public async void PlayTrackFromObject([NotNull] Track trackToPlay)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling playback of track {trackToPlay.TrackTitle}");
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.PlayTrackAfterAd(new PlayTrackBundle(trackToPlay));
				return;
			}

			State = PlayerState.Buffering;

			logger.Info("Playing track: {0}; id: {1}", trackToPlay.TrackTitle, trackToPlay.Id);

			CurrentShow = null;
			CurrentEvent = null;

			var oldChannel = CurrentChannel;
			CurrentChannel = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("PlayTrack: Failed to obtain audio focus, aborting");
				return;
			}

			PlaybackRoutine = new TrackPlaybackRoutine(App, trackToPlay);
			var playlist = await PlaybackRoutine
				.GetTracks();

			if (playlist == null)
			{
				logger.Debug("No playlist generated for track {0}; id: {1}", trackToPlay.TrackTitle, trackToPlay.Id);

				State = PlayerState.Idle;

				if (oldChannel == null)
				{
					PreselectChannel();
				}
				else
				{
					CurrentChannel = oldChannel;
				}

				SetupRadioPlaybackRoutineForChannel(CurrentChannel);

				return;
			}

			CurrentPlaybackTime = null;

			if (!await RequestAudioFocus())
			{
				logger.Info("Play: Failed to obtain audio focus from trackPlayer, aborting");
				return;
			}

			trackPlayer.PrependPlaylist(playlist, true, true);
		}

		public void PlayTrack(PlayTrackBundle bundle)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn("Cancelling playback of track " + bundle.TrackToPlay?.TrackTitle + " from bundle");
				return;
			}

			// Each PlayTrackBundle constructor sets exactly one From flag, so at most one branch
			// runs. The episode branch chooses its overload by whether an UpcomingEvent was
			// stored.
			if (bundle.FromUri)
			{
				PlayTrackFromUri(bundle.TrackUriToPlay, bundle.BannerUrl);
			}
			else if (bundle.FromTrackId)
			{
				PlayTrack(bundle.TrackId, bundle.BannerUrl, bundle.ResumingGoogleCastConnection, bundle.ChannelContext);
			}
			else if (bundle.FromTrackObject)
			{
				PlayTrackFromObject(bundle.TrackToPlay);
			}
			else if (bundle.FromEpisode)
			{
				if (bundle.UpcomingEvent != null)
				{
					PlayEpisode(bundle.UpcomingEvent, bundle.Episode, bundle.ResumingGoogleCastConnection,
						bundle.ChannelContext);
				}
				else
				{
					PlayEpisode(bundle.Show, bundle.Episode, bundle.BannerUrl,
						bundle.ResumingGoogleCastConnection, bundle.ChannelContext);
				}
			}
			else
			{
				logger.Warn(
					"Told to play track from PlayTrackBundle, but we do not know how to play it {0}",
					bundle);
			}
		}

		public void PlayChannel([NotNull] Channel channel, ChannelListContext listContext,
			ChannelFilter styleFilter = null)
		{
			// Sanity check
			if (!CanCurrentlyPlay())
			{
				logger.Warn($"Cancelling channel {channel.Name} playback");
				return;
			}

			if (App.AdManager.AnyAudioAdPlaying)
			{
				App.AdManager.AudioAdController.ChangeChannelAfterAd(new PlayChannelBundle(channel, listContext,
					styleFilter));
				return;
			}

			// The list context and filter are stored for Next and Previous. Style and Popular need
			// a filter, and without one the context falls back to All.
			ListContext = listContext;

			ListContextFilter = styleFilter;

			if (listContext == ChannelListContext.Style || listContext == ChannelListContext.Popular)
			{
				if (styleFilter == null)
				{
					var typeName = Enum.GetName(typeof(ChannelListContext), listContext);
					logger.Error(
						$"{nameof(listContext)} set to {typeName}, but no style filter specified. Falling back to All.");
					ListContext = ChannelListContext.All;
				}
			}

			PlayChannel(channel);
		}

		public void PlayChannel(PlayChannelBundle tuneInBundle)
		{
			PlayChannel(tuneInBundle.Channel, tuneInBundle.Context, tuneInBundle.StyleFilter);
		}

		/// <summary>
		/// Any non-idle state, including Buffering, counts as playing and is stopped.
		/// </summary>
		public void TogglePlayback()
		{
			if (State != PlayerState.Idle)
			{
				Stop();
			}
			else
			{
				Play();
			}
		}

		public async void Play()
		{
			if (!CanCurrentlyPlay())
			{
				logger.Warn("Cancelling Play()");
				return;
			}

			if (!await RequestAudioFocus())
			{
				return;
			}

			// Queued or current tracks are simply resumed. Otherwise a cold start goes through
			// PlayPlaylist or PlayChannel, with the playlist taking priority over the channel.
			if (trackPlayer.CurrentTrack != null || trackPlayer.NumberOfSongsInQueue > 0)
			{
				if (App.AdManager.AnyAudioAdPlaying)
				{
					logger.Info(
						"Tried to 'Play()` track while listening to an audio ad, ignoring.");
					return;
				}

				StartPlaybackOnTrackPlayer();
			}
			else if (CurrentPlaylist != null)
			{
				// A finished playlist's routine is reset first so that PlayPlaylist starts it over
				// rather than finding no more tracks.
				if (currentPlaylistFinished)
				{
					ResetCurrentPlaylistRoutine();
				}

				// Call PlayPlaylist() in case of cold startup
				PlayPlaylist(CurrentPlaylist);
			}
			else if (CurrentChannel != null)
			{
				// Call PlayChannel() in case of cold startup
				PlayChannel(CurrentChannel);
			}
			else
			{
				logger.Error("Couldn't play, no channel or playlist selected");
			}
		}

		public void SeekTo(TimeSpan time, bool interactive = true)
		{
			if (track == null)
				return;

			if (!(track is TrackWithContext seekedTrack))
			{
				logger.Warn("SeekTo: Track is not a TrackWithContext, aborting");
				return;
			}

			// The target is clamped to the track length. A track with no length clamps every
			// target to zero, e.g. seeking to 30s becomes 0s.
			var totalLength = track?.Length ?? TimeSpan.Zero;

			if (time > totalLength)
			{
				time = totalLength;
			}

			if (interactive)
			{
				// The first interactive seek creates the debounced task and records the start
				// position; later seeks re-trigger the same task. When it runs it raises TrackSeek
				// and clears itself, so the next seek starts a new window.
				if (CurrentPlaybackTime.HasValue)
				{
					void RaiseTrackSeekEvent()
					{
						if (Track is TrackWithContext trackWithContext)
						{
							var args = CreatePlaybackEventArguments(trackWithContext);

							TrackSeek?.Invoke(this, args);
						}

						seekEventDebouncedTask?.Cancel();
						seekEventDebouncedTask = null;
					}

					if (seekEventDebouncedTask == null)
					{
						seekStartTime = CurrentPlaybackTime.Value;

						seekEventDebouncedTask = new DebouncedTask(RaiseTrackSeekEvent, SeekEventDebounceTime);
					}
					else
					{
						seekEventDebouncedTask.Trigger(RaiseTrackSeekEvent);
					}
				}
				else
				{
					logger.Warn(
						"Didn't have a current playback time when trying to trigger TrackSeek event, skipping");
				}

				// Seeking makes radio playback on-demand: the track's context becomes Track, which
				// Context then reports.
				if (Context == PlayerContext.Radio)
				{
					logger.Info("Seeking initiated during radio playback; switching context to Track");
					seekedTrack.Context = PlayerContext.Track;
					OnPropertyChanged(nameof(Context));
					OnPropertyChanged(nameof(Track));
					UpdateCurrentTrackInformation();
				}
			}

			trackPlayer.SeekTo(time);
		}

		public void Stop(TimeSpan fadeDuration = default(TimeSpan))
		{
			// The routine is cancelled and the radio event reset even when already idle, before
			// the redundant-stop check.
			PlaybackRoutine.Cancel();
			radioPlaybackRoutine?.ResetCurrentPlayingEvent();

			if (state == PlayerState.Idle)
			{
				logger.Warn("Redundant stop request ignored");
				return;
			}

			logger.Info("Pausing track");
			// The player is paused, not stopped. A fade greater than zero, as used by the sleep
			// timer, also suppresses the track-end event below.
			PausePlaybackOnTrackPlayer(fadeDuration);

			var adPlaying = App.AdManager.AnyAudioAdPlaying || App.AdManager.VideoMidrollInProgress;
			logger.Debug("Stop: adPlaying: {0}", adPlaying);

			if (Track != null)
			{
				if (Track is TrackWithContext trackWithContext && !adPlaying && fadeDuration == TimeSpan.Zero)
				{
					var args = CreatePlaybackEventArguments(trackWithContext);

					TriggerTrackEnd(args);
				}
			}

			FlurryHelper.StopPlaybackEvent.LogEvent();
		}

		public bool TrySkippingTrack()
		{
			// CreateCurrentSkipEvent throws when there is no playback time or track. The player
			// skips only when the manager allows the skip, e.g. while under its skip limit.
			var skipped = TrackSkippingManager.Skip(CreateCurrentSkipEvent());
			if (skipped)
			{
				trackPlayer.SkipTrack();
			}

			return skipped;
		}

		public void Next()
		{
			if (App.IsOffline)
			{
				logger.Warn("Tried to `Next()` while the device was offline, aborting");
				return;
			}

			// In playlist context this cycles through PlaylistsContext and wraps at the end: with
			// 3 playlists and the current one at index 2, the next index is 0.
			if (Context == PlayerContext.Playlist)
			{
				if (PlaylistsContext == null || PlaylistsContext.Count <= 1)
				{
					logger.Warn(
						"Couldn't skip to next playlist. There is no playlists context or it is empty or contains only 1 playlist.");
					return;
				}

				var index = 0;
				if (CurrentPlaylist != null)
				{
					index = PlaylistsContext.IndexOf(CurrentPlaylist);
					if (index >= 0)
					{
						index = index < PlaylistsContext.Count - 1 ? index + 1 : 0;
					}
				}

				// Started on the thread pool and not awaited, so Next returns before the playlist
				// starts.
				System.Threading.Tasks.Task.Run(async () => await PlayPlaylist(PlaylistsContext[index]));

				return;
			}

			logger.Info("Skipping to next channel");

			// The context list is tried first; if the current channel is not in it, or it has
			// fewer than two channels, the full channel list is used.
			if (PlayOffsetChannelFromList(1, ContextChannelList))
			{
				return;
			}

			if (!PlayOffsetChannelFromList(1, app.AllChannels))
			{
				logger.Warn("Couldn't skip to next channel");
			}
		}

		public void Previous()
		{
			if (App.IsOffline)
			{
				logger.Warn("Tried to `Previous()` while the device was offline, aborting");
				return;
			}

			if (Context == PlayerContext.Playlist)
			{
				if (PlaylistsContext == null || PlaylistsContext.Count <= 1)
				{
					logger.Warn(
						"Couldn't skip to previous playlist. There is no playlists context or it is empty or contains only 1 playlist.");
					return;
				}

				var index = 0;
				if (CurrentPlaylist != null)
				{
					index = PlaylistsContext.IndexOf(CurrentPlaylist);
					if (index >= 0)
					{
						// The index wraps backwards: index 0 becomes Count minus 1.
						index = index > 0 ? index - 1 : PlaylistsContext.Count - 1;
					}
				}

				System.Threading.Tasks.Task.Run(async () => await PlayPlaylist(PlaylistsContext[index]));

				return;
			}

			logger.Info("Skipping to previous channel");

			if (PlayOffsetChannelFromList(-1, ContextChannelList))
			{
				return;
			}

			if (!PlayOffsetChannelFromList(-1, app.AllChannels))
			{
				logger.Warn("Couldn't skip to previous channel");
			}
		}

		public void PlaybackTimeUpdated(double? playbackTime)
		{
			// The sleep timer is checked on every position update and the stop starts 4 seconds
			// early with a 5 second fade. For example, with StopAt at 22:00:00 the fade begins at
			// 21:59:56.
			if (DateTimeOffset.UtcNow >= StopAt - (SleepTimerFadeDuration - TimeSpan.FromSeconds(1)))
			{
				logger.Info("Sleep Timer expired, stopping");
				Stop(SleepTimerFadeDuration);
			}

			CurrentPlaybackTime = TimeSpan.FromSeconds(playbackTime ?? 0.0);

			// Progress past zero shows that playback works, so the fetch backoff starts over at
			// its shortest delay.
			if (playbackTime != null && playbackTime > 0)
				moreTracksRetryAttempt = 0;
		}

		public bool IsChannelActive(Channel channelToCheck)
		{
			if (channelToCheck == null || CurrentChannel == null)
			{
				return false;
			}

			// Active means radio context on the same channel with a track loaded.
			return Context == PlayerContext.Radio && CurrentChannel.Id == channelToCheck.Id && Track != null;
		}

		public void TriggerAdImminent()
		{
			AdImminent?.Invoke(this, null);
		}

		public void StreamAuthenticationFailed()
		{
			app.RefreshMemberSession();
		}

		public void DisabledCellularSettingActivated()
		{
			if (ShouldDisablePlayingBecauseOfDisabledCellular 
			    && State != PlayerState.Idle)
			{
				Stop();
				DisablingPlaybackForDisabledCellular?.Invoke(this, null);
			}
		}

		/// <summary>
		/// Progress combines the routine's progress for the current track with the part played of
		/// that track, weighted by one track's share. For example, with 10 tracks, routine progress
		/// 0.3 and 60s of a 120s track: 0.3 + 0.5 × 0.1 = 0.35.
		/// </summary>
		public double? GetPlaylistProgress(Playlist playlist)
		{
			if (IsInPlaylistsMode && CurrentPlaylist == playlist)
			{
				var progress = playlistPlaybackRoutine.GetProgressForTrack((trackPlayer.CurrentTrack as TrackWithContext));

				{
					if (CurrentPlaybackTime != null && CurrentTrackDuration?.TotalSeconds > 0)
					{
						var trackProgressDelta = 1.0 / playlist.TrackCount;

						progress += CurrentPlaybackTime.Value.TotalSeconds /
						            CurrentTrackDuration.Value.TotalSeconds * trackProgressDelta;
					}
				}

				return progress;
			}

			return null;
		}

		/// <summary>
		/// Detaches the handlers that tie this player to the app, the caster and the track player.
		/// </summary>
		public void Dispose()
		{
			app.PropertyChanged -= AppOnPropertyChanged;

			if (GoogleCaster != null)
				GoogleCaster.PropertyChanged -= GoogleCasterOnPropertyChanged;

			if (trackPlayer != null)
				trackPlayer.PropertyChanged -= TrackPlayerPropertyChanged;
		}

		/// <summary>
		/// The skip is attributed to the playlist first, then to an event that was not skipped,
		/// then to the channel; null if none apply. The position is truncated to whole seconds,
		/// e.g. 42.9s becomes 42.
		/// </summary>
		private SkipEvent CreateCurrentSkipEvent()
		{
			if (CurrentPlaybackTime == null || Track == null)
			{
				throw new ArgumentException("CurrentPlaybackTime and Track must not be null when creating SkipEvent");
			}

			if (CurrentPlaylist != null)
			{
				return SkipEvent.CreateForPlaylist((int) CurrentPlaybackTime.Value.TotalSeconds, Track.Id,
					CurrentPlaylist.Id);
			}

			if (CurrentEvent != null && !CurrentEvent.Skipped)
			{
				return SkipEvent.CreateForEvent((int) CurrentPlaybackTime.Value.TotalSeconds, Track.Id, CurrentEvent.Id);
			}

			if (CurrentChannel != null)
			{
				return SkipEvent.CreateForChannel((int) CurrentPlaybackTime.Value.TotalSeconds, Track.Id,
					CurrentChannel.Id);
			}

			return null;
		}

		/// <summary>
		/// Beyond returning the answer, this has side effects: it nudges a network update, raises
		/// the disabled-cellular event, and disarms an expired sleep timer. MinValue is in the
		/// past, so the StopAt setter turns it into MaxValue and sends zero to a cast player.
		/// </summary>
		private bool CanCurrentlyPlay()
		{
			App.RequestNetworkUpdateIfInactive();

			if (App.IsOffline)
			{
				logger.Warn("Cannot currently play because app is offline");

				return false;
			}

			if (ShouldDisablePlayingBecauseOfDisabledCellular)
			{
				DisablingPlaybackForDisabledCellular?.Invoke(this, null);
				return false;
			}

			if (DateTimeOffset.UtcNow >= StopAt)
			{
				StopAt = DateTimeOffset.MinValue;

				return false;
			}

			return true;
		}

		/// <summary>
		/// A cancelled focus request is treated the same as a refusal.
		/// </summary>
		private async Task<bool> RequestAudioFocus()
		{
			try
			{
				logger.Info("Requesting audio focus from trackPlayer");

				var gotFocus = await trackPlayer.RequestAudioFocus();
				if (!gotFocus)
				{
					logger.Info("Failed to obtain audio focus from trackPlayer");

					return false;
				}
			}
			catch (OperationCanceledException)
			{
				logger.Info("Audio focus request canceled");

				return false;
			}

			logger.Info("Audio focus obtained.");

			return true;
		}

		/// <summary>
		/// An episode is playable only if its track list exists and its first entry is not null.
		/// </summary>
		private bool CanPlayEpisode(Episode episode)
		{
			if (episode.Tracks?.FirstOrDefault() == null)
			{
				logger.Warn("Can't play Episode that has no tracks, aborting");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The radio routine's channel is set before the routine becomes active, so Context and the
		/// next fetch see the new channel.
		/// </summary>
		private void SetupRadioPlaybackRoutineForChannel(Channel channel)
		{
			radioPlaybackRoutine.Channel = channel;
			PlaybackRoutine = radioPlaybackRoutine;
		}

		private void SetupPlaylistPlaybackRoutine(Playlist playlist)
		{
			playlistPlaybackRoutine.Playlist = playlist;
			PlaybackRoutine = playlistPlaybackRoutine;
		}

		/// <summary>
		/// Fetches from whatever routine is active and puts the tracks at the front of the queue.
		/// </summary>
		private async void PrependNewTracks(bool startPlaying)
		{
			var tracks = await PlaybackRoutine.GetTracks();

			trackPlayer.PrependPlaylist(tracks, startPlaying, true);
		}

		/// <summary>
		/// The radio routine fetches tracks for the interrupting event's id, if any. Playback
		/// starts only when the player is not idle, and the third argument says whether the player
		/// is in radio context.
		/// </summary>
		private async void PlaybackRoutineOnInterruptWithNewTracks(object sender, EventArgs e)
		{
			var eventId = (e as EventMonitorArgs)?.Event?.Id;

			if (sender as PlaybackRoutine == radioPlaybackRoutine)
			{
				var tracks = await radioPlaybackRoutine.GetTracks(eventId);

				trackPlayer.PrependPlaylist(
					tracks,
					state != PlayerState.Idle,
					Context == PlayerContext.Radio);
			}
			else
			{
				PrependNewTracks(state != PlayerState.Idle);
			}
		}

		/// <summary>
		/// Only the track player is stopped when the timeout expires; State is left for the
		/// player's own updates to change.
		/// </summary>
		private async void StopBufferingAfterTimeout(TimeSpan timeout, CancellationToken token)
		{
			try
			{
				await Task.Delay(timeout, token);

				logger.Info("Buffering time limit exceeded, stopping.");

				StopPlaybackOnTrackPlayer();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// The manager's changes are re-raised under this class's property names, which are the
		/// same names.
		/// </summary>
		private void TrackSkippingManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(IsSkippingEnabled):
					OnPropertyChanged(nameof(IsSkippingEnabled));
					break;
				case nameof(CanSkip):
					OnPropertyChanged(nameof(CanSkip));
					break;
			}
		}

		private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// A favorites change is handled like a session change. Logging out stops
				// everything and forces Idle; logging in without a channel preselects one.
				case nameof(IxsaZoApplication.MemberSession):
				case nameof(IxsaZoApplication.FavoriteChannels):
					if (app.MemberSession == null)
					{
						PlaybackRoutine?.Cancel();

						Stop();

						trackPlayer?.Stop();

						State = PlayerState.Idle;
					}
					else if (CurrentChannel == null)
					{
						PreselectChannel();
					}

					break;

				case nameof(IxsaZoApplication.ActiveNetworkType):
					UpdateActiveNetwork();
					break;
			}
		}

		private void TrackPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(ITrackPlayer.CurrentTrack):
					UpdateCurrentTrackInformation();
					break;
			}
		}

		/// <summary>
		/// The position is reset to zero after the event, so the event arguments carry the position
		/// at which the track was skipped.
		/// </summary>
		private void TrackPlayerOnTrackSkipped(object sender, Track eventTrack)
		{
			if (eventTrack is TrackWithContext trackWithContext)
			{
				var args = CreatePlaybackEventArguments(trackWithContext);

				TrackSkip?.Invoke(this, args);

				CurrentPlaybackTime = TimeSpan.Zero;
			}
		}

		/// <summary>
		/// The arguments are built before the position is reset, so the track-end event carries the
		/// final position.
		/// </summary>
		private void TrackPlayerOnTrackFinished(object sender, Track eventTrack)
		{
			if (eventTrack is TrackWithContext trackWithContext)
			{
				var args = CreatePlaybackEventArguments(trackWithContext);

				TriggerTrackEnd(args);

				CurrentPlaybackTime = TimeSpan.Zero;
			}
		}

		/// <summary>
		/// While a fetch is running the signal is ignored. At the end of a playlist the player goes
		/// idle and the finish is processed; otherwise it buffers and asks for more tracks.
		/// </summary>
		private void TrackPlayerOnTracksQueueExhausted(object sender, EventArgs e)
		{
			if (fetchingForMoreTracks)
			{
				return;
			}

			if (ShouldTurnOffPlaylistPlayback())
			{
				StopPlaybackOnTrackPlayer();

				State = PlayerState.Idle;

				ProcessPlaylistFinished();
			}
			else
			{
				State = PlayerState.Buffering;

				QueueRequestMoreTracks();
			}
		}

		/// <summary>
		/// PlaylistFinished is raised with the playlist as sender before CurrentPlaylist is
		/// cleared. Radio then becomes the active routine again, with a channel preselected if none
		/// is set.
		/// </summary>
		private void ProcessPlaylistFinished()
		{
			logger.Info("Reached the end of playlist.");

			currentPlaylistFinished = true;

			ResetCurrentPlaylistRoutine();
			PlaylistFinished?.Invoke(CurrentPlaylist, null);
			CurrentPlaylist = null;

			Track = null;

			if (CurrentChannel == null)
			{
				PreselectChannel();
			}

			PlaybackRoutine = radioPlaybackRoutine;
		}

		private bool ShouldTurnOffPlaylistPlayback()
		{
			logger.Debug("========= ShouldTurnOffPlaylistPlayback =================");
			logger.Debug($@"playbackRoutine == playlistPlaybackRoutine: {playbackRoutine == playlistPlaybackRoutine}");
			logger.Debug($@"playlistPlaybackRoutine.LastTracks: {playlistPlaybackRoutine.LastTracks}");
			// True only when the playlist routine is active and reports it has served its last
			// tracks.
			return playbackRoutine == playlistPlaybackRoutine && playlistPlaybackRoutine.LastTracks;
		}


		private void QueueRequestMoreTracks()
		{
			logger.Debug("QueueRequestMoreTracks()");
			// Only one fetch is queued at a time. While the backoff timer is pending, the request
			// is recorded and GetMoreTracksReady runs it when the timer fires.
			if (fetchingForMoreTracks)
				return;

			fetchingForMoreTracks = true;

			//  Delay actual track fetch if it was recently requested
			if (moreTracksRetryTimer != null)
			{
				moreTracksRequested = true;
			}
			else
			{
				GetMoreTracks();
			}
		}

		/// <summary>
		/// Fetches the next batch from the active routine, appends it and starts playback if the
		/// player was buffering. fetchingForMoreTracks is cleared at the end of every path.
		/// </summary>
		private async void GetMoreTracks()
		{
			// Tracks for an event in progress on the current radio channel are placed before the
			// fetched batch.
			logger.Info("GetMoreTracks(). Make sure this is not spammed.");

			if (ShouldTurnOffPlaylistPlayback())
			{
				fetchingForMoreTracks = false;
				return;
			}

			var tracks = await PlaybackRoutine
				.GetTracks();

			// Insert the tracks of the event in progress at the beginning of
			// the list of tracks.
			if (Context == PlayerContext.Radio && CurrentChannel != null &&
			    app.ScheduledEventMonitor.GetEventInProgress(CurrentChannel) != null &&
			    tracks != null)
			{
				var eventsTracks = radioPlaybackRoutine.GetCurrentEventTracks();

				if (eventsTracks != null)
				{
					tracks.InsertRange(0, eventsTracks);
				}
			}

			moreTracksRequested = false;
			// The backoff delay is 1.5 to the power of the attempt count: attempt 1 waits 1.5s, 2
			// waits 2.25s, 3 waits about 3.4s and 5 about 7.6s. The -1 ms period makes the timer
			// fire once.
			moreTracksRetryAttempt++;

			moreTracksRetryTimer = new Timer(
				GetMoreTracksReady,
				null,
				TimeSpan.FromSeconds(Math.Pow(1.5, moreTracksRetryAttempt)),
				TimeSpan.FromMilliseconds(-1)
			);

			if (tracks != null && tracks.Count > 0)
			{
				if (!await RequestAudioFocus())
				{
					StopPlaybackOnTrackPlayer();
					fetchingForMoreTracks = false;
					return;
				}

				trackPlayer.AppendPlaylist(tracks);

				// Playback starts when the player was buffering, or in playlist mode on a cast
				// receiver regardless of state.
				if (State == PlayerState.Buffering || (IsInPlaylistsMode &&
				                                       CurrentPlaybackDeviceType == PlaybackDeviceType.Googlecast))
				{
					StartPlaybackOnTrackPlayer();

					State = PlayerState.Playing;
				}
			}
			else
			{
				logger.Warn("Playlist provider returned playlist without tracks.");

				// An empty batch while buffering a playlist means it is done. In a car it restarts
				// from the beginning; elsewhere the finish is processed and the player falls back
				// to radio.
				if (IsBuffering && IsInPlaylistsMode)
				{
					if (CurrentPlaybackDeviceType == PlaybackDeviceType.Car)
					{
						currentPlaylistFinished = true;
						ResetCurrentPlaylistRoutine();
						PlayPlaylist(CurrentPlaylist);
					}
					else
					{
						ProcessPlaylistFinished();
					}
				}
				else if (IsBuffering ||
				         (IsInPlaylistsMode && CurrentPlaybackDeviceType == PlaybackDeviceType.Googlecast))
				{
					StopPlaybackOnTrackPlayer();

					State = PlayerState.Idle;
				}
			}

			// Cleared at the end even on the empty-batch paths so that later queue-exhausted
			// signals can fetch again.
			fetchingForMoreTracks = false;
		}

		/// <summary>
		/// Runs on a timer thread. It releases the backoff timer and performs a fetch that was
		/// requested while the timer was pending.
		/// </summary>
		private void GetMoreTracksReady(object stateInfo)
		{
			moreTracksRetryTimer?.Dispose();
			moreTracksRetryTimer = null;

			if (moreTracksRequested)
				GetMoreTracks();
		}

		private void TrackPlayerOnTrackChangeImminent(object sender, EventArgs e)
		{
			logger.Debug("Triggering Track change imminent");
			TriggerTrackChangeImminent();
		}

		private async void UpdateCurrentTrackInformation()
		{
			// With no current track, the player is Buffering if a fetch is running and Idle
			// otherwise.
			if (trackPlayer.CurrentTrack == null)
			{
				// No track to play, so remove the image
				TrackImage = null;
				Track = null;

				if (fetchingForMoreTracks)
				{
					State = PlayerState.Buffering;
				}
				else
				{
					State = PlayerState.Idle;
				}

				return;
			}

			// The queue size is read before the awaits below, so the refill decision uses the
			// queue as it was when the track changed.
			var numberOfTracks = trackPlayer.NumberOfSongsInQueue;

			TrackImageUrlTemplate = null;
			TrackImage = null;

			Track = trackPlayer.CurrentTrack;

			// A track outside Show context ends any stored event association.
			if ((Track as TrackWithContext)?.Context != PlayerContext.Show)
			{
				CurrentEvent = null;
			}

			OnPropertyChanged(nameof(Context));

			var updateImage = await PlaybackRoutine
				.GetImageInformation(trackPlayer.CurrentTrack);

			TrackImageUrlTemplate = updateImage?.Item1;
			TrackImage = updateImage?.Item2;

			// The setter raises nothing when the image was already null, so a missing image is
			// notified explicitly.
			if (updateImage?.Item2 == null)
			{
				OnPropertyChanged(nameof(TrackImage));
			}

			// The queue is refilled only when at most one track remains and no fetch is running.
			// Non-playlist playback re-preselects and resets the radio routine first.
			if (numberOfTracks > 1)
			{
				return;
			}

			if (fetchingForMoreTracks)
				return;

			if (playbackRoutine == playlistPlaybackRoutine)
			{
				QueueRequestMoreTracks();
			}
			else
			{
				PreselectChannel();

				if (PlaybackRoutine as RadioPlaybackRoutine != null)
				{
					SetupRadioPlaybackRoutineForChannel(CurrentChannel);
				}

				QueueRequestMoreTracks();
			}
		}

		/// <summary>
		/// Fills CurrentChannel only if it is empty, in this order: the saved last channel, then
		/// the first favorite, then a random channel. An id of 0 means none is known, and then the
		/// saved setting is read.
		/// </summary>
		private async void PreselectChannel()
		{
			await app.WaitForSettings();

			// app.AllChannels is not ready yet, so no sense to preselect channel
			if (app.AllChannels == null)
			{
				return;
			}

			if (lastChannelId == 0)
				SettingsStorage.ApplicationSettings.TryGetValue(LastChannelIdSettingsKey, out lastChannelId);

			// The channel we listened to for the most recent session
			if (lastChannelId != 0)
				CurrentChannel = CurrentChannel ?? app.GetChannel(lastChannelId);

			// The first channel added to the users favorites
			if (app.FavoriteChannels != null)
				CurrentChannel = CurrentChannel ?? app.FavoriteChannels.FirstOrDefault();

			// Fall back to a random channel from all channels
			if (app.AllChannels != null && app.AllChannels.Count > 0)
				CurrentChannel = CurrentChannel ?? app.AllChannels[random.Next(app.AllChannels.Count)];
		}

		/// <summary>
		/// Moves offset positions through the list and wraps around. With 5 channels, index 4 plus
		/// 1 gives 0 and index 0 minus 1 gives 4. It fails when the list has fewer than two
		/// channels or does not contain the current one.
		/// </summary>
		private bool PlayOffsetChannelFromList(int offset, [CanBeNull] List<Channel> channels)
		{
			if (channels == null || channels.Count <= 1 || currentChannel == null)
			{
				return false;
			}

			var currentIndex = channels.FindIndex(c => c.Id == currentChannel.Id);

			if (currentIndex == -1)
			{
				return false;
			}

			var newIndex = currentIndex + offset;

			// Loop around the current list
			while (newIndex >= channels.Count)
			{
				newIndex -= channels.Count;
			}

			while (newIndex < 0)
			{
				newIndex += channels.Count;
			}

			PlayChannel(channels[newIndex]);

			return true;
		}

		private void UpdateActiveNetwork()
		{
			// This pauses the player directly and forces Idle, without the routine cancel and
			// track-end event that Stop performs.
			if (ShouldDisablePlayingBecauseOfDisabledCellular && State != PlayerState.Idle)
			{
				trackPlayer?.Pause();

				State = PlayerState.Idle;

				DisablingPlaybackForDisabledCellular?.Invoke(this, null);
			}
		}

		/// <summary>
		/// Summons an eventArgs from TrackWithContext by converting fields.
		/// </summary>
		/// <param name="trackWithContext">Input track context format</param>
		/// <returns>The event argument object</returns>
		private PlaybackEventArgs CreatePlaybackEventArguments(TrackWithContext trackWithContext)
		{
			// In playlist mode the arguments carry the playlist; otherwise they carry the current
			// channel, which may be null. A missing position is reported as zero.
			if (IsInPlaylistsMode)
			{
				return new PlaybackEventArgs(trackWithContext, CurrentPlaylist, CurrentPlaybackTime ?? TimeSpan.Zero);
			}

			return new PlaybackEventArgs(trackWithContext, CurrentChannel, CurrentPlaybackTime ?? TimeSpan.Zero);
		}

		private void GoogleCasterOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only ReadyToCast changes from a caster switch the track player.
			if (!(sender is IGoogleCaster))
				return;

			switch (args.PropertyName)
			{
				case nameof(IGoogleCaster.ReadyToCast):
					ResetTrackPlayer();
					break;
			}
		}

		/// <summary>
		/// Each track player call is paired with a streaming analytics start or finish, so these
		/// wrappers are used instead of calling the player directly.
		/// </summary>
		private void StartPlaybackOnTrackPlayer()
		{
			trackPlayer.Play();
			FlurryHelper.StreamingEvent.LogEventStart();
		}

		private void StopPlaybackOnTrackPlayer()
		{
			trackPlayer.Stop();
			FlurryHelper.StreamingEvent.LogEventFinish();
		}

		private void PausePlaybackOnTrackPlayer(TimeSpan fadeDuration = default(TimeSpan))
		{
			trackPlayer.Pause(fadeDuration);
			FlurryHelper.StreamingEvent.LogEventFinish();
		}

		/// <summary>
		/// Base type for deferred play requests that are handed to the ad controller and replayed
		/// once the ad ends.
		/// </summary>
		public class PlaybackBundle { }

		public class PlayChannelBundle : PlaybackBundle
		{
			public PlayChannelBundle(Channel channel, ChannelListContext context = ChannelListContext.All,
				ChannelFilter styleFilter = null)
			{
				Channel = channel;
				Context = context;
				StyleFilter = styleFilter;
			}

			public Channel Channel { get; }
			public ChannelListContext Context { get; }
			public ChannelFilter StyleFilter { get; }
		}

		/// <summary>
		/// Each constructor fills only the fields for its kind of request and sets one From flag.
		/// The UpcomingEvent constructor leaves Show and BannerUrl null, and PlayTrack(bundle)
		/// takes the event path for it.
		/// </summary>
		public class PlayTrackBundle : PlaybackBundle
		{
			public PlayTrackBundle([NotNull] Uri trackUriToPlay, [CanBeNull] string bannerUrl)
			{
				TrackUriToPlay = trackUriToPlay;
				BannerUrl = bannerUrl;
				FromUri = true;
			}

			public PlayTrackBundle(long trackId, string bannerUrl, bool resumingGoogleCastConnection,
				[CanBeNull] Channel channelContext)
			{
				TrackId = trackId;
				BannerUrl = bannerUrl;
				ResumingGoogleCastConnection = resumingGoogleCastConnection;
				ChannelContext = channelContext;
				FromTrackId = true;
			}

			public PlayTrackBundle(Show show, Episode episode, string bannerUrl, bool resumingGoogleCastConnection,
				[CanBeNull] Channel channelContext)
			{
				Show = show;
				Episode = episode;
				BannerUrl = bannerUrl;
				ResumingGoogleCastConnection = resumingGoogleCastConnection;
				ChannelContext = channelContext;
				FromEpisode = true;
			}

			public PlayTrackBundle(Episode episode, UpcomingEvent upcomingEvent, bool resumingGoogleCastConnection, [CanBeNull] Channel channelContext)
			{
				Episode = episode;
				UpcomingEvent = upcomingEvent;
				ResumingGoogleCastConnection = resumingGoogleCastConnection;
				ChannelContext = channelContext;
				FromEpisode = true;
			}

			public PlayTrackBundle([NotNull] Track trackToPlay)
			{
				TrackToPlay = trackToPlay;
				FromTrackObject = true;
			}

			public Uri TrackUriToPlay { get; }
			public string BannerUrl { get; }
			public long TrackId { get; }
			public Show Show { get; }
			public Episode Episode { get; }
			public UpcomingEvent UpcomingEvent { get; }
			public bool ResumingGoogleCastConnection { get; }
			public Channel ChannelContext { get; }
			public bool FromTrackId { get; }
			public Track TrackToPlay { get; }
			public bool FromUri { get; }
			public bool FromTrackObject { get; }
			public bool FromEpisode { get; }
		}

		public class PlayPlaylistBundle : PlaybackBundle
		{
			public Playlist Playlist { get; }

			public PlayPlaylistBundle(Playlist playlist)
			{
				Playlist = playlist;
			}
		}

		/// <summary>
		/// Selects the list that Next and Previous walk through. Search has no case of its own in
		/// ContextChannelList and uses all channels.
		/// </summary>
		public enum ChannelListContext
		{
			Favorites,
			All,
			Style,
			Popular,
			Search
		}
	}
}
