/*
 * Turns media button presses and media session commands into playback actions through
 * TransportControlHelper. OnReceive waits for the app to be ready and decides whether audio is
 * effectively idle. While an audio ad plays, the ad's state stands in for the player's. When audio
 * is idle it logs a tune-in analytics event, then dispatches the key event. Only key-down events
 * act: play, pause, stop and headset hook toggle playback, previous and rewind go back, and next
 * and fast forward go forward. The nested MediaSessionCallback maps session and remote controller
 * commands, including voice search, onto the same helper calls.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.Media.Session;
using Android.Media;
using Android.OS;
using Android.Views;
using IxsaZo.Android.Playback;
using IxsaZo.Android.Widgets;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;

namespace IxsaZo.Android.BroadcastReceivers
{
    /// <summary>
    /// The Broadcast receiver for MediaButton events.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionMediaButton } )]
    public class MusicIntentReceiver : BroadcastReceiver
    {
        private readonly Logger logger = LogManager.GetLogger("MusicIntentReceiver");

        private TransportControlHelper helper;

        /// <summary>
        /// Receives the specified context.
        /// </summary>
        /// <param name="context">The <see cref="global::Android.Content.Context"/>.</param>
        /// <param name="intent">The <see cref="Intent"/>.</param>
        public override async void OnReceive(Context context, Intent intent)
        {
            var app = ((Application)context.ApplicationContext).App;

            helper = new TransportControlHelper();

            // OnReceive returns to its caller at this await, and every step below runs only after
            // the app reports ready.
            await app.WaitForReady();

            if (intent.Action != Intent.ActionMediaButton)
            {
                return;
            }

            // The value is -1 when the intent has no origin extra, and LogFlurryEvent treats any
            // negative origin as none.
            var origin = intent.GetIntExtra(FlurryHelper.FlurryExtrasName, -1);

            var audioPlaybackState = app.AudioPlayer.State;

            // While any audio ad is active, a playing audio ad counts as Playing and anything else
            // counts as Idle, whatever the player itself reports.
            if (app.AdManager.AnyAudioAdPlaying)
            {
                audioPlaybackState = app.AdManager.AudioAdController.AudioAdPlaying
                    ? AudioPlayer.PlayerState.Playing
                    : AudioPlayer.PlayerState.Idle;
            }

            // A tune-in event is logged only for a press that arrives while nothing is playing.
            if (audioPlaybackState == AudioPlayer.PlayerState.Idle)
            {
                LogFlurryEvent(origin, app.AudioPlayer.Context);
            }

            HandleMediaButton(context, (KeyEvent)intent.GetParcelableExtra(Intent.ExtraKeyEvent));
        }

        /// <summary>
        /// Handles the media button.
        /// </summary>
        /// <param name="context">The <see cref="global::Android.Content.Context"/>.</param>
        /// <param name="keyEvent">The <see cref="KeyEvent"/>.</param>
        private void HandleMediaButton(Context context, KeyEvent keyEvent)
        {
            logger.Info("Media button pressed: {0}, Action: {1}", keyEvent.KeyCode, keyEvent.Action);

            // Only key-down acts, so a press-and-release pair triggers a single action rather than
            // two.
            if (keyEvent.Action != KeyEventActions.Down)
            {
                return;
            }

            // Key codes not matched below do nothing.
            switch (keyEvent.KeyCode)
            {
                // Toggle play/pause.
                case Keycode.Headsethook:
                    // A headset hook toggles playback here, as the session callback below does
                    // for the same key.
                    TogglePlayback(context);
                    return;

                // Toggle play/pause.
                case Keycode.MediaPlayPause:
                case Keycode.MediaStop:
                case Keycode.MediaPlay:
                case Keycode.MediaPause:
                    TogglePlayback(context);
                    return;

                // Previous channel.
                case Keycode.MediaPrevious:
                case Keycode.MediaRewind:
                    helper.Previous();
                    return;

                // Next channel.
                case Keycode.MediaFastForward:
                case Keycode.MediaNext:
                    helper.Next();
                    return;
            }
        }

        /// <summary>
        /// Toggles the playback.
        /// </summary>
        /// <param name="context">The <see cref="global::Android.Content.Context"/>.</param>
        private void TogglePlayback(Context context)
        {
            // A true result from the helper ends here, with no widget update.
            if (helper.TogglePlayback())
            {
                return;
            }

            // Otherwise let the widgets know to update their state.
            var barIntent = BaseWidgetProvider.GetExplicitUpdateIntent<BarWidgetProvider>(context);
            var tileIntent = BaseWidgetProvider.GetExplicitUpdateIntent<TileWidgetProvider>(context);

            // Both the bar and tile widget providers get an explicit update broadcast.
            context.SendBroadcast(barIntent);
            context.SendBroadcast(tileIntent);
        }

        // Maps the player context to an analytics item type. The origin integer is cast directly
        // to the TuneInOrigins enum. Player contexts not listed below log nothing.
        private void LogFlurryEvent(int origin, BaseAudioPlayer.PlayerContext context)
        {
            // A negative value means no origin extra was present, as with the -1 default from
            // OnReceive.
            if (origin < 0)
            {
                return;
            }

            var origins = (FlurryHelper.TuneInOrigins)origin;

            switch (context)
            {
                case BaseAudioPlayer.PlayerContext.Radio:
                    FlurryHelper.TuneInEvent.LogEvent(origins, FlurryHelper.Items.Channel);
                    break;

                case BaseAudioPlayer.PlayerContext.Playlist:
                    FlurryHelper.TuneInEvent.LogEvent(origins, FlurryHelper.Items.Playlist);
                    break;

                case BaseAudioPlayer.PlayerContext.Show:
                    FlurryHelper.TuneInEvent.LogEvent(origins, FlurryHelper.Items.Show);
                    break;

                case BaseAudioPlayer.PlayerContext.Track:
                    FlurryHelper.TuneInEvent.LogEvent(origins, FlurryHelper.Items.Track);
                    break;
            }
        }

        /// <summary>
        /// The Media Session Callback for the device MediaSession and remote clients MediaControllers.
        /// </summary>
        public class MediaSessionCallback : MediaSessionCompat.Callback
        {
            private readonly Logger logger = LogManager.GetLogger("MusicIntentReceiver.MediaSessionCallback");
            /// <summary>
            /// Each callback instance keeps one helper made in its constructor, while the outer
            /// receiver makes a new helper on every broadcast.
            /// </summary>
            private readonly TransportControlHelper helper;

            public MediaSessionCallback()
            {
                helper = new TransportControlHelper();
            }

            /// <summary>
            /// Fast forward and skip to next both move to the next item, matching the media button
            /// mapping.
            /// </summary>
            public override void OnFastForward()
            {
                logger.Info("OnFastForward");
                helper.Next();
            }

            public override void OnSkipToNext()
            {
                logger.Info("OnSkipToNext");
                helper.Next();
            }

            public override void OnRewind()
            {
                logger.Info("OnRewind");
                helper.Previous();
            }

            public override void OnSkipToPrevious()
            {
                logger.Info("OnSkipToPrevious");
                helper.Previous();
            }

            public override void OnPlayFromMediaId(string mediaId, Bundle extras)
            {
                base.OnPlayFromMediaId(mediaId, extras);
                // A missing key or bundle reads as 0, which is then cast to ChannelListContext.
                var context = extras?.GetInt("PlaybackService.MediaItemChannelListContextKey") ?? 0;
                logger.Info($"OnPlayFromMediaId {mediaId}. Channel context {context}.");
                // The media ID must be a decimal channel ID. Any other string is logged and
                // ignored.
                long channelId;
                if (!long.TryParse(mediaId, out channelId))
                {
                    logger.Info($"OnPlayFromMediaId ignored media ID {mediaId}.");
                    return;
                }

                // For example, extras holding 2 under the context key with media ID "42" play
                // channel 42 with context value 2.
                helper.PlayChannelById(channelId, (AudioPlayer.ChannelListContext)context);
            }

            public override void OnPlay()
            {
                logger.Info("OnPlay");
                helper.Play();
            }

            /// <summary>
            /// Pause and stop both stop playback, so there is no separate pause path.
            /// </summary>
            public override void OnPause()
            {
                logger.Info("OnPause");
                helper.StopPlayback();
            }

            public override void OnStop()
            {
                logger.Info("OnStop");
                helper.StopPlayback();
            }

            /// <summary>
            /// Handle media buttons pressed (wired headsets etc).
            /// </summary>
            /// <param name="mediaButtonIntent"><see cref="Intent"/> containing the key event.</param>
            /// <returns>Always true.</returns>
            public override bool OnMediaButtonEvent(Intent mediaButtonIntent)
            {
                // Every path returns true, including key-up and unmatched codes, so the session
                // treats each media button event as handled.
                var keyEvent = (KeyEvent)mediaButtonIntent.GetParcelableExtra(Intent.ExtraKeyEvent);

                logger.Info("OnMediaButtonEvent: keyCode: {0}, action: {1}", keyEvent.KeyCode, keyEvent.Action);

                if (keyEvent.Action != KeyEventActions.Down)
                {
                    return true;
                }

                // This is the same mapping as HandleMediaButton, except that toggling here sends
                // no widget update broadcasts.
                switch (keyEvent.KeyCode)
                {
                    // Toggle play/pause.
                    case Keycode.Headsethook:
                    case Keycode.MediaPlayPause:
                    case Keycode.MediaStop:
                    case Keycode.MediaPlay:
                    case Keycode.MediaPause:
                        helper.TogglePlayback();
                        break;

                    // Next channel.
                    case Keycode.MediaFastForward:
                    case Keycode.MediaNext:
                        helper.Next();
                        break;

                    // Previous channel.
                    case Keycode.MediaPrevious:
                    case Keycode.MediaRewind:
                        helper.Previous();
                        break;
                }

                return true;
            }

            public override void OnPlayFromUri(global::Android.Net.Uri uri, Bundle extras)
            {
                // The URI is only logged after the base call, and nothing is played from it.
                base.OnPlayFromUri(uri, extras);
                logger.Debug("OnPlayFromUri: " + (uri?.ToString() ?? "[null]"));
            }

            /// <summary>
            /// Used by Android Auto to allow integration from voice commands.
            /// </summary>
            /// <param name="query">The optional string used to search the active channel list.</param>
            /// <param name="extras">The <see cref="Bundle"/> containing extra voice command data.</param>
            public override void OnPlayFromSearch(string query, Bundle extras)
            {
                logger.Debug($"OnPlayFromSearch: query: {query}, extras: {extras}");
                // The query is passed unchanged to the helper, and the extras are only logged.
                helper.PlayChannelByQuery(query);
            }
        }
    }
}
