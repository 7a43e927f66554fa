/*
 * Exposes the shared audio player's track, channel, playlist, show, ad, vote, sleep-timer and
 * follow state to player screens. It re-raises property changes from the application, the audio
 * player, the ad manager and the vote manager as its own PropertyChanged events, and each event
 * carries a fromUser flag. It keeps a recent-tracks list of at most 12 entries, alongside a
 * separate list of (track id, play time) pairs. Both are cleared when the channel, playlist,
 * context or mode changes, and refilled from local channel history or the playlist history API.
 * Additions to the history go through a queue that one background worker per instance drains.
 * Construction subscribes handlers and starts a mode update and a history run without awaiting
 * them; Dispose detaches the audio-player, app, vote, ad-controller and listen-history handlers
 * and cancels the lifecycle token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
	/// <summary>
	/// Most getters read live state from the application singleton and its managers, so a bound
	/// view re-reads them when the matching PropertyChanged name is raised.
	/// </summary>
	public sealed class PlayerViewModel : INotifyPropertyChanged, IDisposable
	{
		private readonly Logger logger = LogManager.GetLogger("PlayerViewModel");

		private readonly IxsaZoApplication app;
		private readonly AudioPlayer audioPlayer;
		private readonly TrackVoteManager trackVoteManager;
		private readonly SleepTimerManager sleepTimerManager;

		/// <summary>
		/// Holds (track id, last play time) pairs. The RecentTracks getter uses them to drop tracks
		/// older than a day. An id's last entry is overwritten in place, and entries are trimmed
		/// from the front together with recentTracks once the list passes 12.
		/// </summary>
		private readonly List<Tuple<long, DateTimeOffset>> trackPlayTimes = new List<Tuple<long, DateTimeOffset>>();

		/// <summary>
		/// Holds the id of the channel whose history recentTracks currently holds. It starts at 0,
		/// so the first non-null channel with any other id counts as a change.
		/// </summary>
		private long trackHistoryChannelId;
		private long trackHistoryPlaylistId;
		private Track selectedTrack;
		/// <summary>
		/// Supplies the token for playlist-history requests; Dispose cancels it and sets it to
		/// null.
		/// </summary>
		private CancellationTokenSource lifecycleCts = new CancellationTokenSource();
		private PlayerMode mode;
		private IList<Track> recentTracks = new List<Track>();
		/// <summary>
		/// Lets CheckDuration raise PlayingTrack only once per track, when its length first becomes
		/// known.
		/// </summary>
		private bool playingTrackHasDuration;

		/// <summary>
		/// Holds the context of the last playing track, which defaults to Radio when the track is
		/// not a TrackWithContext. ClearTrackHistoryIfContextChanged compares each new track
		/// against it.
		/// </summary>
		private BaseAudioPlayer.PlayerContext trackPlayerContext;

        public IGoogleCaster GoogleCaster
        {
            get { return audioPlayer.GoogleCaster; }
        }

		/// <summary>
		/// Guards the check and set of currentTrackHistoryTask, so only one worker drains the queue
		/// at a time.
		/// </summary>
		private readonly object trackHistoryLock = new object();
		/// <summary>
		/// Gets one completion source per StartAddTrackToTrackHistory call, and each one is
		/// completed after its own history run.
		/// </summary>
		private ConcurrentQueue<TaskCompletionSource<bool>> trackHistoryTaskQueue = new ConcurrentQueue<TaskCompletionSource<bool>>();
		/// <summary>
		/// Stays non-null while a worker is draining the queue; a caller that finds it set only
		/// enqueues.
		/// </summary>
		private TaskCompletionSource<bool> currentTrackHistoryTask;
		// The player's view models (the service's and each player screen's) share the channels'
		// history, so their runs take turns.
		private static readonly SemaphoreSlim trackHistoryRuns = new SemaphoreSlim(1, 1);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The mode update and the first history run are started on the thread pool and not
		/// awaited, so the constructor returns before either finishes, and their PropertyChanged
		/// events come from pool threads.
		/// </summary>
		public PlayerViewModel()
		{
			logger.Debug("Creating.");

			app = IxsaZoApplication.Instance;
			audioPlayer = app.AudioPlayer;
			trackVoteManager = app.TrackVoteManager;
			sleepTimerManager = app.SleepTimerManager;

			app.PropertyChanged += AppOnPropertyChanged;
			audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
			trackVoteManager.PropertyChanged += TrackVoteManagerOnPropertyChanged;
			trackVoteManager.Voted += TrackVoteManagerOnVoteChanged;
			trackVoteManager.VoteRemoved += TrackVoteManagerOnVoteChanged;
			app.AdManager.PropertyChanged += AdManagerOnPropertyChanged;
			app.AdManager.AudioAdController.PropertyChanged += AudioAdControllerPropertyChanged;
			app.ListenHistoryManager.RemoteTrackHistoryUpdated += ListeningHistoryUpdatedFromServer;

			// Sets the mode before the background update runs. That update then sees ShowEpisode
			// as the prior mode, so in a Track context with an event, or in a Show context, it
			// neither changes the mode nor clears the history.
			if (audioPlayer.CurrentEvent != null)
			{
				Mode = PlayerMode.ShowEpisode;
			}

			Task.Run(async () =>
			{
				await UpdatePlayerMode();
			});
			
			Task.Run(async () =>
			{
				await StartAddTrackToTrackHistory();
			});

			// Seeds the remembered context, so the first Track change is compared against the real
			// context rather than the default.
			if (PlayingTrack != null)
			{
				trackPlayerContext = (PlayingTrack as TrackWithContext)?.Context ?? BaseAudioPlayer.PlayerContext.Radio;
			}
		}

		public enum SpecialStates
		{
			None,
			Offline,
			Buffering,
			Advertisement,
			RemoteDevice
		}

		/// <summary>
		/// The checks run in priority order: offline, then advertisement, then remote device, then
		/// buffering. For example, while casting and buffering the state reads RemoteDevice.
		/// </summary>
		public SpecialStates SpecialState
		{
			get
			{
				if (app.IsOffline)
				{
					return SpecialStates.Offline;
				}

				if (AudioAdInProgress)
				{
					return SpecialStates.Advertisement;
				}

				if (IsCasting)
				{
					return SpecialStates.RemoteDevice;
				}

				if (audioPlayer.State == BaseAudioPlayer.PlayerState.Buffering)
				{
					return SpecialStates.Buffering;
				}

				return SpecialStates.None;
			}
		}

		public bool CanSeek { get { return false; } }
		public bool CanPause { get { return audioPlayer.CanPause; } }

		/// <summary>
		/// Is true only in Radio context on a channel whose live show is running, and never while
		/// an audio ad plays.
		/// </summary>
		public bool ScheduledEventPlaying
		{
			get
			{
				return audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio && CurrentChannel != null &&
				       app.ScheduledEventMonitor.IsShowLiveOnChannel(CurrentChannel) && !AudioAdInProgress;
			}
		}

		private bool OnDemandShowEpisodeSelected
		{
			get { return (SelectedTrack as TrackWithContext)?.Context == BaseAudioPlayer.PlayerContext.Show; }
		}

		public bool CanFollow
		{
			get { return CurrentPlaylist != null || CurrentShow != null; }
		}

		/// <summary>
		/// A current playlist takes precedence. The show's follow status is consulted only when no
		/// playlist is current.
		/// </summary>
		public bool Following
		{
			get
			{
				if (CurrentPlaylist != null)
				{
					return app.FollowedPlaylistsModel.IsFollowed(CurrentPlaylist);
				}

				return null != CurrentShow && app.FollowedShowsModel.IsFollowed(CurrentShow);
			}
		}

		public KeyValuePair<TimeSpan, string>[] SleepTimerOptions
		{
			get { return sleepTimerManager.SleepTimerOptions; }
		}

		public TimeSpan SleepIn
		{
			get { return sleepTimerManager.SleepIn; }
			set { sleepTimerManager.SleepIn = value; }
		}

		public bool SleepTimerActive
		{
			get { return sleepTimerManager.SleepTimerActive; }
		}

		[CanBeNull]
		public Channel CurrentChannel
		{
			get { return app.AudioPlayer.CurrentChannel; }
		}

		[CanBeNull]
		public Show CurrentShow
		{
			get { return app.AudioPlayer.CurrentShow; }
		}

		/// <summary>
		/// Returns null outside playlists mode, even when the player still holds a playlist.
		/// </summary>
		public Playlist CurrentPlaylist
		{
			get
			{
				if (!audioPlayer.IsInPlaylistsMode)
				{
					return null;
				}

				return audioPlayer.CurrentPlaylist;
			}
		}

		/// <summary>
		/// While any audio ad plays, this reports Playing only if the ad controller's own ad is
		/// playing, and Idle otherwise. The player's real state is hidden until the ad ends.
		/// </summary>
		public BaseAudioPlayer.PlayerState State
		{
			get
			{
				if (app.AdManager.AnyAudioAdPlaying)
				{
					if (!app.AdManager.AudioAdController.AudioAdPlaying)
					{
						return BaseAudioPlayer.PlayerState.Idle;
					}

					return BaseAudioPlayer.PlayerState.Playing;
				}

				return audioPlayer.State;
			}
		}

		public PlayerMode Mode
		{
			get { return mode; }

			// Raises PropertyChanged only on an actual change, which UpdatePlayerMode relies on
			// when it compares the prior mode.
			private set
			{
				if (value == mode)
				{
					return;
				}

				mode = value;
				OnPropertyChanged();
			}
		}

		public bool IsCasting
		{
			get { return (audioPlayer.CurrentPlaybackDeviceType == BaseAudioPlayer.PlaybackDeviceType.Googlecast); }
		}

        public string DeviceName
        {
            get { return audioPlayer.DeviceName; }
        }
             
		public Track PlayingTrack
		{
			get { return audioPlayer.Track; }
		}

		public Event CurrentEvent
		{
			get { return audioPlayer.CurrentEvent; }
		}

		public bool AudioAdInProgress
		{
			get { return app.AdManager.AnyAudioAdPlaying; }
		}

		public string DisplayArtist
		{
			// When nothing is playing, this falls back to the newest track played within the last
			// day. RecentTracks builds a new filtered list on each read.
			get { return PlayingTrack?.DisplayArtist ?? RecentTracks?.LastOrDefault()?.DisplayArtist; }
		}

		public string DisplayTitle
		{
			get { return PlayingTrack?.DisplayTitle ?? RecentTracks?.LastOrDefault()?.DisplayTitle; }
		}

		public bool SkipButtonVisible { get { return !SkipButtonHidden; } }

		public bool SkipButtonHidden
		{
			get
			{
				// The button is hidden during an ad, when the selection is not the playing track,
				// when skipping is disabled, or outside playlists mode in any context but Radio. A
				// show episode outside playlists mode therefore never shows it.
				return AudioAdInProgress || !IsInPlayer || !audioPlayer.IsSkippingEnabled ||
				       (!audioPlayer.IsInPlaylistsMode && audioPlayer.Context != BaseAudioPlayer.PlayerContext.Radio);
			}
		}

		public bool ShareButtonHidden
		{
			// Because this is true whenever the skip button is visible, the share and skip buttons
			// are never visible together.
			get { return AudioAdInProgress || SkipButtonVisible; }
		}

		public bool CanSkip { get { return audioPlayer.CanSkip; } }

        bool IsInPlayer
        {
	        // Is false when nothing is playing; otherwise it compares using Track.Equals.
	        get { return PlayingTrack?.Equals(SelectedTrack) ?? false; }
        }

        string SkipPeriod
        {
            get { return audioPlayer.SkipPeriod; }
        }

        string SkipLimitDescription
        {
            get
            {
                // With SkipLimit 1 this gives "1 skip", and with 6 it gives "6 skips".
                return $"{audioPlayer.SkipLimit} {(audioPlayer.SkipLimit == 1 ? "skip" : "skips")}";
            }
        }

		/// <summary>
		/// This is the track that should be used for info like artist/title,
		/// voting, sharing, etc, based on user interaction and state.
		/// </summary>
		[CanBeNull]
		public Track SelectedTrack
		{
			get { return selectedTrack; }

			set
			{
				// Equals covers both null and same-instance values, so an unchanged selection
				// raises nothing.
				if (Equals(value, selectedTrack))
				{
					return;
				}

				selectedTrack = value;

				// If SelectedTrack gets set to null, we want to ensure that
				// it gets set to the current track.
				if (selectedTrack == null && CurrentChannel != null)
				{
					SelectedTrack = PlayingTrack;
				}

				OnPropertyChanged();
				OnPropertyChanged("CanVote");
				OnPropertyChanged("Upvoted");
				OnPropertyChanged("Downvoted");
				OnPropertyChanged("CanSeek");
				OnPropertyChanged("CanPause");
			}
		}

		/// <summary>
		/// Unlike SelectedTrack, this has no equality check and no null fallback. Every assignment
		/// raises with fromUser set, so listeners can tell a user's pick from an automatic one.
		/// </summary>
		public Track UserSelectedTrack
        {
        	set 
			{
	            selectedTrack = value;
	            OnPropertyChanged("SelectedTrack", fromUser: true);
	            OnPropertyChanged("CanVote", fromUser: true);
	            OnPropertyChanged("Upvoted", fromUser: true);
	            OnPropertyChanged("Downvoted", fromUser: true);
	            OnPropertyChanged("CanSeek", fromUser: true);
	            OnPropertyChanged("CanPause", fromUser: true);
			}
        }

		/// <summary>
		/// The most recent tracks to play within the last day.
		/// RecentTracks should always be copied to a new container when read outside of
		/// the PlayerViewModel.
		/// </summary>
		[NotNull]
		public IList<Track> RecentTracks
		{
			get
			{
				// Any track with no entry in trackPlayTimes gets MinValue and is filtered out.
				DateTime yesterday = DateTime.Now.Subtract(TimeSpan.FromDays(1));

				return recentTracks.Where(item => GetTrackLastPlayed(item).DateTime > yesterday)
					.ToList();
			}

			private set
			{
				// For lists this is a reference comparison, so assigning a freshly built list
				// always raises.
				if (Equals(value, recentTracks))
				{
					return;
				}

				recentTracks = value;
				OnPropertyChanged();
			}
		}

		[CanBeNull]
		public byte[] MostRecentTrackImage
		{
			get { return audioPlayer.TrackImage; }
		}

		public TimeSpan? CurrentPlaybackTime
		{
			get
			{
				if (!AudioAdInProgress)
				{
					// Is null when nothing is playing; during an ad the ad controller's position
					// is used instead.
					return PlayingTrack != null ? audioPlayer.CurrentPlaybackTime : (TimeSpan?) null;
				}

				return app.AdManager.AudioAdController.CurrentPlaybackTime;
			}
		}

		public TimeSpan? Duration
		{
			get
			{
				if (!AudioAdInProgress)
				{
					return PlayingTrack?.Length;
				}

				return app.AdManager.AudioAdController.Duration;
			}
		}

		public bool CanVote
		{
			get 
			{ 
				// Tracks with Id 0 cannot be voted on.
				return !AudioAdInProgress && SelectedTrack != null && SelectedTrack.Id != 0;
			}
		}

		public bool CheckVoteState(Track track, bool upvote)
		{
			if (AudioAdInProgress || track == null)
			{
				return false;
			}

			return trackVoteManager.CheckVote(upvote, track.Id);
		}

		/// <summary>
		/// Passing true casts an up vote; passing false removes whatever vote the track has. The
		/// channel and playlist ids come from SelectedTrack's context, not from the track argument.
		/// </summary>
		public void Upvote(Track track, bool vote)
        {
            if (track == null)
            {
                return;
            }

	        long? channelId = ChannelIdForSelectedTrack;
	        long? playlistId = PlaylistIdForSelectedTrack;

			if (vote)
            {
                trackVoteManager.Vote(track, true, channelId, playlistId);
            }
            else
            {
                trackVoteManager.RemoveVote(track, channelId, playlistId);
            }

            OnPropertyChanged("Downvoted");
            OnPropertyChanged("Upvoted");
        }

        public void Downvote(Track track, bool vote)
        {
            if (track == null)
            {
                return;
            }

	        long? channelId = ChannelIdForSelectedTrack;
	        long? playlistId = PlaylistIdForSelectedTrack;

			if (vote)
            {
                trackVoteManager.Vote(track, false, channelId, playlistId);
            }
            else
            {
                trackVoteManager.RemoveVote(track, channelId, playlistId);
            }

            OnPropertyChanged("Downvoted");
            OnPropertyChanged("Upvoted");
        }

        public bool Upvoted
        {
            get { return CheckVoteState(SelectedTrack, true); }

            set
            {
                // Reading Upvoted first makes re-setting the current value a no-op, so no
                // duplicate vote request is sent.
                if (Upvoted == value || !CanVote)
                {
                    return;
                }

                Upvote(SelectedTrack, value);
            }
        }

        public bool Downvoted
        {
            get { return CheckVoteState(SelectedTrack, false); }

            set
            {
                if (Downvoted == value || !CanVote)
                {
                    return;
                }

                Downvote(SelectedTrack, value);
            }
        }

        public bool ChannelIsFavorite
        {
            get { return CurrentChannel != null && app.ChannelIsFavorite(CurrentChannel); }
        }

        public bool TimerLabelHidden
        {
        	get { return !SleepTimerActive || AudioAdInProgress; }
        }

		/// <summary>
		/// Idle and Buffering always yield null. Only a playing track produces text: its TrackTitle
		/// for a radio channel or in playlists mode, otherwise its DisplayTitle, and an empty
		/// string when that title is null.
		/// </summary>
		public string RelevantPlayerInfo
		{
			get
			{
				// Do not display relevant info while AA playing.
				if (AudioAdInProgress)
				{
					return null;
				}

				switch (State)
				{
					case BaseAudioPlayer.PlayerState.Idle:
						if (app.IsOffline)
						{
							return null;
						}

						if (IsCasting)
						{
							return null;
						}

						return null;

					case BaseAudioPlayer.PlayerState.Buffering:
						if (IsCasting)
						{
							return null;
						}

						return null;

					case BaseAudioPlayer.PlayerState.Playing:
					default:
						if (PlayingTrack != null)
						{
							string relevantInfo = (audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio && CurrentChannel != null) ||
							                      audioPlayer.IsInPlaylistsMode
								? PlayingTrack?.TrackTitle
								: PlayingTrack?.DisplayTitle;

							return relevantInfo ?? String.Empty;
						}

						if (IsCasting)
						{
							return null;
						}

						return null;
				}
			}
		}

		/// <summary>
		/// A radio-context selection maps to the current channel. For any other selection, the
		/// player's current track vote supplies the channel, but only when that vote has a channel
		/// id and belongs to the same track id.
		/// </summary>
		private Channel ChannelForSelectedTrack
		{
			get
			{
				if ((SelectedTrack as TrackWithContext)?.Context == BaseAudioPlayer.PlayerContext.Radio)
				{
					return CurrentChannel;
				}

				TrackVote vote = audioPlayer.CurrentTrackVote;

				if (vote == null || !vote.ChannelId.HasValue)
				{
					return null;
				}

				if (vote.TrackId != SelectedTrack.Id)
				{
					return null;
				}

				return app.GetChannel(vote.ChannelId.Value);
			}
		}

		/// <summary>
		/// Unlike ChannelForSelectedTrack, this does not check that the vote's track id matches the
		/// selection.
		/// </summary>
		private long? ChannelIdForSelectedTrack
		{
			get
			{
				if ((SelectedTrack as TrackWithContext)?.Context == BaseAudioPlayer.PlayerContext.Radio)
				{
					return CurrentChannel?.Id;
				}

				return audioPlayer.CurrentTrackVote?.ChannelId;
			}
		}

		private long? PlaylistIdForSelectedTrack
		{
			get
			{
				if ((SelectedTrack as TrackWithContext)?.Context == BaseAudioPlayer.PlayerContext.Playlist)
				{
					return CurrentPlaylist?.Id;
				}

				return null;
			}
		}

		public bool IsGlobalShowReminderEnabled
		{
			get { return app.EventReminder.IsGlobalShowReminderEnabled; }

			set
			{
				app.EventReminder.IsGlobalShowReminderEnabled = value;
			}
		}

		[CanBeNull]
		public Uri UriToShare()
		{
			if (AudioAdInProgress)
			{
				return null;
			}

			var channelId = ChannelIdForSelectedTrack;

			Channel channel = channelId.HasValue ? app.GetChannel(channelId.Value) : null;

			var playlistId = PlaylistIdForSelectedTrack;

			Playlist playlist = null;
			if (playlistId.HasValue)
			{
				playlist = CurrentPlaylist;
			}

			if (SelectedTrack != null && channel != null)
			{
				return IxsaZoAPI.TrackUriForChannelKey(
					SelectedTrack.Id, ChannelForSelectedTrack.Key);
			}

			if (SelectedTrack != null && playlist != null)
			{
				return playlist.ShareUri;
			}

			if (SelectedTrack != null)
			{
				return SelectedTrack?.ShareUri;
			}

			return CurrentChannel?.ShareUri;
		}

		[CanBeNull]
		public Uri ChannelUriToShare()
		{
			if (AudioAdInProgress)
			{
				return null;
			}

			return CurrentChannel?.ShareUri;
		}

		[CanBeNull]
		public Uri PlaylistUriToShare()
		{
			if (AudioAdInProgress)
			{
				return null;
			}

			return CurrentPlaylist?.ShareUri;
		}

		[CanBeNull]
		public Uri TrackUriToShare()
		{
			if (AudioAdInProgress)
			{
				return null;
			}

			return SelectedTrack?.ShareUri;
		}

		/// <summary>
		/// During an ad the toggle goes to the ad controller. An Idle player is started and a
		/// tune-in event is logged; Radio logs Channel, Playlist logs Playlist, and any other
		/// context logs Show. Buffering or Playing stops at once, and any other state is left
		/// alone.
		/// </summary>
		public void TogglePlayback()
		{
			if (AudioAdInProgress)
			{
				app.AdManager.AudioAdController.TogglePlayback();
				return;
			}

			switch (State)
			{
				case BaseAudioPlayer.PlayerState.Idle:
					audioPlayer.Play();
					FlurryHelper.Items item;
					switch (trackPlayerContext)
					{
						case BaseAudioPlayer.PlayerContext.Radio:
							item = FlurryHelper.Items.Channel;
							break;
						case BaseAudioPlayer.PlayerContext.Playlist:
							item = FlurryHelper.Items.Playlist;
							break;
						default:
							item = FlurryHelper.Items.Show;
							break;
					}

					FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.Player, item);
					break;
				case BaseAudioPlayer.PlayerState.Buffering:
				case BaseAudioPlayer.PlayerState.Playing:
					audioPlayer.Stop(TimeSpan.Zero);
					break;
			}
		}

		public void ToggleFavorite()
		{
			if (CurrentChannel == null)
			{
				return;
			}

			app.ToggleFavorite(CurrentChannel);
		}

		public void SeekTo(TimeSpan duration)
		{
			// CanSeek is constant false, so this returns before reaching the player.
			if (!CanSeek)
			{
				return;
			}

			audioPlayer.SeekTo(duration, interactive: true);
		}

        bool IsFreeUserWithoutSkipsYet()
        {
			// Is true only for a non-premium member who has never skipped a show or a track.
			return !app.MemberSession.Member.PremiumIsActive() && !app.MemberSession.Member.FeatureEvents.HasSkippedAShow && !app.MemberSession.Member.FeatureEvents.HasSkippedATrack;	
        }

        Event CurrentLiveEvent()
        {
            return app.ScheduledEventMonitor.GetEventInProgress(CurrentChannel);
        }

        // The message to display and whether its title is bad.
        public ValueTuple<string, bool> TrySkipTrack()
        {
            var result = app.MemberSession.Member.PremiumIsActive();
            var titleBad = false;
            string messageToDisplay = null;

			if (CanSkip && audioPlayer.TrySkippingTrack())
			{
                var liveEvent = CurrentLiveEvent();
                // Marking the event as skipped sends later skips during the same event down the
                // track-skip branches, so the live-show message appears at most once per event.
                if (liveEvent != null && !liveEvent.Skipped)
                {
                    if (!app.MemberSession.Member.FeatureEvents.HasSkippedAShow)
                    {
                        messageToDisplay = "The live show has been skipped, but you will hear it again if you tune into this " +
	                        "channel while it is on air.";
                        MarkShowSkipped();
                    }
                        
                    liveEvent.Skipped = true;
                }
                else if (IsFreeUserWithoutSkipsYet())
                {
                    messageToDisplay = "This is your first skip. You have " + SkipLimitDescription + 
                                    " available to use per " + SkipPeriod + ", or upgrade to Premium to get more skips!";
                    titleBad = true;
                    MarkTrackSkipped();
                }
                else if (!app.MemberSession.Member.FeatureEvents.HasSkippedATrack)
                {
                    MarkTrackSkipped();
                }    
			}
            else if (result)
            {
                messageToDisplay = "You have used " + SkipLimitDescription + " available per " + SkipPeriod +
                                ". You'll have more skips available soon.";
            }
			else
			{
                messageToDisplay = "You have used " + SkipLimitDescription + " available per " + SkipPeriod +
                                    ". Upgrade to Premium to get more skips!";
                titleBad = true;
			}

            return new ValueTuple<string, bool>(messageToDisplay, titleBad);
        }

        public string DislikeTrackMessage()
        {
            string messageToDisplay = null;

            // Returns null for an on-demand show episode, or when the selected track is not
            // down-voted.
            if (OnDemandShowEpisodeSelected || !Downvoted)
            {
                return messageToDisplay;
            }

            // The first dislike ever gets the full explanation and is recorded. Later dislikes get
            // the short message only when the disliked track is not the one playing.
            if (!app.MemberSession.Member.FeatureEvents.HasDislikedATrack)
            {
                messageToDisplay =
                    "When you dislike a track, we will never play it for you again in the future.";
                MarkTrackDisliked();
            }
            else if (!IsInPlayer)
            {
                messageToDisplay = "You won\u2019t hear this track in the future.";
            }

            return messageToDisplay;
        }

        /// <summary>
        /// The member flag is set only if the post call does not throw. On failure the flag stays
        /// unset, so the first-time message will appear again.
        /// </summary>
        void MarkTrackDisliked()
        {
            try
            {
                app.Api.PostMemberFeatureEvent("first_time_votedown");
                app.MemberSession.Member.FeatureEvents.HasDislikedATrack = true;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to PostMemberFeatureEvent first_time_votedown", ex);
            }
        }

        void MarkShowSkipped()
        {
            try
            {
                app.Api.PostMemberFeatureEvent("first_time_live_show_skip");
                app.MemberSession.Member.FeatureEvents.HasSkippedAShow = true;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to PostMemberFeatureEvent first_time_live_show_skip", ex);
            }
        }
        
        void MarkTrackSkipped()
        {
            try
            {
                app.Api.PostMemberFeatureEvent("first_time_skip");
                app.MemberSession.Member.FeatureEvents.HasSkippedATrack = true;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to PostMemberFeatureEvent first_time_skip", ex);
            }
        }

		public async Task<byte[]> GetTrackArtwork(Track track, int size, CancellationToken token)
		{
			// Returns null without a request when there is no track or it has no default artwork.
			if (track == null || !track.HasDefaultArtwork)
			{
				return null;
			}

			var imageUrlTemplate = track.DefaultImageUrlString;

			logger.Debug("Downloading track artwork for {0} from {1}",
				track.DisplayArtist + " - " + track.DisplayTitle,
				imageUrlTemplate);

			byte[] trackArtwork =
				await app.Api.GetProportionallyScaledImage(imageUrlTemplate, size, token);

			logger.Info("Track artwork downloaded for {0} from {1}",
				track.DisplayArtist + " - " + track.DisplayTitle,
				imageUrlTemplate);

			return trackArtwork;
		}

		public string GetCurrentChannelUrl()
		{
            // The first non-null image wins: track, then show, then playlist, then channel. The
            // playlist uses its default image URL, while the others use the label-less one.
            return GetTrackScaledImageUrl(PlayingTrack) ??
                   GetShowScaledImageUrl(CurrentShow) ??
			        GetPlaylistScaledImageUrl(CurrentPlaylist) ??
				        GetChannelScaledImageUrl(CurrentChannel);
		}

		private string GetChannelScaledImageUrl(Channel channel)
		{
			// In playlist mode the channel image is never offered.
			if (Mode == PlayerMode.Playlist)
			{
				return null;
			}

			if (channel == null || !channel.HasDefaultArtwork)
			{
				return null;
			}

			return channel.LabelLessImageUrlString;
		}
        
        string GetTrackScaledImageUrl(Track track)
        {
            if (track == null || !track.HasDefaultArtwork)
            {
                return null;
            }

            return track.LabelLessImageUrlString;
        }

        string GetShowScaledImageUrl(Show show)
        {
            if (show == null || !show.HasDefaultArtwork)
            {
                return null;
            }

            return show.LabelLessImageUrlString;
        }
        
        string GetPlaylistScaledImageUrl(Playlist playlist)
        {
            if (playlist == null || !playlist.HasDefaultArtwork)
            {
                return null;
            }

            return playlist.DefaultImageUrlString;
        }

		public DateTimeOffset GetTrackLastPlayedByOffset(int offset)
		{
			// Indexes trackPlayTimes in its stored order; an offset past the end gives MinValue.
			if (offset >= trackPlayTimes.Count)
			{
				return DateTimeOffset.MinValue;
			}

			return trackPlayTimes[offset].Item2;
		}

		public DateTimeOffset GetTrackLastPlayed(Track track)
		{
			if (track == null)
			{
				return DateTimeOffset.MinValue;
			}

			return GetLatestTrackLastPlayed(track);
		}

		/*
		 * Disposable
		 */
		public void Dispose()
		{
			audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
			app.PropertyChanged -= AppOnPropertyChanged;
			trackVoteManager.PropertyChanged -= TrackVoteManagerOnPropertyChanged;
			trackVoteManager.Voted -= TrackVoteManagerOnVoteChanged;
			trackVoteManager.VoteRemoved -= TrackVoteManagerOnVoteChanged;
			app.AdManager.AudioAdController.PropertyChanged -= AudioAdControllerPropertyChanged;
			app.ListenHistoryManager.RemoteTrackHistoryUpdated -= ListeningHistoryUpdatedFromServer;

			lifecycleCts?.Cancel();
			lifecycleCts?.Dispose();
			lifecycleCts = null;
		}

		public void Follow()
		{
			SetFollowing(true);
		}

		public void Unfollow()
		{
			SetFollowing(false);
		}

		/// <summary>
		/// Follow goes through SetFollowing, which prefers a current playlist. So when both a
		/// playlist and a show are current, this acts on the playlist.
		/// </summary>
		public void FollowCurrentShow()
		{
			if (CurrentShow == null)
			{
				return;
			}
			Follow();
		}

		public void UnfollowCurrentShow()
		{
			if (CurrentShow == null)
			{
				return;
			}
			Unfollow();
		}

		public bool IsCurrentShowFollowed()
		{
			// Following checks a current playlist first, so with both present this reports the
			// playlist's status.
			return CurrentShow != null && Following;
		}

		public void ToggleEventRemindersForCurrentShow(bool? on = null)
		{
			if (CurrentShow == null)
			{
				return;
			}

			// A null argument flips the current subscription state for the show.
			on = on ?? !app.EventReminder.IsSubscribedToShow(CurrentShow);

			if (on.Value)
			{
				logger.Info("Subscribing to show {0}", CurrentShow.Name);
				app.EventReminder.SubscribeToShow(CurrentShow);
			}
			else
			{
				logger.Info("Unsubscribing from show {0}", CurrentShow.Name);
				app.EventReminder.UnsubscribeFromShow(CurrentShow);
			}
		}

		public bool IsReminderEnabledForCurrentShow()
		{
			if (CurrentShow == null)
			{
				return false;
			}

			return app.EventReminder.IsSubscribedToShow(CurrentShow);
		}

		/// <summary>
		/// Acts only in playlist mode with a current playlist: it re-fetches the server history and
		/// announces RecentTracks. RequestPlaylistHistory catches its own exceptions.
		/// </summary>
		public async void ResumePlayer()
		{
			if (CurrentPlaylist == null || Mode != PlayerMode.Playlist)
			{
				return;
			}

			await RequestPlaylistHistory();
			OnPropertyChanged("RecentTracks");
		}

		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged(
			[CallerMemberName] string propertyName = null,
			bool fromUser = false)
		{
			// Sends the subclassed args so handlers can read fromUser. CallerMemberName fills in
			// the property name when this is called from a setter.
			PropertyChanged?.Invoke(
				this, new PlayerViewModelPropertyChangedEventArgs(propertyName, fromUser));
		}

		/// <summary>
		/// Asks for votes on the playing track only. The list is empty when nothing is playing or
		/// the id is 0, but it is still passed along with the current channel and playlist ids.
		/// </summary>
		private void CheckTrackVotes()
		{
			if (app.MemberSession?.Member == null)
			{
				return;
			}

			var tracks = new List<Track>();
			if (PlayingTrack != null && PlayingTrack.Id != 0)
			{
                tracks.Add(PlayingTrack);
			}

			trackVoteManager.RetrieveTrackVotes(tracks, CurrentChannel?.Id, CurrentPlaylist?.Id);
		}

		/// <summary>
		/// A new track resets the flag without raising. On later playback-time ticks, PlayingTrack
		/// is raised once when a length that was null at start becomes known.
		/// </summary>
		private void CheckDuration(bool newTrack = false)
		{
			if (newTrack)
			{
				playingTrackHasDuration = PlayingTrack?.Length != null;
				return;
			}

			if (playingTrackHasDuration)
			{
				return;
			}

			playingTrackHasDuration = PlayingTrack?.Length != null;
			if (playingTrackHasDuration)
			{
				OnPropertyChanged("PlayingTrack");
			}
		}

        /// <summary>
        /// Following is raised right away, before the toggle completes, so the view re-reads the
        /// optimistic state. It is raised again on failure, so the view reverts to the model's
        /// value.
        /// </summary>
        void SetFollowing(bool follow)
		{
			if (null == CurrentPlaylist && null == CurrentShow)
			{
				logger.Warn("SetFollowing called when there is nothing to follow/unfollow");
				return;
			}

			Task.Run(async () =>
			{
				var result = AsyncOperationStatus.Unknown;
				Exception resultException = null;

				if (CurrentPlaylist != null)
				{
					var playlistResult =
						await app.FollowedPlaylistsModel.ToggleFollowing(CurrentPlaylist, follow);

					result = playlistResult.Status;
					resultException = playlistResult.Exception;
				}
				else if (CurrentShow != null)
				{
					var showResult = 
						await app.FollowedShowsModel.ToggleFollowing(CurrentShow, follow);

					result = showResult.Status;
					resultException = showResult.Exception;
				}

				if (result == AsyncOperationStatus.Failure)
				{
					logger.ErrorException("Failed to " + (follow ? "follow" : "unfollow") + " content.", resultException);
					OnPropertyChanged("Following");
					return;
				}
			});

			OnPropertyChanged("Following");
		}

		private Task StartAddTrackToTrackHistory()
		{
			// Each call gets its own completion source. The returned task finishes only after a
			// history run that started after this call enqueued.
			var now = new TaskCompletionSource<bool>();
			trackHistoryTaskQueue.Enqueue(now);

			lock (trackHistoryLock)
			{
				if (currentTrackHistoryTask != null)
				{
					return now.Task;
				}

				// Set before the worker starts, so a caller in between sees that it is busy.
				currentTrackHistoryTask = now;
				Task.Run(async () =>
				{
					while (true)
					{
						// When the queue is empty, TryDequeue writes null to its out field, which
						// is how currentTrackHistoryTask is cleared before the worker exits.
						lock (trackHistoryLock)
						{
							// currentTrackHistoryTask is assigned under the lock, so a new caller
							// sees that the worker is busy; it is cleared only here, with the queue
							// found empty, as the worker leaves.
							if (!trackHistoryTaskQueue.TryDequeue(out currentTrackHistoryTask))
								break;
						}

						// This semaphore is static, so runs from every instance are serialized.
						// Release is reached on every path because exceptions from the run are
						// caught above it.
						await trackHistoryRuns.WaitAsync();
						logger.Info("Invoking AddTrackToTrackHistory");
						try
						{
							await AddTrackToTrackHistory();
						}
						catch (Exception e)
						{
							logger.ErrorException("AddTrackToTrackHistory failed.", e);
						}
						logger.Info("AddTrackToTrackHistory finished.");
						trackHistoryRuns.Release();
						// Completes only this entry's task, also when the run threw. Callers that
						// queued later wait for their own run, so they see a history that includes
						// their track.
						currentTrackHistoryTask.SetResult(true);
					}
				});
			}

			return now.Task;
		}

		private async Task AddTrackToTrackHistory()
		{
			// An empty list is first seeded from local channel history in radio mode, or from the
			// playlist API in playlist mode. A null list is not seeded.
			if (recentTracks?.Count == 0)
			{
				if (CurrentChannel != null && Mode == PlayerMode.Radio)
				{
					List<TrackMetadata> channelHistory =
						app.ListenHistoryManager.GetChannelHistory(CurrentChannel);

					FillRecentTracks(channelHistory);
				}
				else if (CurrentPlaylist != null && Mode == PlayerMode.Playlist)
				{
					await RequestPlaylistHistory();
				}
			}

			// Even with no playing track, listeners are told that RecentTracks may have been
			// seeded.
			if (PlayingTrack == null)
			{
				OnPropertyChanged("RecentTracks");
				return;
			}

			var tracked = DateTimeOffset.Now;

			// Records the current time as the track's latest play, so the RecentTracks getter
			// keeps it.
			UpdateLatestTrackIdLastPlayed(PlayingTrack.Id, tracked);

			var recentTracksCopy = new List<Track>(recentTracks);

			// In Track or ShowEpisode mode the list holds only the playing track.
			if (Mode != PlayerMode.Radio && Mode != PlayerMode.Playlist)
			{
				recentTracksCopy.Clear();
			}

			// The selection follows the new track unless the user picked an older track still in
			// the list. For example, with [A, B, C] and B selected it stays on B, but with C
			// selected it moves to the newly playing D.
			bool isSelectedTrackLatest = SelectedTrack == null ||
				recentTracksCopy.LastOrDefault()?.Id == SelectedTrack.Id ||
				recentTracksCopy.All((t) => t.Id != SelectedTrack.Id);

			// Only radio-context tracks on a channel in radio mode are written to local channel
			// history.
			if (CurrentChannel != null && Mode == PlayerMode.Radio &&
				(PlayingTrack as TrackWithContext)?.Context == BaseAudioPlayer.PlayerContext.Radio)
			{
				app.ListenHistoryManager.AddTrackToLocalChannelHistory(
					CurrentChannel,
					PlayingTrack.ConvertToTrackMetadata(tracked));
			}

			// Uses Track.Equals, so a replayed track moves to the end instead of appearing twice.
			recentTracksCopy.RemoveAll(track => track.Equals(PlayingTrack));
			recentTracksCopy.Add(PlayingTrack);

			// Each track dropped from the front also drops the oldest play-time entry. For
			// example, 13 entries become 12 by removing the first of each list.
			while (recentTracksCopy.Count > 12)
			{
				recentTracksCopy.RemoveAt(0);
				trackPlayTimes.RemoveAt(0);
			}

			RecentTracks = recentTracksCopy;

			if (isSelectedTrackLatest)
			{
				SelectedTrack = PlayingTrack;
			}
		}

		private async Task RequestPlaylistHistory()
		{
			try
			{
				var playlistHistory = await app.Api.GetListeningHistoryForPlaylist(
					CurrentPlaylist.Id, lifecycleCts.Token);

				// The list is cleared only after the response arrives, so a failed or cancelled
				// request leaves the existing history in place.
				recentTracks.Clear();

				FillRecentTracks(playlistHistory);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				logger.ErrorException("Failed to get playlist listening history.", ex);
			}
		}

		private void ClearTrackHistoryUponChannelChange()
		{
			// A null channel or the same channel id keeps the history as it is.
			if (audioPlayer.CurrentChannel == null || audioPlayer.CurrentChannel.Id == trackHistoryChannelId)
			{
				return;
			}

			trackHistoryChannelId = audioPlayer.CurrentChannel.Id;
			recentTracks.Clear();
			trackPlayTimes.Clear();
			// The list is now empty, so this passes null, and the setter's fallback selects the
			// playing track because a channel is current.
			SelectedTrack = RecentTracks.LastOrDefault();
			OnPropertyChanged("RecentTracks");
		}

		private void ClearTrackHistoryUponPlaylistChange()
		{
			if (audioPlayer.CurrentPlaylist == null || audioPlayer.CurrentPlaylist.Id == trackHistoryPlaylistId)
			{
				return;
			}

			trackHistoryPlaylistId = audioPlayer.CurrentPlaylist.Id;
			recentTracks.Clear();
			trackPlayTimes.Clear();
			SelectedTrack = RecentTracks.LastOrDefault();
			OnPropertyChanged("RecentTracks");
		}

		/// <summary>
		/// The history is kept only when the old and new contexts are both Radio or both Playlist.
		/// Radio to Playlist clears it, and so do Show to Show and Track to Track.
		/// </summary>
		private void ClearTrackHistoryIfContextChanged()
		{
			if (PlayingTrack == null)
			{
				return;
			}

			// This local shadows the field of the same name; the field is reached through this.
			var trackPlayerContext = (PlayingTrack as TrackWithContext)?.Context ??
			                         BaseAudioPlayer.PlayerContext.Radio;

			bool isPreviousContextRadioOrPlaylist =
				this.trackPlayerContext == BaseAudioPlayer.PlayerContext.Radio ||
				this.trackPlayerContext == BaseAudioPlayer.PlayerContext.Playlist;

			bool isNewContextRadioOrPlaylist = 
				trackPlayerContext == BaseAudioPlayer.PlayerContext.Radio ||
				trackPlayerContext == BaseAudioPlayer.PlayerContext.Playlist;

			if (!isPreviousContextRadioOrPlaylist ||
			    !isNewContextRadioOrPlaylist ||
			    trackPlayerContext != this.trackPlayerContext)
			{
				recentTracks.Clear();
				trackPlayTimes.Clear();
				OnPropertyChanged("RecentTracks");
			}

			this.trackPlayerContext = (PlayingTrack as TrackWithContext)?.Context ?? BaseAudioPlayer.PlayerContext.Radio;
		}

		/// <summary>
		/// Appends entries straight to recentTracks without raising. Items with no track id are
		/// logged and skipped, and so is any item that repeats the last track in the list. For
		/// example, ids [5, 5, 7] on an empty list add 5 and 7.
		/// </summary>
		private void FillRecentTracks(List<TrackMetadata> channelHistory)
		{
			if (channelHistory == null || channelHistory.Count == 0)
			{
				return;
			}

			List<Track> tracks = new List<Track>();

			foreach (var item in channelHistory)
			{
				if (item.TrackId != null)
				{
					long? prevTrackId = recentTracks?.LastOrDefault()?.Id;
					long? currentTrackId = item.TrackId;

					if (prevTrackId != currentTrackId) {
						long trackId = item.TrackId.Value;

						var track = item.ConvertToTrackWithContext(BaseAudioPlayer.PlayerContext.Radio);
						recentTracks.Add(track);

						UpdateLatestTrackIdLastPlayed(trackId, item.StartedAt);

						tracks.Add(track);
					}
				}
				else
				{
					logger.Error("Tried adding to track history, but track does not have an ID.");
				}
			}

			// In playlist mode the channel id is left out of the vote request.
			long? channelId = Mode != PlayerMode.Playlist ? CurrentChannel?.Id : null;
			trackVoteManager.RetrieveTrackVotes(tracks, channelId, CurrentPlaylist?.Id);
		}

		private async Task UpdatePlayerMode()
		{
			PlayerMode priorMode = Mode;
			// A change into Radio or Playlist clears both lists, awaits a fresh history run, and
			// selects the newest track. Show clears without notifying. Any unknown context falls
			// back to Radio without clearing.
			switch (audioPlayer.Context)
			{
				case BaseAudioPlayer.PlayerContext.Radio:
					Mode = PlayerMode.Radio;

					if (priorMode != Mode)
					{
						recentTracks.Clear();
						trackPlayTimes.Clear();

						await StartAddTrackToTrackHistory();

						SelectedTrack = RecentTracks.LastOrDefault();
						OnPropertyChanged("RecentTracks");
					}

					break;

				case BaseAudioPlayer.PlayerContext.Playlist:
					Mode = PlayerMode.Playlist;

					if (priorMode != Mode)
					{
						recentTracks.Clear();
						trackPlayTimes.Clear();

						await StartAddTrackToTrackHistory();

						SelectedTrack = RecentTracks.LastOrDefault();
						OnPropertyChanged("RecentTracks");
					}

					break;

				case BaseAudioPlayer.PlayerContext.Show:
					Mode = PlayerMode.ShowEpisode;

					if (priorMode != Mode)
					{
						recentTracks.Clear();
						trackPlayTimes.Clear();
					}

					break;

				case BaseAudioPlayer.PlayerContext.Track:
					// With an event, the mode becomes ShowEpisode and the history is cleared,
					// unless the mode is already ShowEpisode. Without an event, the mode becomes
					// Track, and the history is cleared only when arriving from another mode.
					bool isShowEpisode = audioPlayer.CurrentEvent != null;

					if (!isShowEpisode || Mode != PlayerMode.ShowEpisode)
					{
						if (isShowEpisode || Mode != PlayerMode.Track)
						{
							recentTracks.Clear();
							trackPlayTimes.Clear();
							OnPropertyChanged("RecentTracks");
						}

						Mode = isShowEpisode ? PlayerMode.ShowEpisode : PlayerMode.Track;
					}
					break;

				default :
					Mode = PlayerMode.Radio;
					break;
			}
		}

		private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "MemberSession":
					OnPropertyChanged("CanVote");
					OnPropertyChanged("Upvoted");
					OnPropertyChanged("Downvoted");
					break;
				case "FavoriteChannels":
					OnPropertyChanged("ChannelIsFavorite");
					break;
				case "IsOffline":
					OnPropertyChanged("SpecialState");
					OnPropertyChanged("RelevantPlayerInfo");
					break;
			}
		}
		
		private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Keeps CurrentPlaybackTime changes out of the debug log.
			if (args.PropertyName != "CurrentPlaybackTime")
			{
				logger.Debug("AudioPlayerPropertyChanged: " + args.PropertyName);
			}

			switch (args.PropertyName)
			{
				case "State":
					OnPropertyChanged("State");
					OnPropertyChanged("SpecialState");
					OnPropertyChanged("RelevantPlayerInfo");
					break;

				case "CurrentPlaybackDeviceType":
					OnPropertyChanged("IsCasting");
					OnPropertyChanged("DeviceName");
					OnPropertyChanged("SpecialState");
					OnPropertyChanged("RelevantPlayerInfo");
					break;

				case "CurrentChannel":
					// History is cleared before the vote check, so the check and the selection
					// reflect the new channel.
					ClearTrackHistoryUponChannelChange();
					CheckTrackVotes();
					OnPropertyChanged("CurrentChannel");
					OnPropertyChanged("CanVote");
					OnPropertyChanged("ChannelIsFavorite");
					OnPropertyChanged("ScheduledEventPlaying");
					OnPropertyChanged("CurrentEvent");
					OnPropertyChanged("CurrentShow");
					break;

				case "CurrentPlaylist":
					ClearTrackHistoryUponPlaylistChange();
					CheckTrackVotes();
					Task.Run(async () =>
					{
						await UpdatePlayerMode();
					});
					OnPropertyChanged("CurrentPlaylist");
					OnPropertyChanged("CanFollow");
					OnPropertyChanged("Following");
					break;
			
				case "CurrentShow":
					Task.Run(async () =>
					{
						await UpdatePlayerMode();
					});
					OnPropertyChanged("CurrentEvent");
					OnPropertyChanged("CurrentShow");
					OnPropertyChanged("CanFollow");
					OnPropertyChanged("Following");
					break;

				case "Track":
					// The context check clears the history synchronously before the queued history
					// run. A track from a new context therefore starts a fresh list instead of
					// joining the old one.
					ClearTrackHistoryIfContextChanged();
					OnPropertyChanged("PlayingTrack");
					OnPropertyChanged("CanVote");
					OnPropertyChanged("Upvoted");
					OnPropertyChanged("Downvoted");
					OnPropertyChanged("ScheduledEventPlaying");
					Task.Run(async () =>
					{
						await StartAddTrackToTrackHistory();
					});
					CheckTrackVotes();
					CheckDuration(newTrack: true);
					break;

				case "CanPause":
					OnPropertyChanged("CanPause");
					break;

				case "TrackImage":
					OnPropertyChanged("MostRecentTrackImage");
					break;

				case "CurrentPlaybackTime":
					OnPropertyChanged("CurrentPlaybackTime");
					OnPropertyChanged("SleepIn");
					OnPropertyChanged("SleepTimerActive");
					CheckDuration();
					break;

				case "StopAt":
					OnPropertyChanged("SleepIn");
					OnPropertyChanged("SleepTimerActive");
					break;

				case "CurrentEvent":
					OnPropertyChanged("CurrentEvent");
					OnPropertyChanged("ScheduledEventPlaying");
					break;

				case "Context":
					Task.Run(async () =>
					{
						await UpdatePlayerMode();
					});
					OnPropertyChanged("ScheduledEventPlaying");
					break;				

				case "IsSkippingEnabled":
					OnPropertyChanged("SkipButtonHidden");
					break;

				case "CanSkip":
					// CanSkip changes are forwarded only while skipping is enabled.
					if (audioPlayer.IsSkippingEnabled)
					{
						OnPropertyChanged("CanSkip");
					}
					break;
			}
		}

		private void AdManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "AnyAudioAdPlaying":
					OnPropertyChanged("AudioAdInProgress");
					OnPropertyChanged("CanVote");
					OnPropertyChanged("SpecialState");
					OnPropertyChanged("RelevantPlayerInfo");
					break;
			}
		}

		private void TrackVoteManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "RecentVotes":
					OnPropertyChanged("Upvoted");
					OnPropertyChanged("Downvoted");
					break;
			}
		}

		private void TrackVoteManagerOnVoteChanged(object sender, TrackVoteManager.TrackVoteEventArgs args)
		{
			// RecentTracks returns a new list but the same Track instances, so the up-vote count
			// lands on the stored track. Only the newest matching entry from the last day is
			// updated.
			Track track =  RecentTracks.LastOrDefault(t => t.Id == args.TrackId);
			if (track != null)
			{
				track.Votes.Up = args.TrackVote.Track.Votes.Up;
			}
		}

		private void AudioAdControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "AudioAdPlaying":
					OnPropertyChanged("State");
					break;

				case "CurrentPlaybackTime":
					OnPropertyChanged("CurrentPlaybackTime");
					break;

				case "Duration":
					OnPropertyChanged("Duration");
					break;
			}
		}

        private void ListeningHistoryUpdatedFromServer(object sender, ListenHistoryManager.ListenHistoryArgs args)
        {
			logger.Info($"Listening history updated from server. Channel Id: {args.ChannelId}, Mode: {Mode}, CurrentChannel.Id: {CurrentChannel?.Id.ToString() ?? "[null]"}");

	        // The event is ignored unless the player is in radio mode on the updated channel.
	        if (CurrentChannel?.Id != args.ChannelId || Mode != PlayerMode.Radio)
	        {
		        return;
	        }

			// Both lists are emptied so the next history run reseeds from the updated channel
			// history.
			recentTracks.Clear();
			trackPlayTimes.Clear();

			Task.Run(async () =>
			{
				await StartAddTrackToTrackHistory();
			});
        }

		/// <summary>
		/// An existing id keeps its position and only its time is replaced. For example, [(5, t1),
		/// (7, t2)] updated for 5 at t3 becomes [(5, t3), (7, t2)]; an unknown id is appended.
		/// </summary>
		private void UpdateLatestTrackIdLastPlayed(long trackId, DateTimeOffset dateTimeOffset)
		{
			int index = trackPlayTimes.FindLastIndex(p => p.Item1 == trackId);
			if (index > -1)
			{
				trackPlayTimes[index] = new Tuple<long, DateTimeOffset>(trackId, dateTimeOffset);
				return;
			}

			AddLatestTrackIdLastPlayed(trackId, dateTimeOffset);
		}

		private void AddLatestTrackIdLastPlayed(long trackId, DateTimeOffset dateTimeOffset)
		{
			trackPlayTimes.Add(new Tuple<long, DateTimeOffset>(
				trackId, dateTimeOffset));
		}

		private DateTimeOffset GetLatestTrackLastPlayed(Track track)
		{
			Tuple<long, DateTimeOffset> result = trackPlayTimes.LastOrDefault(p => p.Item1 == track.Id);

			// A track with no entry gets MinValue, which the RecentTracks getter treats as older
			// than a day.
			return (result == null) ? DateTimeOffset.MinValue : result.Item2;
		}

		public enum PlayerMode
		{
			Radio,
			ShowEpisode,
			Track,
			Playlist
		}
	}
}
