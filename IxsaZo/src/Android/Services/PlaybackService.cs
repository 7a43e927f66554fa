/*
 * Keeps Android's media session, a foreground media notification, the home-screen widgets and a
 * media browser tree in step with the app's audio player. Property changes from the player
 * background view model, the app, the cast helper and the Bluetooth manager drive update methods
 * that write into two shared builders for session metadata and playback state, mostly through
 * actions posted to the main thread. Intents from the notification, the media button receiver and
 * widget setup arrive in OnStartCommand and become play, pause, skip, exit or foreground changes.
 * Notification rebuilds are serialized by lock-guarded flags, with at most one pending rerun.
 * Audio focus drives a four-value state, and Wi-Fi and CPU locks are taken when focus is granted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using IxsaZo.Android.Activities;
using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Android.Playback;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.ViewModels;
using IxsaZo.Android.Widgets;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using LogManager = IxsaZo.Logging.LogManager;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using MediaStyle = Android.Support.V4.Media.App.NotificationCompat.MediaStyle;
using Channel = IxsaZo.Api.IxsaZoAPI.Channel;
using Track = IxsaZo.Api.IxsaZoAPI.Track;

namespace IxsaZo.Android.Services
{
	/// <summary>
	/// The filter lists the media browser bind action, so browser clients such as Android Auto can
	/// find the service, plus the transport and dismissal actions handled in OnStartCommand.
	/// </summary>
	[Service(Icon = "@drawable/icon")]
	[IntentFilter(new[]
	{
		"android.media.browse.MediaBrowserService",
		ActionPlay,
		ActionPause,
		ActionStop,
		ActionTogglePlayback,
		ActionPrevious,
		ActionNext,
		ActionRestart,
		ActionNotificationDismissed,
	})]
	[UsedImplicitly]
	public sealed class PlaybackService
		: MediaBrowserServiceCompat, INotifyPropertyChanged, AudioManager.IOnAudioFocusChangeListener
	{
		// Raised only from the Focus setter, so subscribers hear about audio focus changes and
		// nothing else.
		public event PropertyChangedEventHandler PropertyChanged;

		// NoFocusTransient is set on a transient loss and keeps the notification ongoing, and so
		// in the foreground, until the timeout in HangOntoForegroundWhilstTransientButNotForever
		// ends; NoFocusCanDuck only records a duck request.
		public enum AudioFocusState
		{
			NoFocus,
			NoFocusTransient,
			NoFocusCanDuck,
			Focused,
		}

		public AudioFocusState Focus
		{
			get { return audioFocus; }
			set
			{
				// The equality guard stops repeated assignments of the same state from raising
				// duplicate events.
				if (audioFocus == value) return;

				audioFocus = value;
				OnPropertyChanged();
			}
		}

		// Returned from OnBind to in-process clients; OnCreate fills PlaybackService so a bound
		// client can reach this instance.
		public class Binder : global::Android.OS.Binder
		{
			public PlaybackService PlaybackService { get; internal set; }
		}

		private Application AndroidApp
		{
			// The cast gives the app-specific Application type, which supplies App,
			// BluetoothPlaybackManager, BitmapCache and the interstitial dispatcher used below.
			get { return (Application)base.Application; }
		}

		private IxsaZoApplication App
		{
			get { return AndroidApp.App; }
		}

		private AudioPlayer AudioPlayer
		{
			get { return App.AudioPlayer; }
		}

		private GoogleCaster GoogleCaster
		{
			// The 'as' cast yields null when the player holds no caster of this type, so every use
			// below null-checks it.
			get { return AudioPlayer.GoogleCaster as GoogleCaster; }
		}

		private BluetoothPlaybackManager BluetoothPlaybackManager
		{
			get { return AndroidApp.BluetoothPlaybackManager; }
		}

		// RelevantPlayerInfo takes priority over any special-state text. In the buffering state,
		// the loading text appears only in radio mode with a current channel; otherwise the line
		// is empty.
		private string NotificationContent
		{
			get
			{
				if (playbackViewModel.RelevantPlayerInfo != null)
					return playbackViewModel.RelevantPlayerInfo;

				switch (playbackViewModel.SpecialState)
				{
					case PlayerBackgroundViewModel.SpecialStates.Advertisement:
						return Resources.GetString(Resource.String.adPlayingOnNetwork, Config.Instance.NetworkName);
					case PlayerBackgroundViewModel.SpecialStates.Buffering:
						if (playbackViewModel.CurrentChannel == null || !playbackViewModel.IsRadioMode)
							return string.Empty;
						return Resources.GetString(Resource.String.text_loading);
					case PlayerBackgroundViewModel.SpecialStates.Offline:
						return Resources.GetString(Resource.String.offlineMode);
					case PlayerBackgroundViewModel.SpecialStates.RemoteDevice:
						return Resources.GetString(
							AudioPlayer.IsPlaying ? Resource.String.playingOnDevice : Resource.String.connectedToDevice,
							playbackViewModel.DeviceName);
					default:
						return string.Empty;
				}
			}
		}

		#region Playlist image updates

		// Loaded lazily. While the cache is empty, a read in playlist mode starts a background
		// download and returns null; once the download finishes, the setter stores the bitmap and
		// triggers a rebuild that reads the cached value. CurrentPlaylist changes reset it to
		// null.
		Bitmap CurrentPlaylistImg
		{
			get
			{
				if (!playbackViewModel.IsPlaylistMode) return null;
				if (playbackViewModel.CurrentPlaylist == null) return null;
				if (currentPlaylistImg != null) return currentPlaylistImg;

				Task.Run(async () =>
				{
					// With no sized image URI nothing is downloaded, and the property keeps
					// returning null.
					var uriString = playbackViewModel.CurrentPlaylist.GetSizedImageUri(mediaSessionArtSize)?.AbsoluteUri;
					if (uriString == null)
						return;

					logger.Debug("Loading playlist image bitmap.");
					var bitmap = await LoadBitmap(uriString);
					logger.Debug("Loaded playlist art bitmap; assigning.");
					// The assignment runs on a thread-pool thread, so the setter and its
					// notification request run there as well.
					CurrentPlaylistImg = bitmap;
				});
				return null;
			}
			set
			{
				// Assigning the bitmap already held, or null twice, returns early without a
				// rebuild.
				if (Equals(currentPlaylistImg, value)) return;

				currentPlaylistImg = value;
				logger.Debug(
					"CurrentPlaylistImg.set: mode: {0}, currentPlaylistImg: {1}",
					playbackViewModel.Mode,
					currentPlaylistImg?.ToString() ?? "[null]");

				// For playlists, we rely on setting the medium-size playlist art image once we get it
				if (playbackViewModel.IsPlaylistMode && currentPlaylistImg != null)
				{
					logger.Debug("Updating notification because we now have playlist art.");
					// A pure artwork refresh does not ask for foreground promotion;
					// UpdateNotificationAsync decides foreground from the ongoing state alone.
					StartUpdateNotification(forceForeground: false);
				}
			}
		}

		#endregion

		#region Service stuff
		// Request code of the media-button restart PendingIntent; the dismissal PendingIntent uses
		// code 2 and a different action, so the two stay distinct.
		public const int IntentRequestCode = 1;
		public const string ActionPlay = ActionPrefix + "PLAY";
		public const string ActionStop = ActionPrefix + "STOP";
		public const string ActionPause = ActionPrefix + "PAUSE";
		public const string ActionTogglePlayback = ActionPrefix + "TOGGLE_PLAYBACK";
		public const string ActionPrevious = ActionPrefix + "PREVIOUS";
		public const string ActionNext = ActionPrefix + "NEXT";
		public const string ActionRestart = ActionPrefix + "RESTART";
		public const string ActionNotificationDismissed = ActionPrefix + "NOTIFICATION_DISMISSED";

		public const string ActionSetupWidget = ActionPrefix + "SETUP_WIDGET";

		public const string ActionPlaybackProgressChanged = ActionPrefix + "PLAYBACK_PROGRESS_CHANGED";
		public const string ActionPlaybackStateChanged = ActionPrefix + "PLAYBACK_STATE_CHANGED";
		public const string ActionPlaybackCurrentChannelChanged = ActionPrefix + "PLAYBACK_CURRENT_CHANNEL_CHANGED";
		public const string ActionPlaybackCurrentTrackChanged = ActionPrefix + "PLAYBACK_CURRENT_TRACK_CHANGED";
		public const string ActionTrackImageChanged = ActionPrefix + "PLAYBACK_TRACK_IMAGE_CHANGED";

		public const string ActionExit = ActionPrefix + "EXIT";

		public const float MaximumSecondsToBufferIntoAudioTrack = 5;
		public const float DuckingVolume = 0.1f;
		private const string ActionPrefix = "com.ixsaZo.PlaybackService.";
		// Keys and values sent in OnGetRoot: the browsable folders are shown as a list, and the
		// playable channels as a grid.
		public const string ContentStyleSupported = "android.media.browse.CONTENT_STYLE_SUPPORTED";
		public const string ContentStylePlayableHint = "android.media.browse.CONTENT_STYLE_PLAYABLE_HINT";
		public const string ContentStyleBrowsableHint = "android.media.browse.CONTENT_STYLE_BROWSABLE_HINT";
		public const int ContentStyleListItemHintValue = 1;
		public const int ContentStyleGridItemHintValue = 2;
		// Set to 1 in UpdateSpecialState so media session clients can tell that an advertisement
		// is playing.
		public const string ExtraMetadataAdvertisementKey = "android.media.metadata.ADVERTISEMENT";
		// Bundle key that carries the ChannelListContext, as an int, on each channel media item;
		// ExtractChannelListContext reads it back.
		public const string MediaItemChannelListContextKey = "PlaybackService.MediaItemChannelListContextKey";

		// MediaBrowser constants
		private const string BrowserRootId = "PlaybackService.MediaBrowserRootId";
		// Media IDs of the three browsable root folders; OnLoadChildren chooses which list to send
		// by matching on them.
		private const string PopularChannelsMediaId = "PlaybackService.PopularChannelsMediaId";
		private const string AllChannelsMediaId = "PlaybackService.AllChannelsMediaId";
		private const string FavoriteChannelsMediaId = "PlaybackService.FavoriteChannelsMediaId";

		// BitmapCache key under which the splash-art placeholder is stored, so it is decoded only
		// once.
		private const string PlaceholderArtCacheKey = "PlaybackService.PlaceholderArt";
		// How long a transient focus loss keeps the notification ongoing before Focus drops to
		// NoFocus.
		private const int TransientForegroundTimeoutMinutes = 2;

		private const string NotificationChannelId = "PlaybackService.NotificationChannelId";
		// Converted to pixels in OnCreate; for example, density 3.0 gives 960 px for artwork
		// requests.
		private const int MediaSessionMaxArtSizeDp = 320;
		// The same ID goes to StartForeground, Notify and Cancel, so they all act on one
		// notification.
		private const int NotificationId = 1;

		private readonly Logger logger = LogManager.GetLogger(nameof(PlaybackService));
		private readonly Binder binder = new Binder();
		private readonly ConcurrentExclusiveSchedulerPair scheduler = new ConcurrentExclusiveSchedulerPair();
		// Both builders are shared by every update method. Keys persist between builds, so a value
		// written for one track stays until it is overwritten.
		private readonly MediaMetadataCompat.Builder mediaMetadataBuilder = new MediaMetadataCompat.Builder();
		private readonly PlaybackStateCompat.Builder playbackStateBuilder = new PlaybackStateCompat.Builder();
		// Guards the three queuing flags below, and the post or clear of the notification field.
		private object notificationQueuingLock = new object();
		// Lets UpdateNotificationAsync build a notification while the player is idle; the first
		// update allowed through clears it.
		private bool settingUpWidget;
		private AudioFocusState audioFocus;
		// At most one update runs and at most one rerun waits. A later request overwrites
		// notificationForceForegroundNext, so the last caller's flag wins.
		private bool runningNotificationUpdate = false;
		private bool runNotificationUpdateAgain = false;
		private bool notificationForceForegroundNext = false;
		private int mediaSessionArtSize;
		// The last large icon. It is reused when CreateNotification is told not to load a new
		// image.
		private Bitmap currentLargeNotificationImg;
		private Bitmap currentPlaylistImg;
		private MediaSessionCompat mediaSession;
		// Set by the channel, image and duration updates; UpdateTrackImage does nothing until it
		// is non-null.
		private MediaMetadataCompat currentMediaMetadata;
		private AudioManager audioManager;
		private NotificationManager notificationManager;
		private Notification notification;
		private WifiManager.WifiLock wifiLock;
		private PowerManager.WakeLock wakeLock;
		// Cancels the pending transient-loss timeout; it is replaced on each transient loss and
		// cancelled on gain, on permanent loss and on duck loss.
		private CancellationTokenSource transientAudioFocusCts;
		// Whether playback was running when transient focus loss hit; on regaining focus, playback
		// resumes only if this is true.
		private bool playingAtTransientLoss;
		private PlayerBackgroundViewModel playbackViewModel;
		private Action currentNotificationUpdateAction;
		private Handler mainThreadHandler;

		public PlaybackService()
		{
		}


		// The order matters: the binder and main-thread handler come first, then the view model
		// and event subscriptions, system services, locks and a posted media session setup, and
		// finally an initial state push and notification request.
		public override void OnCreate()
		{
			base.OnCreate();
			logger.Info("Creating service.");
			binder.PlaybackService = this;
			// RunOnMainThread posts through this handler, so it must exist before any update
			// method runs.
			mainThreadHandler = new Handler(ApplicationContext.MainLooper);

			playbackViewModel = new PlayerBackgroundViewModel(App);
			playbackViewModel.PropertyChanged += PlayerViewModelOnPropertyChanged;

			App.PropertyChanged += AppOnPropertyChanged;
			if (GoogleCaster != null)
				GoogleCaster.PropertyChanged += GoogleCasterOnPropertyChanged;

			BluetoothPlaybackManager.ShouldInterruptPlayback += BluetoothPlaybackManagerOnShouldInterruptPlayback;
			BluetoothPlaybackManager.ShouldRestartPlayback += BluetoothPlaybackManagerOnShouldRestartPlayback;

			// Scales the dp limit by screen density; the result is truncated to whole pixels.
			mediaSessionArtSize = (int)(Resources.DisplayMetrics.Density * MediaSessionMaxArtSizeDp);

			notificationManager = NotificationManager.FromContext(this);
			CreateNotificationChannel();
			audioManager = (AudioManager)GetSystemService(AudioService);

			// Created here but only acquired in RequestAudioFocus, and released by ReleaseLocks.
			wifiLock = ((WifiManager)GetSystemService(WifiService)).CreateWifiLock(WifiMode.FullHighPerf, "streamingWifiLock");
			wakeLock = ((PowerManager)GetSystemService(PowerService)).NewWakeLock(WakeLockFlags.Partial, "streamingCpuLock");

			// The session is created in a posted action, so UpdateState below can run before it
			// exists; in that case it skips the session part and only handles locks and Bluetooth.
			RunOnMainThread(() =>
			{
				mediaSession = new MediaSessionCompat(ApplicationContext, nameof(PlaybackService));
				mediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);
				// The full action set is advertised at first; UpdateState later narrows it to
				// match the player state.
				var initialStateBuilder = playbackStateBuilder
					.SetActions(PlaybackStateCompat.ActionSkipToNext |
						PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionPlay |
						PlaybackStateCompat.ActionPause | PlaybackStateCompat.ActionPlayPause |
						PlaybackStateCompat.ActionStop | PlaybackStateCompat.ActionPlayFromSearch);
				var initialState = initialStateBuilder.Build();
				mediaSession.SetPlaybackState(initialState);
				mediaSession.SetCallback(new MusicIntentReceiver.MediaSessionCallback());

				// Publishing the token makes the session visible to browser clients;
				// CreateNotification's MediaStyle uses the same token.
				SessionToken = mediaSession.SessionToken;

				// When already casting, the cast route gets the session now; otherwise
				// GoogleCasterOnPropertyChanged attaches it once casting is ready.
				if (AudioPlayer.CurrentPlaybackDeviceType == BaseAudioPlayer.PlaybackDeviceType.Googlecast)
					GoogleCaster?.MediaRouter.SetMediaSessionCompat(mediaSession);

				// Media button presses with no active session come back as a restart intent to
				// this service, which OnStartCommand turns into activating the session or resuming
				// playback.
				var mediaButtonIntent = new Intent(ApplicationContext, GetType());
				mediaButtonIntent.SetAction(ActionRestart);
				var pendingIntentFlags = PendingIntentFlags.UpdateCurrent;
				var mediaButtonPendingIntent = PendingIntent.GetService(ApplicationContext, IntentRequestCode, mediaButtonIntent, pendingIntentFlags);
				mediaSession.SetMediaButtonReceiver(mediaButtonPendingIntent);
			});

			UpdateState();
			// Even with forceForeground set, UpdateNotificationAsync shows nothing if the player
			// is idle, no notification exists and no widget setup is pending.
			StartUpdateNotification(forceForeground: true);
		}

		public override IBinder OnBind(Intent intent)
		{
			// Browser clients get MediaBrowserServiceCompat's own binder; any other intent,
			// including a null one, gets the local Binder.
			logger.Debug($"OnBind: Called with intent action [{intent?.Action}].");

			if ("android.media.browse.MediaBrowserService".Equals(intent?.Action))
			{
				logger.Debug("OnBind: Binding for Android Auto.");
				return base.OnBind(intent);
			}

			return binder;
		}

		public override BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints)
		{
			// Every caller receives the same root, whatever its package or uid, with the
			// content-style hints in its extras.
			logger.Debug($"OnGetRoot: Returning new browser root with id [{BrowserRootId}].");
			var extras = new Bundle();
			extras.PutBoolean(ContentStyleSupported, true);
			extras.PutInt(ContentStyleBrowsableHint, ContentStyleListItemHintValue);
			extras.PutInt(ContentStylePlayableHint, ContentStyleGridItemHintValue);
			return new BrowserRoot(BrowserRootId, extras);
		}

#pragma warning disable 612
		public override void OnLoadChildren(string parentId, Result result)
#pragma warning restore 612
		{
			// While logged out, the session shows an authentication error and every folder is
			// empty; UpdatePlaybackMemberSession restores the actions after login.
			if (playbackViewModel.SpecialState == PlayerBackgroundViewModel.SpecialStates.NotLoggedIn)
			{
				RunOnMainThread(() =>
				{
					// This state stays in playbackStateBuilder, and is sent with later session
					// updates, until the next SetState call.
					var specialStateBuilder = playbackStateBuilder
					.SetState(PlaybackStateCompat.StateError, 0L, 0.0f)
						.SetErrorMessage(PlaybackStateCompat.ErrorCodeAuthenticationExpired, GetString(Resource.String.combinedErrorPleaseSignInAndroid));

					mediaSession.SetMetadata(mediaMetadataBuilder.Build());
					mediaSession.SetPlaybackState(specialStateBuilder.Build());
				});
				logger.Debug("OnLoadChildren: No member session, send empty result. Parent: " + parentId);
				result.SendResult(new JavaList<MediaBrowserCompat.MediaItem>());
				return;
			}

			switch (parentId)
			{
				case BrowserRootId:
					{
						logger.Debug($"OnLoadChildren: Building top level items.");
						result.SendResult(GetRootMediaItemList());
						break;
					}
				case PopularChannelsMediaId:
					{
						logger.Debug($"OnLoadChildren: Load popular channels list.");

						// The popular list is found by the filter key "popular"; missing filters,
						// or no such key, give null, and that null goes to SendResult.
						var popularChannels = App.ChannelFilters?.Find(cf => cf.Key == "popular")?.Channels;

						var popularMediaItems = GetChannelMediaItemsFromList(popularChannels, AudioPlayer.ChannelListContext.Style);
						result.SendResult(popularMediaItems);
						break;
					}
				case AllChannelsMediaId:
					{
						logger.Debug($"OnLoadChildren: Load all channels list.");

						var allChannelItems = GetChannelMediaItemsFromList(App.AllChannels, AudioPlayer.ChannelListContext.All);
						result.SendResult(allChannelItems);
						break;
					}
				case FavoriteChannelsMediaId:
					{
						logger.Debug($"OnLoadChildren: Load favorite channels list.");

						var favoriteChannelItems = GetChannelMediaItemsFromList(App.FavoriteChannels, AudioPlayer.ChannelListContext.Favorites);
						result.SendResult(favoriteChannelItems);
						break;
					}
				default:
					{
						logger.Debug($"OnLoadChildren: ID not found, load no items.");

						result.SendResult(new JavaList<MediaBrowserCompat.MediaItem>());
						break;
					}
			}
		}

		// Builds the three browsable folders in a fixed order: popular, all, favorites.
		private JavaList<MediaBrowserCompat.MediaItem> GetRootMediaItemList()
		{
			var popularChannelsDescriptionBuilder = new MediaDescriptionCompat.Builder()
								.SetTitle(GetString(Resource.String.popular))
								.SetIconUri(ApplicationContext.GetUriForResource(Resource.Drawable.ic_popular_24_android_auto))
								.SetMediaId(PopularChannelsMediaId);

			var allChannelsDescriptionBuilder = new MediaDescriptionCompat.Builder()
											.SetTitle(GetString(Resource.String.allChannels))
											.SetIconUri(ApplicationContext.GetUriForResource(Resource.Drawable.ic_all_channels_24_android_auto))
											.SetMediaId(AllChannelsMediaId);

			var favoriteChannelsDescriptionBuilder = new MediaDescriptionCompat.Builder()
												.SetTitle(GetString(Resource.String.favoriteChannels))
												.SetIconUri(ApplicationContext.GetUriForResource(Resource.Drawable.ic_favorites_24_android_auto))
												.SetMediaId(FavoriteChannelsMediaId);

			var mediaList = new JavaList<MediaBrowserCompat.MediaItem>();

			mediaList.Add(new MediaBrowserCompat.MediaItem(popularChannelsDescriptionBuilder.Build(), MediaBrowserCompat.MediaItem.FlagBrowsable));
			mediaList.Add(new MediaBrowserCompat.MediaItem(allChannelsDescriptionBuilder.Build(), MediaBrowserCompat.MediaItem.FlagBrowsable));
			mediaList.Add(new MediaBrowserCompat.MediaItem(favoriteChannelsDescriptionBuilder.Build(), MediaBrowserCompat.MediaItem.FlagBrowsable));

			return mediaList;
		}

		private JavaList<MediaBrowserCompat.MediaItem> GetChannelMediaItemsFromList(IEnumerable<Channel> channels,
			AudioPlayer.ChannelListContext channelListContext)
		{
			// A null source gives a null result, while an empty source gives an empty list.
			if (channels == null)
				return null;

			var mediaItemList = new JavaList<MediaBrowserCompat.MediaItem>();

			channels.Select(channel => MediaItemFromChannel(channel, channelListContext))
			.ForEach(mediaItemList.Add);

			return mediaItemList;
		}

		private MediaBrowserCompat.MediaItem MediaItemFromChannel(Channel channel,
			AudioPlayer.ChannelListContext channelListContext)
		{
			// If building the scaled image URI throws, the item keeps this empty Uri and is still
			// returned.
			var channelUri = new Uri.Builder().Build();
			try
			{
				var iconImageSize = Resources.GetDimensionPixelSize(Resource.Dimension.channel_icon_size);
				channelUri = Uri.Parse(IxsaZoAPI.GetProportionallyScaledImageUri(channel.DefaultImageUrlString, iconImageSize).ToString());
			}
			catch (Exception e)
			{
				logger.WarnException("Error building URI for channel", e);
			}

			var mediaExtras = new Bundle();
			// The list context travels with the item, so a later playback request can report which
			// list the channel came from.
			mediaExtras.PutInt(MediaItemChannelListContextKey, (int)channelListContext);

			return new MediaBrowserCompat.MediaItem(
				new MediaDescriptionCompat.Builder()
					.SetTitle(channel.Name)
					.SetDescription(channel.Description)
					.SetMediaId(channel.Id.ToString())
					.SetIconUri(channelUri)
					.SetExtras(mediaExtras)
					.Build(),
				MediaBrowserCompat.MediaItem.FlagPlayable);
		}

		// Runs when the app's task is swiped away. It ends casting, leaves the foreground, stops
		// the service and stops the player.
		public override void OnTaskRemoved(Intent rootIntent)
		{
			base.OnTaskRemoved(rootIntent);
			logger.Info("Task Removed.");

			GoogleCaster?.Teardown();

			StopForeground(true);
			StopSelf();

			// stop listening for updates if we're done
			UnsubscribeFromAppAndViewModel();
			AudioPlayer.Stop();
			AudioPlayer.ResetTrackPlayer();
			UpdateWidgets();

			NotifyMediaSessionAboutPlaybackStop();

			ResubscribeForAppAndViewModel();
		}

		// Reports a stopped state with no available actions; unlike most updates here, it writes
		// to the session on the calling thread.
		private void NotifyMediaSessionAboutPlaybackStop()
		{
			if (mediaSession == null) return;
			playbackStateBuilder.SetState(PlaybackStateCompat.StateStopped, 0L, 1);
			playbackStateBuilder.SetActions(0L);
			mediaSession.SetMetadata(mediaMetadataBuilder.Build());
			mediaSession.SetPlaybackState(playbackStateBuilder.Build());
		}

		// The session is released in a posted action because it was created on the main thread.
		// The null check runs now, but the lambda reads the field when it runs.
		public override void OnDestroy()
		{
			logger.Info("Destroying service");
			ReleaseLocks();

			UnsubscribeFromAppAndViewModel();

			if (GoogleCaster != null)
				GoogleCaster.PropertyChanged -= GoogleCasterOnPropertyChanged;
			BluetoothPlaybackManager.ShouldInterruptPlayback -= BluetoothPlaybackManagerOnShouldInterruptPlayback;
			BluetoothPlaybackManager.ShouldRestartPlayback -= BluetoothPlaybackManagerOnShouldRestartPlayback;

			// Focus is abandoned only when it is not already NoFocus, which avoids a redundant
			// system call.
			if (Focus != AudioFocusState.NoFocus)
				AbandonAudioFocus();

			if (mediaSession != null)
				RunOnMainThread(() =>
				{
					GoogleCaster?.MediaRouter?.SetMediaSessionCompat(null);
					mediaSession.Active = false;
					mediaSession.Release();
				});
			audioManager = null;
			if (notification != null)
				notificationManager.Cancel(NotificationId);

			base.OnDestroy();
		}

		private void UnsubscribeFromAppAndViewModel()
		{
			App.PropertyChanged -= AppOnPropertyChanged;
			playbackViewModel.PropertyChanged -= PlayerViewModelOnPropertyChanged;
		}

		private void ResubscribeForAppAndViewModel()
		{
			App.PropertyChanged += AppOnPropertyChanged;
			playbackViewModel.PropertyChanged += PlayerViewModelOnPropertyChanged;
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// A null intent or action, as on a system restart, starts nothing; the service always
			// answers NotSticky.
			if (intent == null || intent.Action == null)
			{
				logger.Debug("OnStartCommand: no intent specified, starting not sticky");

				return StartCommandResult.NotSticky;
			}

			logger.Debug("Command intent received: {0}", intent.Action);

			// With no member session, dismiss and stop intents are ignored entirely.
			if (App.MemberSession == null &&
				new[] { ActionNotificationDismissed, ActionStop }.Contains(intent.Action))
				return StartCommandResult.NotSticky;

			switch (intent.Action)
			{
				// Play acts only when the player is idle, and pause or stop only when it is not,
				// because TogglePlayback compares the request with the idle state.
				case ActionPlay:
					TogglePlayback(true);
					break;
				case ActionPause:
				case ActionStop:
					TogglePlayback(false);
					break;
				case ActionTogglePlayback:
					TogglePlayback();
					break;
				case ActionPrevious:
					AudioPlayer.Previous();
					break;
				case ActionNext:
					AudioPlayer.Next();
					break;
				case ActionExit:
					// A rebuild queued before the exit is dropped with the notification.
					lock (notificationQueuingLock)
					{
						runNotificationUpdateAgain = false;
						if (notification != null)
							notificationManager?.Cancel(NotificationId);
						notification = null;
					}
					StopSelf();
					break;
				case ActionNotificationDismissed:
					// Leaving the foreground keeps the notification reference, so later updates
					// rebuild and re-post it.
					StopForeground(removeNotification: false);
					break;
				case ActionSetupWidget:
					// UpdateNotificationAsync reads this flag to allow a notification while the
					// player is idle, and clears it once it has let one through.
					settingUpWidget = true;
					// The first request may promote the service to the foreground, which
					// settingUpWidget allows even when idle; the second asks for a normal rebuild
					// after the widgets have been told to refresh.
					StartUpdateNotification(forceForeground: true);
					UpdateWidgets();
					StartUpdateNotification(forceForeground: false);
					break;
				// The 'when' guard makes a restart do nothing before the session exists. An
				// inactive session is activated on the main thread; an active one triggers play.
				case ActionRestart when mediaSession != null:
					if (mediaSession.Active)
						TogglePlayback(true);
					else
						RunOnMainThread(() => mediaSession.Active = true);
					break;
			}

			return StartCommandResult.NotSticky;
		}

		// Explicit intent to this service; OnStartCommand handles its action by allowing a
		// notification and refreshing the widgets.
		public static Intent BuildWidgetSetupIntent(Context context)
		{
			var intent = new Intent(context, typeof(PlaybackService));
			intent.SetAction(ActionSetupWidget);
			return intent;
		}

		// Missing extras, or a missing key in present extras, mean All.
		public static AudioPlayer.ChannelListContext ExtractChannelListContext([CanBeNull] Bundle extras)
		{
			if (extras == null)
				return AudioPlayer.ChannelListContext.All;

			// For example, a bundle without the key returns All, the default passed to GetInt.
			return (AudioPlayer.ChannelListContext)extras.GetInt(MediaItemChannelListContextKey, (int)AudioPlayer.ChannelListContext.All);
		}

		#region Audio focus

		// Returns true without asking again when already Focused. In the transient or duck states
		// it requests again, and a grant cancels the transient timeout and acquires both locks.
		public bool RequestAudioFocus()
		{
			if (Focus == AudioFocusState.Focused)
			{
				logger.Info("RequestAudioFocus: Already had focus");
				return true;
			}

			var result = audioManager.RequestAudioFocus(this, Stream.Music,
				AudioFocus.Gain);
			if (result != AudioFocusRequest.Granted)
				return false;

			Focus = AudioFocusState.Focused;
			transientAudioFocusCts?.Cancel();
			wifiLock.Acquire();
			wakeLock.Acquire();
			return true;
		}

		public void OnAudioFocusChange(AudioFocus focusChange)
		{
			switch (focusChange)
			{
				case AudioFocus.Gain:
					logger.Info("(Re)gained audio focus");
					// What a transient loss stopped plays on.
					var resume = Focus == AudioFocusState.NoFocusTransient && playingAtTransientLoss;
					Focus = AudioFocusState.Focused;
					transientAudioFocusCts?.Cancel();
					if (resume)
						TogglePlayback(true);
					break;
				// Any other focus value is ignored.
				case AudioFocus.Loss:
				case AudioFocus.LossTransient:
				case AudioFocus.LossTransientCanDuck:
					LostAudioFocus(focusChange);
					break;
			}
		}

		#endregion

		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		// A null argument always toggles. A value acts only when it equals PlayerInIdleState: true
		// when idle starts playback, false when playing stops it. Locks are released when leaving
		// the playing state, and while an audio ad plays, the ad controller gets the toggle.
		private void TogglePlayback(bool? play = null)
		{
			if (play == null || play.Value == playbackViewModel.PlayerInIdleState)
			{
				if (!playbackViewModel.PlayerInIdleState)
					ReleaseLocks();

				StartUpdateNotification(forceForeground: false);

				if (App.AdManager.AnyAudioAdPlaying)
				{
					App.AdManager.AudioAdController.TogglePlayback();
				}
				else
				{
					AudioPlayer.TogglePlayback();
				}
			}
		}

		private void CreateNotificationChannel()
		{
			// Notification channels exist only from API 26. Low importance keeps the notification
			// silent; vibration and the badge are also disabled.
			if ((int)Build.VERSION.SdkInt < 26) return;
			var channel = new NotificationChannel(NotificationChannelId, Resources.GetString(Resource.String.playbackNotificationChannelName), NotificationImportance.Low)
			{
				Description = Resources.GetString(Resource.String.playbackNotificationChannelDescription),
				LockscreenVisibility = NotificationVisibility.Public
			};
			channel.EnableVibration(false);
			channel.SetShowBadge(false);
			notificationManager.CreateNotificationChannel(channel);
		}

		private async Task<Notification> CreateNotification(bool loadImage)
		{
			// Title precedence: the channel name in radio mode, then the playlist name in playlist
			// mode, then the track artist, then the loading text.
			var titleText =
				playbackViewModel.IsRadioMode &&
				playbackViewModel.CurrentChannel != null
					? playbackViewModel.CurrentChannel.Name
					: playbackViewModel.IsPlaylistMode && playbackViewModel.CurrentPlaylist != null
						? playbackViewModel.CurrentPlaylist.Name
						: playbackViewModel.PlayingTrack?.DisplayArtist ?? Resources.GetString(Resource.String.text_loading);

			// Tapping the notification opens MainActivity when logged in, and SplashActivity
			// otherwise.
			var pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0,
				new Intent(ApplicationContext, App.MemberSession != null ? typeof(MainActivity) : typeof(SplashActivity)),
				PendingIntentFlags.UpdateCurrent);

			var notificationBuilder = new NotificationCompat.Builder(ApplicationContext, NotificationChannelId)
						.SetSmallIcon(Resource.Drawable.ic_notification)
						.SetContentTitle(titleText)
						.SetContentText(NotificationContent)
						.SetTicker(titleText)
						.SetContentIntent(pendingIntent);

			// UpdateNotificationAsync passes !forceForeground, so a forced-foreground build reuses
			// the previous icon without a network wait; the follow-up normal pass loads fresh art.
			if (loadImage)
				currentLargeNotificationImg = await GetCurrentTrackImage();

			notificationBuilder.SetLargeIcon(currentLargeNotificationImg);
			notificationBuilder.SetShowWhen(false);
			notificationBuilder.SetVisibility((int)NotificationVisibility.Public);
			notificationBuilder.SetCategory("transport");

			// Offline and idle: the notification has no action buttons at all.
			if (App.IsOffline && playbackViewModel.PlayerInIdleState)
				// no controls if it's offline and we're not playing, nothing else to see/do here
				return notificationBuilder.Build();

			// While a video midroll dialog is shown, the text and art are replaced and no controls
			// are added.
			if (App.AdManager.ShouldPlayVideoMidroll &&
				AndroidApp.InterstitialAdDispatcher.MidrollDialogIsShown)
			{
				notificationBuilder?.SetContentTitle(Resources.GetString(Resource.String.videoMidrollPlayback));
				notificationBuilder?.SetContentText(Resources.GetString(Resource.String.videoMidrollListenForYourProgram));
				notificationBuilder?.SetLargeIcon(BitmapUtil.MemorySafeBitmapDecode(Resources, Resource.Drawable.br_216228_836144, 0, 0, allowLowQuality: false));
				return notificationBuilder.Build();
			}

			// Actions are added in the order previous, toggle, next, so indices 0, 1 and 2 in the
			// compact view refer to them; without skip buttons, the toggle is index 0.
			var showSkipButtons = playbackViewModel.IsRadioMode && !App.IsOffline;
			if (showSkipButtons)
				AddNotificationAction(notificationBuilder, ActionPrevious);

			// The toggle shows play when idle, and otherwise pause when pausing is possible, or
			// stop when it is not, for example on a live stream that cannot pause.
			var toggleAction =
				playbackViewModel.PlayerInIdleState
					? ActionPlay
					: playbackViewModel.CanPause ? ActionPause : ActionStop;
			AddNotificationAction(notificationBuilder, toggleAction);

			if (showSkipButtons)
				AddNotificationAction(notificationBuilder, ActionNext);

			// MediaStyle is applied only once the session exists; before that the notification is
			// built without it.
			if (mediaSession != null)
			{
				var mediaStyle = new MediaStyle(notificationBuilder);
				mediaStyle.SetMediaSession(SessionToken);
				if (showSkipButtons)
					mediaStyle.SetShowActionsInCompactView(0, 1, 2);
				else
					mediaStyle.SetShowActionsInCompactView(0);

				notificationBuilder.SetStyle(mediaStyle);
			}

			return notificationBuilder.Build();
		}

		// Fallback chain: the track's own artwork, then the channel art in radio mode, then the
		// cached playlist art in playlist mode, then the splash placeholder. The result is null
		// only if the playlist art is not loaded yet or the placeholder decode fails.
		private async Task<Bitmap> GetCurrentTrackImage()
		{
			var track = playbackViewModel.PlayingTrack;

			var imageUrl = track?.HasDefaultArtwork == true ? track.DefaultImageUrlString : null;
			if (imageUrl != null)
			{
				var uriString = IxsaZoAPI.GetProportionallyScaledImageUri(imageUrl, mediaSessionArtSize).ToString();
				return await LoadBitmap(uriString);
			}

			if (playbackViewModel.IsRadioMode)
				return await LoadChannelBitmap();

			if (playbackViewModel.IsPlaylistMode)
				return CurrentPlaylistImg;

			// The placeholder is decoded once and then served from BitmapCache under
			// PlaceholderArtCacheKey.
			var placeholderDrawable = AndroidApp.BitmapCache.Get(PlaceholderArtCacheKey);
			if (placeholderDrawable != null)
				return placeholderDrawable.Bitmap;

			var bitmap = BitmapUtil.MemorySafeBitmapDecode(
				Resources,
				Resource.Drawable.icon_splash,
				0,
				0,
				allowLowQuality: true);

			if (bitmap == null)
				return null;

			placeholderDrawable = new BitmapDrawable(Resources, bitmap);
			AndroidApp.BitmapCache.Put(PlaceholderArtCacheKey, placeholderDrawable);

			return placeholderDrawable.Bitmap;
		}

		// Falls back to the bundled default channel art when the download yields null, or when
		// building the URI throws, for example when there is no current channel.
		private async Task<Bitmap> LoadChannelBitmap()
		{
			Bitmap channelImg;
			try
			{
				var channelImageDimensions = Resources.GetDimensionPixelSize(Resource.Dimension.playback_art_width);
				var uriString = IxsaZoAPI.GetProportionallyScaledImageUri(playbackViewModel.CurrentChannel
					?.DefaultImageUrlString, channelImageDimensions).ToString();
				channelImg = await LoadBitmap(uriString) ?? BitmapUtil.MemorySafeBitmapDecode(Resources,
					Resource.Drawable.default_channel_regular_160, 0, 0, allowLowQuality: false);
			}
			catch (Exception e)
			{
				channelImg = BitmapUtil.MemorySafeBitmapDecode(Resources, Resource.Drawable.default_channel_regular_160,
					0, 0, allowLowQuality: false);
				logger.ErrorException("Error while trying to load channel bitmap.", e);
			}

			return channelImg;
		}

		// Buttons use MediaButtonReceiver pending intents with the matching PlaybackStateCompat
		// action, so presses reach the session callback as media button events rather than as this
		// service's action strings. Unknown actions add no button.
		private void AddNotificationAction(NotificationCompat.Builder notificationBuilder, string action)
		{
			int icon;
			int description;
			long button;
			switch (action)
			{
				case ActionPrevious:
					icon = Resource.Drawable.ic_notif_prev;
					description = Resource.String.previous;
					button = PlaybackStateCompat.ActionSkipToPrevious;
					break;

				case ActionNext:
					icon = Resource.Drawable.ic_notif_next;
					description = Resource.String.next;
					button = PlaybackStateCompat.ActionSkipToNext;
					break;

				case ActionPlay:
					icon = Resource.Drawable.ic_notif_play;
					description = Resource.String.play;
					button = PlaybackStateCompat.ActionPlay;
					break;

				case ActionPause:
					icon = Resource.Drawable.ic_notif_pause;
					description = Resource.String.pause;
					button = PlaybackStateCompat.ActionPause;
					break;

				case ActionStop:
					icon = Resource.Drawable.ic_notif_stop;
					description = Resource.String.stop;
					button = PlaybackStateCompat.ActionStop;
					break;

				default:
					logger.Warn("AddNotificationAction: Invalid action \"{0}\"", action);
					return;
			}

			notificationBuilder.AddAction(new NotificationCompat.Action(icon,
						Resources.GetString(description),
						MediaButtonReceiver.BuildMediaButtonPendingIntent(ApplicationContext, button)));
		}

		private void AbandonAudioFocus()
		{
			logger.Info("Abandoning audio focus");
			// The null-conditional makes this a no-op for the system after OnDestroy has cleared
			// audioManager; the state is still reset and the timer cancelled.
			audioManager?.AbandonAudioFocus(this);
			Focus = AudioFocusState.NoFocus;
			transientAudioFocusCts?.Cancel();
		}

		private void StartUpdateNotificationForPlayingTrack(Track track)
		{
			// A null track, such as between items, triggers no rebuild.
			if (track != null)
				StartUpdateNotification(forceForeground: false);
		}

		// If an update is running, only a flag is set. For example, calls with true and then false
		// during a run give one rerun with false.
		private void StartUpdateNotification(bool forceForeground = false)
		{
			lock (notificationQueuingLock)
			{
				if (runningNotificationUpdate)
				{
					logger.Debug("StartUpdateNotification: notification update already running, queuing next.");

					runNotificationUpdateAgain = true;
					notificationForceForegroundNext = forceForeground;
					return;
				}
			}

			// The update runs off the calling thread; the running flag is set inside the task,
			// under the same lock that callers check.
			Task.Run(async () =>
			{
				lock (notificationQueuingLock)
				{
					runningNotificationUpdate = true;
					runNotificationUpdateAgain = false;
				}

				logger.Debug("StartUpdateNotification: calling UpdateNotificationAsync first time.");
				await UpdateNotificationAsync(forceForeground);

				// A forced build skips image loading, so a second, normal pass loads the artwork
				// and can move the notification out of the foreground.
				if (forceForeground)
				{
					logger.Debug("StartUpdateNotification: calling UpdateNotificationAsync, now explicitly with forceForeground: false");
					await UpdateNotificationAsync(forceForeground: false);
				}

				logger.Debug("StartUpdateNotification: Finished updating notification.");

				bool shouldUpdateAgain;
				bool forceForegroundAgain;

				lock (notificationQueuingLock)
				{
					runningNotificationUpdate = false;

					shouldUpdateAgain = runNotificationUpdateAgain;
					forceForegroundAgain = notificationForceForegroundNext;
				}

				// The rerun is a fresh call, so it can queue further reruns in turn.
				if (shouldUpdateAgain)
					StartUpdateNotification(forceForegroundAgain);
			});
		}

		private async Task UpdateNotificationAsync(bool forceForeground)
		{
			// The notification counts as ongoing while playing or buffering, and also during a
			// transient focus loss, so the service stays in the foreground while waiting to
			// resume.
			var ongoing = !playbackViewModel.PlayerInIdleState || Focus == AudioFocusState.NoFocusTransient;
			logger.Debug($@"UpdateNotificationAsync start - forceForeground: {forceForeground}, ongoing: {ongoing}");

			// Returns before clearing settingUpWidget, so the flag stays set until an update
			// actually builds something.
			if (notification == null && playbackViewModel.PlayerInIdleState && !settingUpWidget)
				// don't show a notification if the player is idle - but do it if we're being asked to create a widget
				// and just haven't told the service to quit yet.
				return;
			settingUpWidget = false;

			// A snapshot taken before the await. If it was non-null but the field is null after
			// the await, an exit has cleared the notification, and nothing is posted.
			var shown = notification;
			var created = await CreateNotification(!forceForeground);
			// An exit cancels and clears the notification under this lock, so it never falls
			// between this check and the post; after an exit during the await, nothing is posted.
			lock (notificationQueuingLock)
			{
				if (shown != null && notification == null)
					return;
				notification = created;
				if (ongoing)
					notification.Flags |= NotificationFlags.OngoingEvent;

				var notificationDismissIntent = new Intent(ApplicationContext, GetType());
				notificationDismissIntent.SetAction(ActionNotificationDismissed);
				// Swiping the notification away sends ActionNotificationDismissed, which takes the
				// service out of the foreground.
				notification.DeleteIntent = PendingIntent.GetService(ApplicationContext, 2, notificationDismissIntent,
					PendingIntentFlags.UpdateCurrent);

				logger.Debug("UpdateNotificationAsync: After notification created. forceForeground: {0}, ongoing: {1}",
					forceForeground,
					ongoing);
				// Ongoing playback stays in the foreground and returns here; a forced update
				// promotes even when not ongoing, and the code below then demotes it again.
				if (forceForeground || ongoing)
				{
					logger.Debug("UpdateNotificationAsync calling StartForeground");
					StartForeground(NotificationId, notification);
				}

				if (ongoing)
					return;

				// The notification is removed on leaving the foreground only before API 21; it is
				// then posted again with Notify, so it remains visible but dismissible.
				StopForeground((int)Build.VERSION.SdkInt < 21);
				notificationManager.Notify(NotificationId, notification);
			}
		}

		// Pushes the text first, without art, so titles show quickly; then it fetches the art,
		// rebuilds the notification and pushes the session again with the art.
		private async void UpdateMetadata()
		{
			var track = playbackViewModel?.PlayingTrack;
			if (track == null)
				return;

			logger.Info("Updating remote metadata: " + track.DisplayArtist + " - " + track.DisplayTitle);

			UpdateMediaSession(track);

			var image = await GetCurrentTrackImage();
			StartUpdateNotification(forceForeground: false);
			UpdateMediaSession(track, image);
		}

		// Field mapping as written: album takes DisplayTitle, title takes CurrentMediaTitle or
		// DisplayArtist, and artist takes TrackTitle. Duration is seconds converted to
		// milliseconds; for example, 212.5 gives 212500. A null art keeps the previous art in the
		// builder.
		private void UpdateMediaSession(Track track, Bitmap art = null)
		{
			logger.Debug($@"Updating mediaSession track [{track?.TrackTitle ?? "[null]"}]. MediaSession?.Active:{mediaSession?.Active.ToString() ?? "[null]"}.");
			if (mediaSession == null || track == null) return;

			RunOnMainThread(() =>
			{
				mediaMetadataBuilder.PutString(MediaMetadata.MetadataKeyAlbum, track.DisplayTitle)
							.PutString(MediaMetadata.MetadataKeyTitle, playbackViewModel.CurrentMediaTitle ?? track.DisplayArtist)
							.PutString(MediaMetadata.MetadataKeyArtist, track.TrackTitle)
							.PutLong(MediaMetadata.MetadataKeyDuration, (long)(track.TotalSeconds * 1000));

				// clear out artwork if we're presenting an advertisement, otherwise it just looks really weird. we update it once the missile track comes on.
				if (art != null)
					mediaMetadataBuilder.PutBitmap(MediaMetadata.MetadataKeyArt, playbackViewModel?.SpecialState == PlayerBackgroundViewModel.SpecialStates.Advertisement ? null : art);

				mediaSession.SetMetadata(mediaMetadataBuilder.Build());
				mediaSession.SetPlaybackState(playbackStateBuilder.Build());
			});
		}

		// Wraps the downloader's callbacks in a task: success completes it with the bitmap, and
		// the failure callback completes it with null instead of an exception.
		private Task<Bitmap> LoadBitmap(string url)
		{
			var completionSource = new TaskCompletionSource<Bitmap>();

			PicassoImageDownloader.Instance.LoadImage(this, url,
				bitmap => { completionSource.SetResult(bitmap); },
				() => { completionSource.SetResult(null); });

			return completionSource.Task;
		}

		private async void UpdateChannel(Channel channel)
		{
			logger.Debug("UpdateChannel to [" + channel?.Name + "].");

			// With no channel, the track's details fill the session instead.
			if (channel == null)
			{
				// Use track info if not channel
				UpdateMetadata();
				return;
			}

			// Done first to speed up loading
			var bitmap = await GetCurrentTrackImage();

			// Requested with forceForeground, unlike the track and image paths, so a channel
			// change promotes the service straight away.
			StartUpdateNotification(forceForeground: true);

			if (mediaSession == null)
				return;

			RunOnMainThread(() =>
			{
				mediaMetadataBuilder.PutString(MediaMetadata.MetadataKeyTitle, channel.Name);
				if (bitmap != null)
					mediaMetadataBuilder.PutBitmap(MediaMetadata.MetadataKeyArt, bitmap);

				currentMediaMetadata = mediaMetadataBuilder.Build();
				mediaSession.SetMetadata(currentMediaMetadata);
				mediaSession.SetPlaybackState(playbackStateBuilder.Build());
			});
		}

		// Does nothing when no image is found. The notification is rebuilt before the session
		// checks, so it updates even if the session metadata is skipped.
		private async void UpdateTrackImage()
		{
			// Done first to speed up loading
			var bitmap = await GetCurrentTrackImage();
			if (bitmap == null)
				return;

			logger.Info("Updating remote artwork");

			StartUpdateNotification(forceForeground: false);

			if (currentMediaMetadata == null)
			{
				logger.Warn("UpdateTrackImage: no currentMediaMetadata yet");
				return;
			}

			if (mediaSession == null)
				return;

			// The art is stored in the session only when there is enough memory for a bitmap of
			// this size; otherwise only the notification shows it.
			if (BitmapUtil.HaveEnoughMemoryForBitmap(bitmap.Width, bitmap.Height))
				RunOnMainThread(() =>
				{
					mediaMetadataBuilder.PutBitmap(MediaMetadata.MetadataKeyArt, bitmap);

					currentMediaMetadata = mediaMetadataBuilder.Build();
					mediaSession.SetMetadata(currentMediaMetadata);
					mediaSession.SetPlaybackState(playbackStateBuilder.Build());
				});
		}

		private void UpdateDuration()
		{
			logger.Debug($@"Updating Duration metadata.");

			RunOnMainThread(() =>
			{
				// An unknown duration is stored as -1.
				mediaMetadataBuilder.PutLong(MediaMetadata.MetadataKeyDuration,
					(long)(playbackViewModel?.Duration?.TotalMilliseconds ?? -1));

				currentMediaMetadata = mediaMetadataBuilder.Build();
				mediaSession.SetMetadata(currentMediaMetadata);
				mediaSession.SetPlaybackState(playbackStateBuilder.Build());
			});
		}

		private void UpdateState()
		{
			logger.Debug($@"Updating state on mediasession to [{playbackViewModel?.State}]. MediaSession?.Active:{mediaSession?.Active}.");

			if (mediaSession != null && playbackViewModel != null)
				RunOnMainThread(() =>
				{
					// Only Idle, Buffering and Playing change the state; any other player state
					// leaves the previous state in the builder. Only Playing reports a position;
					// the others report 0.
					switch (playbackViewModel.State)
					{
						case BaseAudioPlayer.PlayerState.Idle:
							playbackStateBuilder.SetState(PlaybackStateCompat.StateStopped, 0, 1.0f);
							break;
						case BaseAudioPlayer.PlayerState.Buffering:
							playbackStateBuilder.SetState(PlaybackStateCompat.StateBuffering, 0, 1.0f);
							break;
						case BaseAudioPlayer.PlayerState.Playing:
							playbackStateBuilder.SetState(PlaybackStateCompat.StatePlaying, (long)(playbackViewModel.CurrentPlaybackTime?.TotalMilliseconds ?? 0), 1.0f);
							break;
					}

					var transportActions = !playbackViewModel.PlayerInIdleState ? PlaybackStateCompat.ActionPause : PlaybackStateCompat.ActionPlay;

					// Skip actions are offered only outside playlist and show-episode modes; pause
					// or play is chosen from the idle state.
					if (!playbackViewModel.IsPlaylistMode && !playbackViewModel.IsShowEpisodeMode)
					{
						transportActions |= PlaybackStateCompat.ActionSkipToPrevious |
							PlaybackStateCompat.ActionSkipToNext;
					}
					playbackStateBuilder.SetActions(transportActions);

					mediaSession.SetMetadata(mediaMetadataBuilder.Build());
					mediaSession.SetPlaybackState(playbackStateBuilder.Build());
				});

			// Idle releases the locks and returns before the Bluetooth check; any other state
			// activates the session, so media buttons route here.
			if (playbackViewModel?.State == BaseAudioPlayer.PlayerState.Idle)
			{
				ReleaseLocks();
				return;
			}
			else
			{
				if (mediaSession != null)
					RunOnMainThread(() => mediaSession.Active = true);
			}

			BluetoothPlaybackManager.CheckCurrentConnections();
		}

		private void UpdateSpecialState()
		{
			logger.Info($@"Updating metadata for special state [{playbackViewModel?.SpecialState}]. MediaSession?.Active:{mediaSession?.Active}.");

			if (mediaSession == null) return;

			RunOnMainThread(() =>
			{
				// Outside ads, the display title and subtitle are cleared so clients fall back to
				// the normal title; during an ad they show the advertisement text, the ad duration
				// and the ad marker.
				if (playbackViewModel?.SpecialState != PlayerBackgroundViewModel.SpecialStates.Advertisement)
				{
					mediaMetadataBuilder.PutString(MediaMetadata.MetadataKeyDisplayTitle, null)
							.PutString(MediaMetadata.MetadataKeyDisplaySubtitle, null);
				}
				else
				{
					mediaMetadataBuilder
							.PutString(MediaMetadata.MetadataKeyDisplayTitle, GetString(Resource.String.advertisement))
							.PutString(MediaMetadata.MetadataKeyDisplaySubtitle, GetString(Resource.String.playing))
							.PutLong(MediaMetadata.MetadataKeyDuration, (long)(playbackViewModel?.Duration?.TotalMilliseconds ?? -1))
							.PutLong(ExtraMetadataAdvertisementKey, 1);
				}
				mediaSession.SetMetadata(mediaMetadataBuilder.Build());
				mediaSession.SetPlaybackState(playbackStateBuilder.Build());
			});
		}



		// The IsHeld checks let this run any number of times, for example on both pause and
		// destroy.
		private void ReleaseLocks()
		{
			if (wifiLock.IsHeld)
				wifiLock.Release();
			if (wakeLock.IsHeld)
				wakeLock.Release();
		}

		private async void HangOntoForegroundWhilstTransientButNotForever()
		{
			// Any earlier timer is cancelled first, so only the latest transient loss can time
			// out.
			transientAudioFocusCts?.Cancel();
			transientAudioFocusCts = new CancellationTokenSource();
			try
			{
				logger.Info("Transient audio focus loss: setting timeout of {0} minutes before giving up foreground", TransientForegroundTimeoutMinutes);
				await Task.Delay(TimeSpan.FromMinutes(TransientForegroundTimeoutMinutes), transientAudioFocusCts.Token);
				logger.Info("Transient audio focus loss: timeout lapsed, assuming permanent audio focus loss, releasing foreground.");

				// Once the timeout runs out, NoFocus makes the notification no longer ongoing, and
				// the rebuild takes the service out of the foreground.
				Focus = AudioFocusState.NoFocus;
				StartUpdateNotification(forceForeground: false);
			}
			catch (TaskCanceledException)
			{

			}
		}

		private void UpdateWidgets()
		{
			// Explicit update broadcasts to both widget providers so they redraw from the current
			// player state.
			var barIntent = BaseWidgetProvider.GetExplicitUpdateIntent<BarWidgetProvider>(this);
			var tileIntent = BaseWidgetProvider.GetExplicitUpdateIntent<TileWidgetProvider>(this);

			SendBroadcast(barIntent);
			SendBroadcast(tileIntent);
		}

		private void LostAudioFocus(AudioFocus focusChange)
		{
			switch (focusChange)
			{
				case AudioFocus.Loss:
					logger.Info("Lost audio focus, permanently.");
					Focus = AudioFocusState.NoFocus;
					transientAudioFocusCts?.Cancel();
					// While casting, playback runs on the remote device, so losing local focus
					// does not stop it.
					if (!playbackViewModel.IsCasting)
						TogglePlayback(false);
					break;

				case AudioFocus.LossTransient:
					var reason = playbackViewModel.PlayerInIdleState ? "Not playing, so not resuming after regaining focus." : "Will resume playback when regained focus.";
					logger.Info($"Lost audio focus, transient. {reason}");
					// Recorded before pausing, so OnAudioFocusChange knows whether to resume when
					// focus returns.
					playingAtTransientLoss = !playbackViewModel.PlayerInIdleState;
					Focus = AudioFocusState.NoFocusTransient;
					HangOntoForegroundWhilstTransientButNotForever();
					if (!playbackViewModel.IsCasting)
						TogglePlayback(false);
					break;

				case AudioFocus.LossTransientCanDuck:
					logger.Info("Lost audio focus, can duck.");
					// Ducking only records the state and cancels a pending transient timeout;
					// nothing here lowers the volume.
					transientAudioFocusCts?.Cancel();
					Focus = AudioFocusState.NoFocusCanDuck;
					break;
			}
		}

		private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{

			switch (args.PropertyName)
			{
				case nameof(App.MemberSession):
					// On logout, the service stops itself, but the session and browser tree are
					// still refreshed, so browser clients reload and get the empty logged-out
					// result.
					if (App.MemberSession == null) // logout
						StopSelf();

					UpdatePlaybackMemberSession();
					break;
			}
		}

		private void UpdatePlaybackMemberSession()
		{
			RunOnMainThread(() =>
			{
				// Restores the full action set that OnLoadChildren's error path does not set;
				// NotifyChildrenChanged then asks browser clients to reload the root.
				var state = playbackStateBuilder
					.SetActions(PlaybackStateCompat.ActionSkipToNext |
						PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionPlay |
						PlaybackStateCompat.ActionPause | PlaybackStateCompat.ActionPlayPause |
						PlaybackStateCompat.ActionStop | PlaybackStateCompat.ActionPlayFromSearch)
					.Build();
				mediaSession.SetPlaybackState(state);
				mediaSession.SetMetadata(mediaMetadataBuilder.Build());
			});
			NotifyChildrenChanged(BrowserRootId);
		}

		#endregion

		#region Main Thread Handling

		private void RunOnMainThread(Action action)
		{
			// Posts always queue, even from the main thread, so actions run later but in the order
			// they were posted.
			mainThreadHandler.Post(action);
		}

		#endregion

		#region ViewModel & BackgroundPlayer events
		private void PlayerViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Playback time changes are left out of the debug log; they reach the switch but match
			// no case.
			if (args.PropertyName != nameof(PlayerBackgroundViewModel.CurrentPlaybackTime))
				logger.Debug("Player property changed: " + args.PropertyName);

			switch (args.PropertyName)
			{
				case nameof(PlayerBackgroundViewModel.PlayingTrack):
					UpdateMetadata();
					UpdateWidgets();
					UpdateState();
					// Skipped for a null track, so the notification is not rebuilt for an empty
					// slot.
					StartUpdateNotificationForPlayingTrack(playbackViewModel.PlayingTrack);
					break;
				case nameof(PlayerBackgroundViewModel.Duration):
					UpdateDuration();
					UpdateState();
					break;
				case nameof(PlayerBackgroundViewModel.RelevantPlayerInfo):
					StartUpdateNotification(forceForeground: false); // makes things look faster but causes broken artwork way too often
					UpdateMetadata(); // makes text show up, makes things slower
					StartUpdateNotification(forceForeground: false);
					break;
				case nameof(PlayerBackgroundViewModel.State):
					UpdateState();
					StartUpdateNotification(forceForeground: false);
					UpdateWidgets();
					break;
				case nameof(PlayerBackgroundViewModel.SpecialState):
					UpdateSpecialState();
					UpdateState();
					break;
				case nameof(PlayerBackgroundViewModel.CurrentChannel):
					UpdateChannel(playbackViewModel.CurrentChannel);
					UpdateWidgets();
					StartUpdateNotification(forceForeground: false);
					break;
				case nameof(PlayerBackgroundViewModel.CurrentPlaylist):
					// Clearing the cache makes the next read start loading the new playlist's art.
					CurrentPlaylistImg = null;
					UpdateTrackImage();
					StartUpdateNotification(forceForeground: true);
					break;
				default:
					break;
			}
		}
		#endregion

		#region Bluetooth handling
		private void BluetoothPlaybackManagerOnShouldRestartPlayback(object sender, EventArgs eventArgs)
		{
			// Stop, then play. When already idle, the first call does nothing and the second
			// starts playback.
			TogglePlayback(false);
			TogglePlayback(true);
		}

		private void BluetoothPlaybackManagerOnShouldInterruptPlayback(object sender, EventArgs eventArgs)
		{
			TogglePlayback(false);
		}
		#endregion

		#region Casting

		private void GoogleCasterOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			var caster = sender as GoogleCaster;
			if (caster == null)
				return;
			switch (args.PropertyName)
			{
				// Attaches the session to the cast route when casting becomes ready, and detaches
				// it when it stops.
				case nameof(caster.ReadyToCast):
					if (caster.ReadyToCast)
					{
						if (mediaSession != null)
							caster.MediaRouter.SetMediaSessionCompat(mediaSession);
					}
					else
					{
						if (mediaSession != null)
							caster.MediaRouter.SetMediaSessionCompat(null);
					}
					break;
			}
		}
		#endregion
	}
}
