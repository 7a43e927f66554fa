using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Android.Support;
using IxsaZo.Android.ViewModels;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Android.Widgets
{
    /// <summary>
    /// Base of the home-screen widgets: each broadcast to the provider redraws its widgets from the
    /// player's state. The buttons send media keys to the app's media button receiver, tagged with
    /// the widget as the tune-in origin.
    /// </summary>
    public abstract class BaseWidgetProvider : AppWidgetProvider
    {
        private static PlayerBackgroundViewModel viewModel;

        private readonly Logger logger = LogManager.GetLogger(nameof(BaseWidgetProvider));

        /// <summary>
        /// The broadcast that makes the widgets of provider T redraw.
        /// </summary>
        public static Intent GetExplicitUpdateIntent<T>(Context context) where T : BaseWidgetProvider =>
            new Intent(context, typeof(T)).SetAction(AppWidgetManager.ActionAppwidgetUpdate);

        protected static Application AndroidApp => Application.Instance;

        protected static IxsaZoApplication App => AndroidApp.App;

        protected static PlayerBackgroundViewModel ViewModel => viewModel ?? (viewModel = new PlayerBackgroundViewModel(App));

        protected AppWidgetManager WidgetManager => AppWidgetManager.GetInstance(AndroidApp);

        protected Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());

        protected static bool InAdState => App.AdManager.AnyAudioAdPlaying || App.AdManager.VideoPrerollInProgress || App.AdManager.VideoMidrollInProgress;

        protected abstract int ArtSize { get; }

        protected abstract FlurryHelper.WidgetType FlurryWidgetType { get; }

        protected abstract FlurryHelper.TuneInOrigins FlurryTuneInOrigin { get; }

        protected abstract void DataUpdated(Context context);

        public override void OnReceive(Context context, Intent intent)
        {
            base.OnReceive(context, intent);
            logger.Debug("{0}: redrawing for {1}", FlurryWidgetType, intent?.Action);
            DataUpdated(context);
        }

        protected PendingIntent BuildMediaKeyPendingIntent(Keycode keycode)
        {
            var intent = new Intent(AndroidApp, typeof(MusicIntentReceiver)).SetAction(Intent.ActionMediaButton);
            intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, keycode));
            intent.PutExtra(FlurryHelper.FlurryExtrasName, (int)FlurryTuneInOrigin);
            return PendingIntent.GetBroadcast(AndroidApp, (int)keycode, intent, PendingIntentFlags.UpdateCurrent);
        }

        protected PendingIntent BuildOpenAppPendingIntent() =>
            PendingIntent.GetActivity(AndroidApp, 0, new Intent(AndroidApp, typeof(MainActivity)), PendingIntentFlags.UpdateCurrent);

        /// <summary>
        /// The art of what plays, the track's or else the channel's or playlist's, scaled to
        /// ArtSize; the generic art while there is none. It goes to both art views, as a layout
        /// shows one or the other (the bar's sharedArt while something is tuned in), and a
        /// layout without one of them ignores it.
        /// </summary>
        protected async void PopulateArtwork(Context context, RemoteViews views, int[] widgetIds)
        {
            var artViews = new[] { Resource.Id.artwork, Resource.Id.sharedArt };
            foreach (var artView in artViews) views.SetImageViewResource(artView, Resource.Drawable.art_generic);
            var template = ViewModel.PlayingTrack?.DefaultImageUrlString
                           ?? ViewModel.CurrentChannel?.DefaultImageUrlString
                           ?? ViewModel.CurrentPlaylist?.DefaultImageUrlString;
            if (template == null) return;

            try
            {
                var bytes = await App.Api.GetProportionallyScaledImage(template, ArtSize, CancellationToken.None);
                var art = BitmapUtil.MemorySafeBitmapDecode(bytes, ArtSize, ArtSize);
                foreach (var artView in artViews) views.SetImageViewBitmap(artView, art);
                foreach (var widgetId in widgetIds)
                {
                    WidgetManager.UpdateAppWidget(widgetId, views);
                }
            }
            catch (System.Exception e)
            {
                logger.ErrorException("Couldn't load the widget's artwork.", e);
            }
        }
    }

    /// <summary>
    /// The small widget: the art of what plays, play and pause or stop, and a tap that opens the app.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/tile_widget")]
    public sealed class TileWidgetProvider : BaseWidgetProvider
    {
        protected override int ArtSize => AndroidApp.Resources.GetDimensionPixelSize(Resource.Dimension.bar_widget_artwork_size);

        protected override FlurryHelper.WidgetType FlurryWidgetType => FlurryHelper.WidgetType.BarWidget;

        protected override FlurryHelper.TuneInOrigins FlurryTuneInOrigin => FlurryHelper.TuneInOrigins.BarWidget;

        protected override void DataUpdated(Context context)
        {
            // Every tile shows the same, so one set of views (and one artwork download) serves them all.
            var widgetIds = WidgetManager.GetAppWidgetIds(new ComponentName(AndroidApp, Class));
            var views = new RemoteViews(AndroidApp.PackageName, Resource.Layout.tile_widget);
            PopulateArtwork(context, views, widgetIds);
            // As on the bar widget: idle shows play; otherwise pause when pausing is possible, else stop.
            views.SetImageViewResource(Resource.Id.sharedPlayPauseButton,
                ViewModel.PlayerInIdleState ? Resource.Drawable.icon_play_remote :
                ViewModel.CanPause          ? Resource.Drawable.icon_pause_remote : Resource.Drawable.icon_stop_remote);
            views.SetOnClickPendingIntent(Resource.Id.sharedPlayPauseButtonArea, BuildMediaKeyPendingIntent(Keycode.MediaPlayPause));
            views.SetOnClickPendingIntent(Resource.Id.artwork, BuildOpenAppPendingIntent());
            foreach (var widgetId in widgetIds)
            {
                WidgetManager.UpdateAppWidget(widgetId, views);
            }
        }
    }
}
