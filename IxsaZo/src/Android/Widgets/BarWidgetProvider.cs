/*
 * Renders the bar home-screen widget for every placed instance of this provider. DataUpdated picks
 * a display mode from the member session, the ad state and the view model's radio, playlist or
 * on-demand state, and sets which layout regions are visible. It then writes text for the track,
 * channel or playlist, or a special player state, along with the button icons and media-key click
 * intents. Finally it pushes each RemoteViews to the widget manager. The artwork pixel size is
 * cached in a static field that all instances share.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.Android.Support;
using IxsaZo.Android.ViewModels;
using System;
using System.Reactive.Linq;

namespace IxsaZo.Android.Widgets
{
    [BroadcastReceiver]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/bar_widget")]
    [UsedImplicitly]
    public sealed class BarWidgetProvider : BaseWidgetProvider
    {
        // Each value chooses which layout regions SetDisplayMode shows and hides. Empty covers
        // three cases: no member session, a radio or playlist mode with no current channel or
        // playlist, and no playing track outside those modes.
        private enum DisplayMode
        {
            Empty,
            RadioIdle,
            RadioJustTunedIn,
            RadioPlaying,
            PlaylistIdle,
            PlaylistJustTunedIn,
            PlaylistPlaying,
            OnDemand,
            VideoAd
        }

        // This cache is static, so every provider instance shares it. It stays null until ArtSize
        // is first read, and DataUpdated refills it when it holds 0.
        private static int? artSize;

        // The first read loads the dimension and stores it through the assignment expression.
        // Later reads return the cached value without going back to resources.
        protected override int ArtSize => artSize ?? (artSize = AndroidApp.Resources.GetDimensionPixelSize(Resource.Dimension.bar_widget_artwork_size)).Value;

        protected override FlurryHelper.WidgetType FlurryWidgetType => FlurryHelper.WidgetType.BarWidget;

        protected override FlurryHelper.TuneInOrigins FlurryTuneInOrigin => FlurryHelper.TuneInOrigins.BarWidget;

        // Writes to the same text views happen in a set order, and later writes override earlier
        // ones. Track text is written first, then the channel or playlist strip text, then
        // special-state text, which replaces the top and bottom lines when there is no relevant
        // player info.
        protected override void DataUpdated(Context context)
        {
            var componentName = new ComponentName(AndroidApp, Class);
            // If no widgets of this class are placed, the array is empty and nothing is updated.
            var widgetIds = WidgetManager.GetAppWidgetIds(componentName);

            // workaround for "Parameter rect passed to Bitmap.createBitmap must... etc"
            if (artSize == 0)
                artSize = AndroidApp.Resources.GetDimensionPixelSize(Resource.Dimension.bar_widget_artwork_size);

            // Every widget id gets a fresh RemoteViews built from the layout. Anything not set
            // here keeps the layout's default, not what a previous update set.
            foreach (var widgetId in widgetIds)
            {
                var views = new RemoteViews(AndroidApp.PackageName, Resource.Layout.bar_widget);

                SetDisplayMode(views);
                PopulateArtwork(context, views, widgetIds);

                if (ViewModel.PlayingTrack != null)
                {
                    // This is true only when neither radio nor playlist mode is active. In that
                    // case the track text goes to the on-demand line ids instead of the shared top
                    // and bottom lines.
                    var onlyRadio = !ViewModel.IsRadioMode && !ViewModel.IsPlaylistMode;
                    SetTrackInfo(views, ViewModel.PlayingTrack, onDemand: onlyRadio);
                }

                if (ViewModel.IsRadioMode)
                {
                    var channel = ViewModel.CurrentChannel;
                    if (channel != null)
                    {
                        SetChannelLikeInfo(views, channel.Name, channel.ChannelDirector);
                    }
                }

                // Both mode flags are checked on their own. If both were true, the playlist text
                // written here would overwrite the channel text in the same strip views.
                if (ViewModel.IsPlaylistMode)
                {
                    var playlist = ViewModel.CurrentPlaylist;
                    if (playlist != null)
                    {
                        // The curator's name fills the "tuned in by" description line.
                        SetChannelLikeInfo(views, playlist.Name, playlist.Curator.Name);
                    }
                }

                // This runs after SetTrackInfo and targets the same line ids. As a result, with no
                // relevant player info the special-state text replaces any track title and clears
                // the artist line.
                if (ViewModel.RelevantPlayerInfo == null)
                {
                    SetSpecialStateInfo(views, onDemand: !ViewModel.IsRadioMode && !ViewModel.IsPlaylistMode);
                }

                // In the ad state this update sets no button icons and no button click intents.
                if (!InAdState)
                {
                    // The icon is chosen in order. An idle player shows play; otherwise it shows
                    // pause when pausing is possible, and stop when it is not.
                    var iconResource =
                            ViewModel.PlayerInIdleState ? Resource.Drawable.icon_play_remote :
                            ViewModel.CanPause          ? Resource.Drawable.icon_pause_remote : Resource.Drawable.icon_stop_remote;

                    views.SetImageViewResource(Resource.Id.sharedPlayPauseButton, iconResource);
                    // The tune button shows the tune icon when idle and the play icon otherwise.
                    // Both it and the play/pause area send the same MediaPlayPause key.
                    views.SetImageViewResource(Resource.Id.sharedTuneButton, ViewModel.PlayerInIdleState ? Resource.Drawable.icon_tune : Resource.Drawable.icon_play);
                    views.SetOnClickPendingIntent(Resource.Id.sharedPlayPauseButtonArea, BuildMediaKeyPendingIntent(Keycode.MediaPlayPause));
                    views.SetOnClickPendingIntent(Resource.Id.sharedTuneButton, BuildMediaKeyPendingIntent(Keycode.MediaPlayPause));
                    // The skip and previous buttons map to the MediaNext and MediaPrevious keys.
                    views.SetOnClickPendingIntent(Resource.Id.sharedSkipButton, BuildMediaKeyPendingIntent(Keycode.MediaNext));
                    views.SetOnClickPendingIntent(Resource.Id.sharedPreviousButton, BuildMediaKeyPendingIntent(Keycode.MediaPrevious));
                }

                // The open-app intent is attached to the background, the artwork and the info
                // area, whatever the ad state.
                views.SetOnClickPendingIntent(BuildOpenAppPendingIntent(), new int[] { Resource.Id.background, Resource.Id.artwork, Resource.Id.infoArea });

                WidgetManager.UpdateAppWidget(widgetId, views);
            }
        }

        // The onDemand flag picks the on-demand line ids or the shared top and bottom lines. A
        // null artist or title is written as an empty string, so text from the layout is cleared
        // instead of left in place.
        private static void SetTrackInfo(RemoteViews views, IxsaZoAPI.Track track, bool onDemand)
        {
            var titleResource = onDemand ? Resource.Id.onDemandTopLine : Resource.Id.topLine;
            var artistResource = onDemand ? Resource.Id.onDemandBottomLine : Resource.Id.bottomLine;

            views.SetTextViewText(artistResource, track.DisplayArtist ?? string.Empty);
            views.SetTextViewText(titleResource, track.DisplayTitle ?? string.Empty);
        }

        // The checks run in priority order: no session gives Empty, then the ad state gives
        // VideoAd, then radio mode, then playlist mode, then on-demand. Example: radio mode,
        // channel set, player not idle and PlayingTrack null gives RadioJustTunedIn; with a track
        // present it gives RadioPlaying.
        private void SetDisplayMode(RemoteViews views)
        {
            var mode = App.MemberSession == null ? DisplayMode.Empty :
                       InAdState ? DisplayMode.VideoAd :
                       ViewModel.IsRadioMode ? (ViewModel.CurrentChannel == null ? DisplayMode.Empty :
                                                ViewModel.PlayerInIdleState ? DisplayMode.RadioIdle :
                                                ViewModel.PlayingTrack != null ? DisplayMode.RadioPlaying : DisplayMode.RadioJustTunedIn) :
                       ViewModel.IsPlaylistMode ? (ViewModel.CurrentPlaylist == null ? DisplayMode.Empty :
                                                   ViewModel.PlayerInIdleState ? DisplayMode.PlaylistIdle :
                                                   ViewModel.PlayingTrack != null ? DisplayMode.PlaylistPlaying : DisplayMode.PlaylistJustTunedIn) :
                       ViewModel.PlayingTrack == null ? DisplayMode.Empty :
                       DisplayMode.OnDemand;

            // Each case hides the regions that compete with its own and shows its own set.
            // PlaylistJustTunedIn uses the same hide and show lists as PlaylistPlaying.
            switch (mode)
            {
                // Empty hides only the shared art and ad UI and shows the plain artwork and
                // container. The strips are left at their layout default visibility.
                case DisplayMode.Empty:
                    views.Hide(Resource.Id.sharedArt, Resource.Id.AdUI);
                    views.Show(Resource.Id.artwork, Resource.Id.container);
                    break;

                case DisplayMode.RadioIdle:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioJustTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.offlineMessageOverlay, Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.AdUI);
                    views.Show(Resource.Id.sharedArt, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.sharedAd);
                    break;

                case DisplayMode.RadioJustTunedIn:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.offlineMessageOverlay, Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.AdUI);
                    views.Show(Resource.Id.sharedArt, Resource.Id.radioJustTunedInStrip, Resource.Id.sharedAd);
                    break;

                case DisplayMode.RadioPlaying:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioJustTunedInStrip, Resource.Id.offlineMessageOverlay, Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.AdUI);
                    views.Show(Resource.Id.sharedAd, Resource.Id.radioPlayingStrip, Resource.Id.sharedArt);
                    break;

                // The playlist idle state shows the radio has-been-tuned-in strip together with
                // the playlist strip. It also hides the shared ad, which every radio mode shows.
                case DisplayMode.PlaylistIdle:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioJustTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.offlineMessageOverlay, Resource.Id.sharedAd, Resource.Id.AdUI);
                    views.Show(Resource.Id.sharedArt, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.PlaylistHasBeenTunedInStrip);
                    break;

                case DisplayMode.PlaylistPlaying:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioJustTunedInStrip, Resource.Id.offlineMessageOverlay, Resource.Id.sharedAd, Resource.Id.AdUI);
                    views.Show(Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.sharedArt);
                    break;

                case DisplayMode.PlaylistJustTunedIn:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioJustTunedInStrip, Resource.Id.offlineMessageOverlay, Resource.Id.sharedAd, Resource.Id.AdUI);
                    views.Show(Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.sharedArt);
                    break;

                // OnDemand hides every radio and playlist strip. It is the only mode besides Empty
                // that shows the container.
                case DisplayMode.OnDemand:
                    views.Hide(Resource.Id.artwork, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioJustTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.sharedAd, Resource.Id.AdUI, Resource.Id.PlaylistHasBeenTunedInStrip, Resource.Id.offlineMessageOverlay);
                    views.Show(Resource.Id.sharedArt, Resource.Id.container);
                    break;

                // The ad state shows only the shared art and the ad UI.
                case DisplayMode.VideoAd:
                    views.Hide(Resource.Id.artwork, Resource.Id.container, Resource.Id.radioHasBeenTunedInStrip, Resource.Id.radioJustTunedInStrip, Resource.Id.radioPlayingStrip, Resource.Id.offlineMessageOverlay, Resource.Id.sharedAd, Resource.Id.PlaylistHasBeenTunedInStrip);
                    views.Show(Resource.Id.sharedArt, Resource.Id.AdUI);
                    break;

                // Every DisplayMode value has its own case, so this branch is not reached by the
                // mode computed above.
                default:
                    break;
            }
        }

        // Line ids are chosen the same way as in SetTrackInfo. The bottom line is always cleared,
        // and the top line gets a state description, or an empty string when the state has no
        // message.
        private void SetSpecialStateInfo(RemoteViews views, bool onDemand)
        {
            var titleResource = onDemand ? Resource.Id.onDemandTopLine : Resource.Id.topLine;
            var artistResource = onDemand ? Resource.Id.onDemandBottomLine : Resource.Id.bottomLine;

            string description = null;

            switch (ViewModel.SpecialState)
            {
                case PlayerBackgroundViewModel.SpecialStates.Advertisement:
                    // The advertisement line is formatted with the network name from Config.
                    description = AndroidApp.Resources.GetString(Resource.String.player__advertisement_line, Config.Instance.NetworkName);
                    break;

                case PlayerBackgroundViewModel.SpecialStates.Buffering:
                    // Buffering text appears only when a channel is set and the text is not going
                    // to the on-demand lines; otherwise the line is blanked.
                    description = ViewModel.CurrentChannel != null && !onDemand ? AndroidApp.Resources.GetString(Resource.String.player__buffering) : string.Empty;
                    break;

                case PlayerBackgroundViewModel.SpecialStates.Offline:
                    description = AndroidApp.Resources.GetString(Resource.String.player__offline_warning);
                    break;

                case PlayerBackgroundViewModel.SpecialStates.RemoteDevice:
                    // For a remote device, a Playing state selects the "playing through" string
                    // and any other state selects the device string. Both are formatted with
                    // DeviceName.
                    description = AndroidApp.Resources.GetString(ViewModel.State == BaseAudioPlayer.PlayerState.Playing
                        ? Resource.String.notification__playing_through
                        : Resource.String.notification__device, ViewModel.DeviceName);
                    break;

                // Any other special state blanks both lines.
                default:
                    description = string.Empty;
                    break;
            }

            views.SetTextViewText(artistResource, string.Empty);
            views.SetTextViewText(titleResource, description);
        }

        // The name is passed with all three strip title ids to ApplyText. Only the
        // has-been-tuned-in strip gets a description, formatted from curatorName.
        private void SetChannelLikeInfo(RemoteViews views, string name, string curatorName)
        {
            views.ApplyText(name, Resource.Id.radioHasBeenTunedInStripTitle, Resource.Id.radioJustTunedInStripTitle, Resource.Id.radioPlayingStripTitle);
            views.SetTextViewText(Resource.Id.radioHasBeenTunedInStripDescription, AndroidApp.Resources.GetString(Resource.String.radio_has_been_tuned_in_by_format, curatorName));
        }
    }
}
