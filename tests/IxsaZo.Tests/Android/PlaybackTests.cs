/*
 * Plays channels and playlists through the app's AudioPlayer and checks what reaches the ExoPlayer
 * object, PlaybackService, the notification, the media session, widgets and the service. A tune-in
 * calls PlayChannel and then Playing, which runs the host until ExoPlayer is told to play the
 * channel's tracks; EngineReportsReady then plays the engine's part so the player moves from
 * buffering to playing. The same order holds after every stop or pause: the player is idle only
 * once the engine reports, and later steps such as a second play wait on that. Exo and Engine
 * always mean the newest ExoPlayer the factory made and its single listener. Each test signs in
 * its own member and, on disposal, signs out and checks the main looper for new crashes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Appwidget;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Views;
using Android.Widget;
using Android.OS;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;
using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Android.ViewModels;
using IxsaZo.Android.Services;
using IxsaZo.Android.Widgets;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Reporting;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;
using ExoPlayer = Com.Google.Android.Exoplayer2.Player;

namespace IxsaZo.Tests.Android
{
    /// <summary>
    /// Playback through the Android classes as the app joins them: the AudioPlayer drives the
    /// Android TrackPlayer, which queues the tracks on ExoPlayer and binds the PlaybackService for
    /// audio focus. The host (examples/Start) acts on what the app starts, binds and broadcasts; the
    /// ExoPlayer stand-in plays nothing, so the tests report what the engine would.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class PlaybackTests : IAsyncLifetime
    {
        private readonly ServiceFixture service;
        /// <summary>
        /// This test's member session; its audio token and keys are used for direct service calls
        /// and to pick out this test's performance events.
        /// </summary>
        private IxsaZoAPI.MemberSession session;
        /// <summary>
        /// The count of the main looper's uncaught exceptions when the test began, so disposal
        /// checks only new ones.
        /// </summary>
        private int crashes;

        public PlaybackTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Each test plays as a member of its own.
        /// </summary>
        public async Task InitializeAsync()
        {
            session = await service.SignInNewMember();
            crashes = Looper.MainLooper.UncaughtExceptions.Count;
        }

        /// <summary>
        /// Signs out, and fails a test in which the main thread crashed.
        /// </summary>
        public Task DisposeAsync()
        {
            // Signing out comes before the crash check so a crash during sign-out also fails the
            // test.
            SignOut();
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
            return Task.CompletedTask;
        }

        private IxsaZoApplication App => service.App;

        private AudioPlayer AudioPlayer => App.AudioPlayer;

        private IxsaZo.Android.Application AndroidApp => service.Host.Application;

        /// <summary>
        /// The factory keeps every player it made; the last is the one the app now drives.
        /// </summary>
        private static SimpleExoPlayer Exo => ExoPlayerFactory.Players.Last();

        /// <summary>
        /// Single: the track player has one listener on ExoPlayer; calling its methods plays the
        /// engine's part.
        /// </summary>
        private static PlayerDefaultEventListener Engine => (PlayerDefaultEventListener)Exo.Listeners.Single();

        /// <summary>
        /// The queue as ExoPlayer holds it: a concatenating source of one extractor source per
        /// track, read as URIs in queue order.
        /// </summary>
        private static List<string> QueuedUris() =>
            ((DynamicConcatenatingMediaSource)Exo.MediaSource).MediaSources.Cast<ExtractorMediaSource>().Select(s => s.Uri.ToString()).ToList();

        [Fact]
        public async Task TuningInQueuesTheChannelsTracksOnExoPlayerAndStoppingLeavesThePlayerIdle()
        {
            var channel = App.GetChannel("calm-piano");
            await TuneIn(channel);

            // The same routine is fetched from the service with this session's keys and the
            // current network's connection class, so it matches what the app asked for.
            var routine = await App.Api.GetRadioRoutineByChannel(channel.Id, session.AudioToken, session.Key, session.Member.ApiKey,
                App.ActiveNetworkType.ConnectionClassString(), null, true, CancellationToken.None);
            // Both sides are sorted, so this checks that every routine track, and nothing else, is
            // queued, not their order.
            Assert.Equal(routine.Tracks.Select(t => t.GetTrackUri().AbsoluteUri).OrderBy(u => u), QueuedUris().OrderBy(u => u));
            // The player's current track is the head of the queue.
            Assert.Equal(QueuedUris().First(), AudioPlayer.Track.GetTrackUri().AbsoluteUri);
            Assert.True(AudioPlayer.IsPlaying);

            AudioPlayer.Stop();
            // Stop takes effect on ExoPlayer at once, while the player becomes idle only after the
            // engine reports.
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            Assert.True(AudioPlayer.IsIdle);
            // The player's audio effect session (an equaliser's) is closed with it.
            Assert.Contains(global::Android.App.Application.StartedIntents, intent => intent.Action == global::Android.Media.Audiofx.AudioEffect.ActionCloseAudioEffectControlSession
                && intent.GetIntExtra(global::Android.Media.Audiofx.AudioEffect.ExtraAudioSession, 0) == Exo.AudioSessionId);
        }

        [Fact]
        public async Task TuningInToTheChannelOnAirChangesNothingAndOnceStoppedResumesItsQueue()
        {
            var channel = App.GetChannel("calm-piano");
            await TuneIn(channel);
            // The queue object is kept to check later that it was neither rebuilt nor replaced.
            var queue = Exo.MediaSource;

            AudioPlayer.PlayChannel(channel, AudioPlayer.ChannelListContext.All);
            // Tuning in to the channel already playing keeps the same queue and keeps playing.
            Assert.Same(queue, Exo.MediaSource);
            Assert.True(Exo.PlayWhenReady);

            AudioPlayer.Stop();
            EngineReportsReady();
            // Once stopped and idle, the same channel resumes on its old queue rather than a new
            // one.
            AudioPlayer.PlayChannel(channel, AudioPlayer.ChannelListContext.All);
            await ServiceFixture.Eventually(() => AudioPlayer.IsPlaying);
            Assert.True(Exo.PlayWhenReady);
            Assert.Same(queue, Exo.MediaSource);
        }

        [Fact]
        public async Task ASkipMovesToTheNextQueuedTrackAndIsCountedByTheService()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            // Skip permission comes from the service, so the test waits until it allows one.
            await ServiceFixture.Eventually(() => AudioPlayer.CanSkip);
            // The second queued track is where the skip must land.
            var next = QueuedUris()[1];

            Assert.True(AudioPlayer.TrySkippingTrack());
            // A skip leaves the player buffering until the engine reports the move.
            Assert.True(AudioPlayer.IsBuffering);
            // The engine's part: the seek to the track's end runs into the next one, and the
            // skipped one then leaves the queue.
            Exo.CurrentPeriodIndex = 1;
            // Period index 1 with a period-transition discontinuity tells the player it entered
            // the next track; index 0 after it matches the queue once the skipped track is
            // removed.
            Engine.OnPositionDiscontinuity(ExoPlayer.DiscontinuityReasonPeriodTransition);
            Exo.CurrentPeriodIndex = 0;

            Assert.Equal(next, AudioPlayer.Track.GetTrackUri().AbsoluteUri);
            Assert.Equal(next, QueuedUris().First());
            // The service counts the skip: with a limit of 6, 5 would remain.
            await ServiceFixture.Eventually(() => SkipsRemaining() == AudioPlayer.SkipLimit - 1);
        }

        [Fact]
        public async Task PastTheSkipLimitASkipIsRefusedAndThePlayerKeepsItsTrack()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            await ServiceFixture.Eventually(() => AudioPlayer.CanSkip);
            // Uses every allowed skip, each counted by the service: after skip k, SkipLimit minus
            // k remain.
            for (var skips = 1; skips <= AudioPlayer.SkipLimit; skips++)
            {
                Assert.True(AudioPlayer.TrySkippingTrack());
                await ServiceFixture.Eventually(() => SkipsRemaining() == AudioPlayer.SkipLimit - skips);
            }

            // CanSkip turns false once the service reports none left.
            await ServiceFixture.Eventually(() => !AudioPlayer.CanSkip);
            // The last skip left the player buffering; the engine's report makes it playing again
            // before the refused skip.
            EngineReportsReady();
            var track = AudioPlayer.Track;

            Assert.False(AudioPlayer.TrySkippingTrack());
            // The refused skip keeps the very same track object.
            Assert.Same(track, AudioPlayer.Track);
            Assert.True(AudioPlayer.IsPlaying);
        }

        [Fact]
        public async Task TheSleepTimerFadesThePlayerOutAndStopsItAndTheNextPlayOnlyDisarmsIt()
        {
            try
            {
                await TuneIn(App.GetChannel("calm-piano"));

                // A sleep timer of one second.
                App.SleepTimerManager.SleepIn = TimeSpan.FromSeconds(1);
                Assert.True(App.SleepTimerManager.SleepTimerActive);
                // The timer fades first: volume drops below 0.9 while ExoPlayer still plays.
                await ServiceFixture.Eventually(() => Exo.Volume < 0.9f && Exo.PlayWhenReady);
                // The second argument gives the fade a longer wait than the default to end in a
                // stop.
                await ServiceFixture.Eventually(() => !Exo.PlayWhenReady, 15);
                // The fade ends at volume 0.
                Assert.Equal(0f, Exo.Volume);
                EngineReportsReady();
                Assert.True(AudioPlayer.IsIdle);

                AudioPlayer.Play();
                // The first Play after the timer's stop does not play; it only disarms the timer,
                // with StopAt back at its maximum.
                Assert.False(Exo.PlayWhenReady);
                Assert.Equal(DateTimeOffset.MaxValue, AudioPlayer.StopAt);
                AudioPlayer.Play();
                // The second Play plays again with the fade undone, at full volume.
                await ServiceFixture.Eventually(() => Exo.PlayWhenReady && Exo.Volume == 1f);
            }
            finally
            {
                // Disabled in finally so no armed timer stops a later test's player.
                App.SleepTimerManager.DisableSleepTimer();
            }
        }

        [Fact]
        public async Task MediaButtonsTogglePlaybackAndChangeToTheNextChannel()
        {
            await TuneIn(App.GetChannel("calm-piano"));

            // Play/pause on a playing channel stops it.
            PressMediaKey(Keycode.MediaPlayPause);
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            Assert.True(AudioPlayer.IsIdle);

            PressMediaKey(Keycode.MediaPlayPause);
            // Play/pause on an idle player starts it again.
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();

            PressMediaKey(Keycode.MediaNext);
            // Next tunes in the channel after calm-piano, which is baroque.
            await Playing(App.GetChannel("baroque"));
        }

        [Fact]
        public async Task AKeyReleaseAKeyTheReceiverDoesNotHandleAndAnotherBroadcastLeavePlaybackAsItIs()
        {
            await TuneIn(App.GetChannel("calm-piano"));

            // A key release is not acted on; only a press is.
            PressMediaKey(Keycode.MediaPlayPause, KeyEventActions.Up);
            // A key the receiver does not handle is ignored.
            PressMediaKey(Keycode.Search);
            // A broadcast to the receiver that is not a media button is ignored too.
            AndroidApp.SendBroadcast(new Intent(AndroidApp, typeof(MusicIntentReceiver)).SetAction(Intent.ActionView));
            RunHost();

            Assert.True(Exo.PlayWhenReady);
            Assert.True(AudioPlayer.IsPlaying);
            Assert.Equal("calm-piano", AudioPlayer.CurrentChannel.Key);
        }

        [Fact]
        public async Task TheHeadsetHookTogglesThroughTheReceiverAsThroughTheMediaSession()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            // The media session callback receives the same media-button intents the receiver gets.
            var session = new MusicIntentReceiver.MediaSessionCallback();

            // True means the session handled the key; the hook press stops the player.
            Assert.True(session.OnMediaButtonEvent(MediaButton(Keycode.Headsethook, KeyEventActions.Down)));
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            session.OnMediaButtonEvent(MediaButton(Keycode.Headsethook, KeyEventActions.Down));
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();

            // The same hook sent as a broadcast toggles the player the same way.
            PressMediaKey(Keycode.Headsethook);
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            PressMediaKey(Keycode.Headsethook);
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
        }

        [Fact]
        public async Task HeadphonesBecomingNoisyStopPlaybackWhilePluggingThemInChangesNothing()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            var receiver = new HeadphonesIntentReceiver();

            // Plugging headphones in leaves playback alone.
            receiver.OnReceive(AndroidApp, new Intent("android.intent.action.HEADSET_PLUG"));
            Assert.True(Exo.PlayWhenReady);

            // Unplugged: the system's broadcast reaches the receiver the app registered while playing.
            Context.DeliverBroadcast(new Intent(AudioManager.ActionAudioBecomingNoisy));
            // The noisy broadcast stops ExoPlayer; the engine's report then makes the player idle.
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            Assert.True(AudioPlayer.IsIdle);
        }

        [Fact]
        public async Task GoingOfflineWhilePlayingIsHeardAndNoChannelTunesInUntilTheNetworkIsBack()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            try
            {
                // No active network: the app counts itself offline.
                ConnectivityManager.SetActiveNetwork(null);
                Assert.True(App.IsOffline);
                // Tuning in while offline does nothing; the old channel stays current.
                AudioPlayer.PlayChannel(App.GetChannel("baroque"), AudioPlayer.ChannelListContext.All);
                Assert.Equal("calm-piano", AudioPlayer.CurrentChannel.Key);

                ConnectivityManager.SetActiveNetwork(ConnectivityType.Wifi);
                // Wi-Fi restored is seen as the active network type.
                Assert.Equal(IxsaZoApplication.NetworkType.WiFi, App.ActiveNetworkType);
                await TuneIn(App.GetChannel("baroque"));
            }
            finally
            {
                // Ethernet is restored for later tests in finally.
                ConnectivityManager.SetActiveNetwork(ConnectivityType.Ethernet);
            }
        }

        [Fact]
        public async Task ATuneInStreamsAtTheQualityOfTheNetworkItIsOn()
        {
            try
            {
                // The service's defaults (stubs/Server/data.json): 48 kbit/s on cellular, 96 on Wi-Fi.
                ConnectivityManager.SetActiveNetwork(ConnectivityType.Mobile);
                await TuneIn(App.GetChannel("calm-piano"));
                // Every queued track URI has the cellular rate as a path segment.
                Assert.All(QueuedUris(), uri => Assert.Contains("/audio/48/", uri));

                ConnectivityManager.SetActiveNetwork(ConnectivityType.Wifi);
                // A tune-in on another channel builds a new queue at the Wi-Fi rate.
                await TuneIn(App.GetChannel("baroque"));
                Assert.All(QueuedUris(), uri => Assert.Contains("/audio/96/", uri));
            }
            finally
            {
                ConnectivityManager.SetActiveNetwork(ConnectivityType.Ethernet);
            }
        }

        [Fact]
        public async Task ABluetoothSpeakerConnectingRestartsPlaybackAndItsDisconnectingStopsIt()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            // A device of the audio/video major class, as a speaker is.
            var speaker = new BluetoothDevice("Car speaker", "00:11:22:33:44:55", new BluetoothClass(MajorDeviceClass.AudioVideo));

            // The restart stops the player, then plays again once it is idle; the engine reports
            // the stop only when the test plays its part, after the restart's play has come, so
            // the listener presses play on the speaker.
            Context.DeliverBroadcast(new Intent(BluetoothDevice.ActionAclConnected).PutExtra(BluetoothDevice.ExtraDevice, speaker));
            Assert.False(Exo.PlayWhenReady);
            // The engine reports the stop, so the player is idle before the listener's play.
            EngineReportsReady();
            PressMediaKey(Keycode.MediaPlayPause);
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();

            // The speaker disconnecting stops the player, which is idle after the engine reports.
            Context.DeliverBroadcast(new Intent(BluetoothDevice.ActionAclDisconnected).PutExtra(BluetoothDevice.ExtraDevice, speaker));
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            Assert.True(AudioPlayer.IsIdle);
        }

        [Fact]
        public async Task TheNotificationAndTheMediaSessionShowTheChannelItsTrackAndTheButtons()
        {
            var channel = App.GetChannel("calm-piano");
            await TuneIn(channel);
            // The host's NotificationManager keeps posted notifications by id.
            var notifications = (NotificationManager)AndroidApp.GetSystemService(Context.NotificationService);

            // Waits until the one posted notification shows the current track title as its text.
            await ServiceFixture.Eventually(() => notifications.Posted.Values.SingleOrDefault()?.Extras.GetString(Notification.ExtraText) == AudioPlayer.Track.TrackTitle);
            var notification = notifications.Posted.Values.Single();
            // The notification's title is the channel name.
            Assert.Equal(channel.Name, notification.Extras.GetString(Notification.ExtraTitle));
            // A radio track airs at its time, so it can be stopped, not paused.
            Assert.Equal(new[] { Resource.String.previous, Resource.String.stop, Resource.String.next }.Select(AndroidApp.GetString), notification.Actions.Select(action => action.Title));
            // Tapping the notification opens MainActivity.
            Assert.Equal(typeof(MainActivity).FullName, notification.ContentIntent.Intent.Component.ClassName);

            // The service exposes its media session through its session token.
            var session = ((MediaSessionCompat.Token)PlaybackService.SessionToken).Session;
            // Media session metadata puts the track title under artist and the channel name under
            // title.
            await ServiceFixture.Eventually(() => session.Metadata?.GetString(MediaMetadata.MetadataKeyArtist) == AudioPlayer.Track.TrackTitle);
            Assert.Equal(channel.Name, session.Metadata.GetString(MediaMetadata.MetadataKeyTitle));
            Assert.Equal(PlaybackStateCompat.StatePlaying, session.PlaybackState.State);

            // The next and stop buttons, tapped, reach the player.
            notification.Actions[2].ActionIntent.Send();
            // The notification's next action tunes in baroque.
            await Playing(App.GetChannel("baroque"));
            // The notification was rebuilt for the new channel, so the stop action, second of
            // three, is sent from the newest one.
            notifications.Posted.Values.Single().Actions[1].ActionIntent.Send();
            RunHost();
            Assert.False(Exo.PlayWhenReady);
        }

        [Fact]
        public async Task TheMediaBrowserListsTheChannelsAndPlaysTheOnePicked()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            // A media browser asks the service for its root, here as a car's package.
            var root = PlaybackService.OnGetRoot("com.example.car", 0, null);

            // Popular, all and favourite channels.
            var lists = Browse(root.RootId);
            // The root lists three browsable lists in this order.
            Assert.Equal(new[] { Resource.String.popular, Resource.String.allChannels, Resource.String.favoriteChannels }.Select(AndroidApp.GetString), lists.Select(item => item.Description.Title));
            // The second list holds all channels.
            var all = Browse(lists[1].Description.MediaId);
            // All channels appear in the app's own order.
            Assert.Equal(App.AllChannels.Select(channel => channel.Name), all.Select(item => item.Description.Title));

            var picked = all.Single(item => item.Description.Title == "Baroque Mornings").Description;
            ((MediaSessionCompat.Token)PlaybackService.SessionToken).Session.SessionCallback.OnPlayFromMediaId(picked.MediaId, picked.Extras);
            await Playing(App.GetChannel("baroque"));
        }

        [Fact]
        public async Task PlacedWidgetsShowTheChannelOnAirAndTheirButtonsReachThePlayer()
        {
            // Both widgets are placed before tuning in, so their views come from playback updates.
            var bar = AppWidgetManager.Place(AndroidApp, typeof(BarWidgetProvider));
            var tile = AppWidgetManager.Place(AndroidApp, typeof(TileWidgetProvider));
            var channel = App.GetChannel("calm-piano");
            await TuneIn(channel);

            await ServiceFixture.Eventually(() =>
            {
                RunHost();
                // The host runs until the bar's top line shows the current track's display title.
                return AppWidgetManager.Views.TryGetValue(bar, out var views) && views.Texts.GetValueOrDefault(Resource.Id.topLine) == AudioPlayer.Track?.DisplayTitle;
            });
            var barViews = AppWidgetManager.Views[bar];
            Assert.Equal(channel.Name, barViews.Texts[Resource.Id.radioPlayingStripTitle]);
            // The playing strip is visible and titled with the channel's name.
            Assert.Equal(ViewStates.Visible, barViews.Visibility[Resource.Id.radioPlayingStrip]);
            // The bar puts its art on the art view that it shows.
            Assert.Equal(ViewStates.Visible, barViews.Visibility[Resource.Id.sharedArt]);
            // The bar's art view is shown and has an image set.
            Assert.True(barViews.Images.ContainsKey(Resource.Id.sharedArt));
            // A channel can't pause, so the tile shows stop.
            Assert.Equal(Resource.Drawable.icon_stop_remote, AppWidgetManager.Views[tile].Images[Resource.Id.sharedPlayPauseButton]);
            // Every view of the tile's layout shows what the tile sets.
            var tileViews = AppWidgetManager.Views[tile];
            // The tile's layout is inflated on the main looper and every view in it listed.
            var tileLayout = ServiceFixture.Descendants(Looper.MainLooper.Invoke(() => LayoutInflater.From(AndroidApp).Inflate(tileViews.LayoutId, null))).ToList();
            // Each image and text view of the layout has a value set by the tile, so none shows
            // the layout's default.
            Assert.All(tileLayout.OfType<ImageView>(), image => Assert.True(tileViews.Images.ContainsKey(image.Id)));
            Assert.All(tileLayout.OfType<TextView>(), text => Assert.True(tileViews.Texts.ContainsKey(text.Id)));

            // The tile's play/pause button sends its media key to the app's receiver.
            AppWidgetManager.Click(tile, Resource.Id.sharedPlayPauseButtonArea);
            RunHost();
            // The tile's button stops the player.
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            // Once idle, the tile's button changes to play.
            await ServiceFixture.Eventually(() => { RunHost(); return Equals(AppWidgetManager.Views[tile].Images[Resource.Id.sharedPlayPauseButton], Resource.Drawable.icon_play_remote); });
            AppWidgetManager.Click(tile, Resource.Id.sharedPlayPauseButtonArea);
            // A second click plays the channel again.
            await Playing(channel);

            // A playlist's track can pause, so the tile shows pause.
            await AudioPlayer.PlayPlaylist(await App.Api.GetPlaylistDetail("deep-focus", CancellationToken.None));
            // Playing a playlist turns the tile's button to pause.
            await ServiceFixture.Eventually(() => { RunHost(); return Equals(AppWidgetManager.Views[tile].Images[Resource.Id.sharedPlayPauseButton], Resource.Drawable.icon_pause_remote); });
        }

        [Fact]
        public async Task AudioFocusLostToACallPausesThePlayerAndGivenBackPlaysOnAndADuckLowersTheVolume()
        {
            await TuneIn(App.GetChannel("calm-piano"));

            // A transient loss, as for a call, stops ExoPlayer.
            AudioManager.ChangeFocus(AudioFocus.LossTransient);
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            AudioManager.ChangeFocus(AudioFocus.Gain);
            // Gaining focus back plays the same channel again.
            await Playing(App.GetChannel("calm-piano"));

            AudioManager.ChangeFocus(AudioFocus.LossTransientCanDuck);
            // Ducking lowers the volume to 0.1 while playing goes on.
            Assert.Equal(0.1f, Exo.Volume);
            Assert.True(Exo.PlayWhenReady);
            AudioManager.ChangeFocus(AudioFocus.Gain);
            // Gaining focus back restores full volume.
            Assert.Equal(1f, Exo.Volume);

            // A call while the player is stopped leaves it stopped.
            AudioPlayer.Stop();
            EngineReportsReady();
            AudioManager.ChangeFocus(AudioFocus.LossTransient);
            AudioManager.ChangeFocus(AudioFocus.Gain);
            RunHost();
            // Focus lost and regained while stopped does not start playback.
            Assert.False(Exo.PlayWhenReady);
        }

        [Fact]
        public async Task ThePlaybackServicesActionsPlayPauseStopChangeChannelAndExit()
        {
            await TuneIn(App.GetChannel("calm-piano"));

            StartPlaybackService(PlaybackService.ActionPause);
            // Pause stops ExoPlayer; the engine's report makes the player idle.
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();

            StartPlaybackService(PlaybackService.ActionPlay);
            // Play on the idle player starts it again.
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();
            // Play acts only on an idle player, so a second one changes nothing.
            StartPlaybackService(PlaybackService.ActionPlay);
            Assert.True(Exo.PlayWhenReady);
            Assert.True(AudioPlayer.IsPlaying);

            StartPlaybackService(PlaybackService.ActionNext);
            // Next tunes in baroque; previous goes back to calm-piano.
            await Playing(App.GetChannel("baroque"));
            StartPlaybackService(PlaybackService.ActionPrevious);
            await Playing(App.GetChannel("calm-piano"));

            var notifications = (NotificationManager)AndroidApp.GetSystemService(Context.NotificationService);
            // The notification posted before the stop, kept to see it replaced.
            var paused = notifications.Posted.Values.SingleOrDefault();
            StartPlaybackService(PlaybackService.ActionStop);
            Assert.False(Exo.PlayWhenReady);
            EngineReportsReady();
            // Stopped, the player's notification is posted anew, dismissible (the service
            // rebuilds it in the background), and stays until the service exits.
            await ServiceFixture.Eventually(() => notifications.Posted.Values.SingleOrDefault() is { } stopped && stopped != paused);
            Notification posted;
            // Polls every 300 ms until two reads in a row see the same notification, so the
            // background rebuild has settled before exit.
            do
            {
                posted = notifications.Posted.Values.Single();
                await Task.Delay(300);
            }
            while (posted != notifications.Posted.Values.Single());
            StartPlaybackService(PlaybackService.ActionExit);
            // Exit removes the notification.
            Assert.Empty(notifications.Posted);

            // An exit while playing leaves no notification once the player reports its stop.
            StartPlaybackService(PlaybackService.ActionPlay);
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();
            // Waits for the playing notification before exiting.
            await ServiceFixture.Eventually(() => notifications.Posted.Count == 1);
            StartPlaybackService(PlaybackService.ActionExit);
            Assert.Empty(notifications.Posted);
            // The stop reported after exit must not post a notification again; the delay gives a
            // background rebuild time to show up.
            AudioPlayer.Stop();
            EngineReportsReady();
            await Task.Delay(300);
            Assert.Empty(notifications.Posted);

            // Nor when the player reports its stop first, as on a device, while the service
            // rebuilds its notification.
            StartPlaybackService(PlaybackService.ActionPlay);
            await ServiceFixture.Eventually(() => Exo.PlayWhenReady);
            EngineReportsReady();
            await ServiceFixture.Eventually(() => notifications.Posted.Count == 1);
            // This time the engine reports the stop before exit is sent.
            AudioPlayer.Stop();
            EngineReportsReady();
            StartPlaybackService(PlaybackService.ActionExit);
            await Task.Delay(300);
            Assert.Empty(notifications.Posted);

            // A widget set up while the player is idle has the service post its notification.
            StartPlaybackService(PlaybackService.ActionSetupWidget);
            // The second argument gives the widget setup a longer wait than the default.
            await ServiceFixture.Eventually(() => notifications.Posted.Count == 1, 5);
            // Exit clears the notification for later tests.
            StartPlaybackService(PlaybackService.ActionExit);
        }

        /// <summary>
        /// The app swiped away from the recent apps: playback stops, and the service with it once
        /// the player no longer binds it; the next tune-in starts the service anew.
        /// </summary>
        [Fact]
        public async Task TheAppSwipedAwayStopsPlaybackAndItsServiceAndTheNextTuneInStartsItAnew()
        {
            await TuneIn(App.GetChannel("calm-piano"));
            // The service instance is kept to check it was destroyed and not reused.
            var stopped = PlaybackService;

            // Called as the system calls it when the app leaves recent apps, here with no root
            // intent.
            Looper.MainLooper.Invoke(() => stopped.OnTaskRemoved(null));
            // The host acts on the unbinding and stopping this causes.
            RunHost();

            Assert.True(stopped.IsDestroyed);
            Assert.True(AudioPlayer.IsIdle);
            await TuneIn(App.GetChannel("baroque"));
            // The next tune-in brings up a new service instance.
            Assert.NotSame(stopped, PlaybackService);
        }

        [Fact]
        public async Task LoggingOutStopsPlaybackAndWithoutASessionNothingPlays()
        {
            await TuneIn(App.GetChannel("calm-piano"));

            new AccountViewModel(App).Logout();
            // Logout ends once the app holds no session.
            await ServiceFixture.Eventually(() => App.MemberSession == null);
            Assert.False(Exo.PlayWhenReady);
            Assert.True(AudioPlayer.IsIdle);
            // Logging out leaves the player idle and with no track.
            Assert.Null(AudioPlayer.Track);

            var states = new List<BaseAudioPlayer.PlayerState>();
            void OnChanged(object sender, PropertyChangedEventArgs args)
            {
                // Records each State change the player announces.
                if (args.PropertyName == nameof(AudioPlayer.State)) states.Add(AudioPlayer.State);
            }
            AudioPlayer.PropertyChanged += OnChanged;
            try
            {
                AudioPlayer.PlayChannel(App.GetChannel("baroque"), AudioPlayer.ChannelListContext.All);
                // Two changes are expected: it tries, then gives up.
                await ServiceFixture.Eventually(() => states.Count == 2);
            }
            finally
            {
                // Unsubscribed in finally so the handler does not stay on the shared player.
                AudioPlayer.PropertyChanged -= OnChanged;
            }
            // Without a session, a tune-in goes to buffering and back to idle, and sets no track.
            Assert.Equal(new[] { BaseAudioPlayer.PlayerState.Buffering, BaseAudioPlayer.PlayerState.Idle }, states);
            Assert.False(Exo.PlayWhenReady);
            Assert.Null(AudioPlayer.Track);
        }

        [Fact]
        public async Task APlaylistsLongPressMenuPlaysFollowsSharesAndUnfollowsItWithUndo()
        {
            // A long press on the playlist's cell in the playlists screen opens its menu.
            var chat = new global::Android.Content.PM.ResolveInfo { ActivityInfo = new global::Android.Content.PM.ActivityInfo { PackageName = "com.example.chat", Name = "com.example.chat.Share" } };
            // Launched without a link, so the main screen opens as from the launcher.
            service.Host.Launch();
            RunHost();
            var main = service.Host.Top<MainActivity>();
            try
            {
                // Navigation runs on the main looper, as UI code must.
                Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeyPlaylists));
                View cell = null;
                // Finds the cell whose name label reads Sleep Well among the active fragment's
                // views, searched on the main looper.
                await ServiceFixture.Eventually(() => (cell = Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(main.ActiveFragment.View)
                    .FirstOrDefault(view => view.FindViewById<TextView>(Resource.Id.channel_name_label)?.Text == "Sleep Well"))) != null);
                Looper.MainLooper.Invoke(() => cell.PerformLongClick());
                RunHost();
                // The menu is the dialog most recently shown.
                var menu = global::Android.App.Dialog.Shown.Last();
                // Waits for the menu to show the playlist's name.
                await ServiceFixture.Eventually(() => menu.FindViewById<TextView>(Resource.Id.playlist_name_label).Text == "Sleep Well");

                Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.playback_container).PerformClick());
                // Choosing play dismisses the menu.
                Assert.False(menu.IsShowing);
                await ServiceFixture.Eventually(() =>
                {
                    RunHost();
                    // A playlist plays, so CurrentPlaylist, not a channel, names it.
                    return Exo.PlayWhenReady && AudioPlayer.CurrentPlaylist?.Slug == "sleep-well" && AudioPlayer.Track != null;
                });
                EngineReportsReady();

                Looper.MainLooper.Invoke(() => cell.PerformLongClick());
                RunHost();
                menu = global::Android.App.Dialog.Shown.Last();
                // The menu offers follow while the playlist is not followed.
                await ServiceFixture.Eventually(() => menu.FindViewById<TextView>(Resource.Id.follow_text_view).Text == main.GetString(Resource.String.playlist_follow));
                Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.follow_container).PerformClick());
                // The followed list shows sleep-well once the follow reaches the model.
                await ServiceFixture.Eventually(() => App.FollowedPlaylistsModel.FollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering.FollowDate).Any(followed => followed.Slug == "sleep-well"));

                Looper.MainLooper.Invoke(() => cell.PerformLongClick());
                RunHost();
                menu = global::Android.App.Dialog.Shown.Last();
                await ServiceFixture.Eventually(() => menu.FindViewById<TextView>(Resource.Id.playlist_name_label).Text == "Sleep Well");
                // A chat app is made resolvable so the share intent has somewhere to go.
                global::Android.Content.PM.PackageManager.InstalledActivities.Add(chat);
                Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.share_container).PerformClick());
                // The share intent is plain text ending with the playlist's slug.
                Assert.EndsWith("/sleep-well", global::Android.App.Application.StartedIntents.Last().GetStringExtra(Intent.ExtraText));
                Assert.Equal("text/plain", global::Android.App.Application.StartedIntents.Last().Type);

                // Unfollowing offers Undo, which follows it again.
                Looper.MainLooper.Invoke(() => cell.PerformLongClick());
                RunHost();
                menu = global::Android.App.Dialog.Shown.Last();
                // Now followed, the menu offers unfollow.
                await ServiceFixture.Eventually(() => menu.FindViewById<TextView>(Resource.Id.follow_text_view).Text == main.GetString(Resource.String.playlist_unfollow));
                Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.follow_container).PerformClick());
                await ServiceFixture.Eventually(() => !App.FollowedPlaylistsModel.FollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering.FollowDate).Any(followed => followed.Slug == "sleep-well"));
                // Unfollowing shows a snackbar naming the playlist, with one button.
                var undo = global::Android.Support.Design.Widget.Snackbar.Shown.Last().View;
                Assert.Equal(main.GetString(Resource.String.playlist_unfollowed_message, "Sleep Well"), undo.FindViewById<TextView>(Resource.Id.snackbar_text).Text);
                // The snackbar's single button is Undo; it follows the playlist again.
                Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(undo).OfType<Button>().Single().PerformClick());
                await ServiceFixture.Eventually(() => App.FollowedPlaylistsModel.FollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering.FollowDate).Any(followed => followed.Slug == "sleep-well"));
            }
            finally
            {
                // The chat app is removed and the main task finished, so later tests start clean.
                global::Android.Content.PM.PackageManager.InstalledActivities.Remove(chat);
                Looper.MainLooper.Invoke(main.FinishAffinity);
                RunHost();
            }
        }

        [Fact]
        public async Task APlaybacksStartAndEndReachTheServiceAsPerformanceEvents()
        {
            var channel = App.GetChannel("calm-piano");
            await TuneIn(channel);
            // The track's id is kept to match the recorded events.
            var track = AudioPlayer.Track.Id;
            AudioPlayer.Stop();

            // The reporter sends what it recorded on its timer, two minutes apart, and at once when
            // the app starts again.
            await service.StartAgain();

            await ServiceFixture.Eventually(() =>
            {
                // Reads every performance event the service recorded and keeps the payloads for
                // this audio token, track and channel; both a start and an end action must be
                // among them.
                var actions = JArray.Parse(service.Get("/test/performance_events").Result)
                    .Select(e => e["payload"])
                    .Where(p => (string)p["audio_token"] == session.AudioToken && (long)p["track_id"] == track && (long?)p["channel_id"] == channel.Id)
                    .Select(p => (string)p["action"]);
                return actions.Contains("start") && actions.Contains("end");
            });
        }

        /// <summary>
        /// Tunes in as a tap on the channel in the list of all channels does.
        /// </summary>
        private Task TuneIn(IxsaZoAPI.Channel channel)
        {
            // Tunes in through the list of all channels, as a tap does.
            AudioPlayer.PlayChannel(channel, AudioPlayer.ChannelListContext.All);
            return Playing(channel);
        }

        /// <summary>
        /// Waits, the host acting meanwhile, until ExoPlayer is told to play the channel's tracks;
        /// then the engine reports that it plays.
        /// </summary>
        private async Task Playing(IxsaZoAPI.Channel channel)
        {
            await ServiceFixture.Eventually(() =>
            {
                RunHost();
                // The channel key check keeps a previous channel's playback from satisfying the
                // wait.
                return Exo.PlayWhenReady && AudioPlayer.CurrentChannel?.Key == channel.Key && AudioPlayer.Track != null;
            });
            // The engine's report turns the player from buffering to playing.
            EngineReportsReady();
            Assert.True(AudioPlayer.IsPlaying);
        }

        /// <summary>
        /// The engine's part: ExoPlayer reports that it is ready, playing if told to play.
        /// </summary>
        private static void EngineReportsReady() => Engine.OnPlayerStateChanged(Exo.PlayWhenReady, ExoPlayer.StateReady);

        /// <summary>
        /// The host's part: it acts on what the app has started, bound or broadcast.
        /// </summary>
        private void RunHost() => service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));

        private Intent MediaButton(Keycode key, KeyEventActions action)
        {
            // A media-button intent addressed to MusicIntentReceiver, carrying a KeyEvent of the
            // given action and key; sent as a broadcast or handed straight to the session
            // callback.
            var intent = new Intent(AndroidApp, typeof(MusicIntentReceiver)).SetAction(Intent.ActionMediaButton);
            intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(action, key));
            return intent;
        }

        /// <summary>
        /// A media button pressed: its broadcast reaches the app's receiver through the host.
        /// </summary>
        private void PressMediaKey(Keycode key, KeyEventActions action = KeyEventActions.Down)
        {
            // The broadcast reaches the receiver only once the host runs it.
            AndroidApp.SendBroadcast(MediaButton(key, action));
            RunHost();
        }

        private void StartPlaybackService(string action)
        {
            // Starts PlaybackService with the given action as the system would, then runs the host
            // so the service handles it.
            var intent = new Intent(AndroidApp, typeof(PlaybackService));
            intent.SetAction(action);
            AndroidApp.StartService(intent);
            RunHost();
        }

        /// <summary>
        /// Single: exactly one PlaybackService must be running; it throws when none is.
        /// </summary>
        private PlaybackService PlaybackService => service.Host.Services.OfType<PlaybackService>().Single();

        /// <summary>
        /// A media browser's part (such as a car's): the items the service lists under a media id.
        /// </summary>
        private List<MediaBrowserCompat.MediaItem> Browse(string mediaId)
        {
            // The service sends its children through the result; Sent holds what it sent.
            var result = new MediaBrowserServiceCompat.Result();
            PlaybackService.OnLoadChildren(mediaId, result);
            return ((IEnumerable<MediaBrowserCompat.MediaItem>)result.Sent).ToList();
        }

        /// <summary>
        /// The service's count of skips left for this member.
        /// </summary>
        private long SkipsRemaining() => App.Api.GetSkipRuleset(CancellationToken.None).Result.SkipsRemaining;

        /// <summary>
        /// Leaves the player as the tests find it: stopped, its queue emptied, nobody signed in.
        /// </summary>
        private void SignOut()
        {
            Looper.MainLooper.Invoke(() => App.MemberSession = null);
            // The host acts on what the cleared session made the app start, bind or broadcast.
            RunHost();
        }
    }
}
