/*
 * Builds and recycles list rows for four kinds of search result (channels, playlists, shows and
 * tracks) and turns taps on those rows into typed events. Each Get*View method reuses convertView
 * when its Tag already holds the matching holder type, and otherwise inflates a new layout and
 * caches its child views in a holder stored as the row's Tag. Holders derive from ClickTargetTag,
 * so the row's own Tag doubles as its click target, while sub-views such as art, info and more
 * buttons get their own ClickTargetTag on each bind. The helper registers itself as the click
 * listener for all of them, and OnClick reads the clicked view's tag to raise the matching event.
 * Art is queued on the shared image downloader at one pixel size read from resources.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Text;
using Android.Text.Format;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using Com.Facebook.Imagepipeline.Common;
using IxsaZo.ViewModels;
using IxsaZo.Android.Views;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Android.Support
{
    /// <summary>
    /// Extends Java.Lang.Object so it can be handed to Android as a View.IOnClickListener; one
    /// instance serves every row it builds.
    /// </summary>
    public class SearchViewHelper : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Context context;
        private readonly SearchViewModel viewModel;
        /// <summary>
        /// Pixel size of the smaller track-art dimension, read once in the constructor and used for
        /// every art request, so all result types load images at the same size.
        /// </summary>
        private readonly int artSize;
        private readonly Logger logger = LogManager.GetLogger(nameof(SearchViewHelper));
        /// <summary>
        /// Shared downloader; every art request from this helper is queued on it at medium priority
        /// with no extra callbacks.
        /// </summary>
        private readonly ProgressiveImageDownloader imageDownloader = ProgressiveImageDownloader.Instance;

        public SearchViewHelper([NotNull] Context context, [NotNull] SearchViewModel viewModel)
        {
            this.context = context;
            this.viewModel = viewModel;
            this.artSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.track_art_size_smaller);
        }

        public class HeaderHolder : Java.Lang.Object
        {
            public TextView SearchHeaderTextView { get; set; }
        }

        public class FooterHolder : Java.Lang.Object
        {
            public TextView SearchFooterTextView { get; set; }
        }

        public class ChannelClickEventArgs : EventArgs
        {
            public ChannelClickEventArgs(Channel channel)
            {
                Channel = channel;
            }

            public Channel Channel { get; }
        }
        public class PlaylistClickEventArgs : EventArgs
        {
            public PlaylistClickEventArgs(Playlist playlist)
            {
                Playlist = playlist;
            }

            public Playlist Playlist { get; }
        }
        public class ShowClickEventArgs : EventArgs
        {
            public ShowClickEventArgs(Show show)
            {
                Show = show;
            }

            public Show Show { get; }
        }
        public class TrackClickEventArgs : EventArgs
        {
            /// <summary>
            /// moreIconImageView stays null unless the event comes from the more target; play/pause
            /// events carry only the track.
            /// </summary>
            public TrackClickEventArgs(Track track, ImageView moreIconImageView = null)
            {
                Track = track;
                MoreIconImageView = moreIconImageView;
            }

            public Track Track { get; }
            public ImageView MoreIconImageView { get; }
        }

        /// <summary>
        /// Raised only from OnClick with this helper as sender, and each only when the tapped
        /// view's tag carries the matching target.
        /// </summary>
        public event EventHandler<ChannelClickEventArgs> ChannelClicked;
        public event EventHandler<ChannelClickEventArgs> ChannelInfoClicked;
        public event EventHandler<PlaylistClickEventArgs> PlaylistArtClicked;
        public event EventHandler<PlaylistClickEventArgs> PlaylistClicked;
        public event EventHandler<ShowClickEventArgs> ShowClicked;
        public event EventHandler<TrackClickEventArgs> TrackPlayPauseClicked;
        public event EventHandler<TrackClickEventArgs> TrackMoreClicked;

        /// <summary>
        /// Returns a channel row, reusing convertView only if its Tag is a ChannelResultHolder; a
        /// view recycled from another result type is dropped and a new one is inflated.
        /// </summary>
        public View GetChannelView(IxsaZoAPI.Channel channel, bool lastInList, View convertView,
            LayoutInflater inflater)
        {
            View view = convertView;

            if (channel == null)
                throw new ArgumentNullException(nameof(channel));

            ChannelResultHolder holder = null;

            if (view != null)
            {
                // The as cast yields null for a Tag of another holder type, which forces the fresh
                // inflate below.
                holder = view.Tag as ChannelResultHolder;
            }

            if (holder == null)
            {
                view = inflater.Inflate(Resource.Layout.list_item_mobile_channel_result, null);
                holder = new ChannelResultHolder(channel)
                {
                    ArtImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.art),
                    ChannelNameLabel = view.FindViewById<TextView>(Resource.Id.channel_name),
                    DescriptionTextView = view.FindViewById<TextView>(Resource.Id.description),
                    ChannelInfoView = view.FindViewById<RelativeLayout>(Resource.Id.channel_info_view),
                    BottomDividerView = view.FindViewById<View>(Resource.Id.bottom_divider_view)
                };
                // Storing the holder as the Tag lets later calls reuse the looked-up children, and
                // it also makes a tap on the whole row dispatch as ClickTarget.Channel.
                view.Tag = holder;
            }

            SetChannelArt(channel, holder.ArtImageView);
            holder.ChannelNameLabel.SetText(channel.Name, TextView.BufferType.Normal);
            holder.DescriptionTextView.SetText(channel.Description, TextView.BufferType.Normal);
            // Set on every bind rather than only on inflate, because a recycled row may have been
            // the last in the list before.
            holder.BottomDividerView.Visibility = lastInList ? ViewStates.Gone : ViewStates.Visible;

            // The row needs no separate tag: its Tag is the holder, a ClickTargetTag with target
            // Channel, so OnClick raises ChannelClicked.
            view.SetOnClickListener(this);
            // A new tag on each bind keeps the info area pointing at the current channel after
            // recycling; a tap here raises ChannelInfoClicked instead of ChannelClicked.
            holder.ChannelInfoView.Tag = new ClickTargetTag(ClickTarget.ChannelInfo, channel);
            holder.ChannelInfoView.SetOnClickListener(this);

            // Data must be refreshed on each bind, because the holder was built with the channel
            // of its first bind; without this a recycled row would report the old channel on
            // click.
            holder.Data = channel;

            return view;
        }

        /// <summary>
        /// Same reuse and bind pattern as the channel row; the art image carries its own
        /// PlaylistArt tag, so tapping the art and tapping the rest of the row raise different
        /// events.
        /// </summary>
        public View GetPlaylistView(Playlist playlist, bool lastInList, View convertView, LayoutInflater inflater)
        {
            View view = convertView;

            if (playlist == null)
                throw new ArgumentNullException(nameof(playlist));

            PlaylistResultHolder holder = null;

            if (view != null)
            {
                holder = view.Tag as PlaylistResultHolder;
            }

            if (holder == null)
            {
                view = inflater.Inflate(Resource.Layout.list_item_mobile_playlists, null);
                holder = new PlaylistResultHolder(playlist)
                {
                    ArtImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.art),
                    TitleLabel = view.FindViewById<TextView>(Resource.Id.playlist_title),
                    CuratorLabel = view.FindViewById<TextView>(Resource.Id.curator),
                    ListenCountLabel = view.FindViewById<TextView>(Resource.Id.listener_count),
                    LengthLabel = view.FindViewById<TextView>(Resource.Id.length),
                    TagsLabel = view.FindViewById<TextView>(Resource.Id.tags),
                    DividerView = view.FindViewById<View>(Resource.Id.divider)
                };
                view.Tag = holder;
            }

            SetContentArt(playlist, holder.ArtImageView);
            holder.ArtImageView.Tag = new ClickTargetTag(ClickTarget.PlaylistArt, playlist);
            holder.TitleLabel.Text = playlist.Name;
            // Reads playlist.Curator.Name directly, so the curator must be non-null when this is
            // called.
            holder.CuratorLabel.Text = context.Resources.GetString(Resource.String.formatted_curator, playlist.Curator.Name);
            // Counts use Java's default-locale number format, so a play count of 12345 shows as
            // 12,345 in a US English locale.
            holder.ListenCountLabel.Text = Java.Text.NumberFormat.Instance.Format(playlist.PlayCount);
            holder.LengthLabel.Text =
                context.Resources.GetString(Resource.String.formatted_track_count_amp_duration,
                    Java.Text.NumberFormat.Instance.Format(playlist.TrackCount),
                    playlist.Duration.FormatAsLongDuration());

            // Only tag names are passed on; an empty Tags list gives an empty array.
            string[] tags = playlist.Tags.Select(t => t.Name).ToArray();
            holder.TagsLabel.SetText(tags.AsDotSeparatedSpannable(context, Resource.Color.tag_color), TextView.BufferType.Spannable);

            // Unlike the other rows' dividers, this one is null-checked before use.
            if (holder.DividerView != null)
            {
                holder.DividerView.Visibility = lastInList ? ViewStates.Gone : ViewStates.Visible;
            }

            // Refreshes the holder's item so row clicks report this playlist after recycling.
            holder.Data = playlist;
            view.SetOnClickListener(this);
            holder.ArtImageView.SetOnClickListener(this);
            return view;
        }

        /// <summary>
        /// Builds a show row whose third line combines schedule, start time and channel name, with
        /// the channel name coloured red.
        /// </summary>
        public View GetShowView(Show show, bool lastInList, View convertView, LayoutInflater inflater)
        {
            View view = convertView;

            if (show == null)
                throw new ArgumentNullException(nameof(show));

            ShowResultHolder holder = null;

            if (view != null)
            {
                holder = view.Tag as ShowResultHolder;
            }

            if (holder == null)
            {
                view = inflater.Inflate(Resource.Layout.list_item_mobile_show_result, null);
                holder = new ShowResultHolder(show)
                {
                    ArtImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.art),
                    TitleTextView = view.FindViewById<TextView>(Resource.Id.title),
                    ArtistTagLineTextView = view.FindViewById<TextView>(Resource.Id.show_artists_tag_line),
                    WhenAndWhereTextView = view.FindViewById<TextView>(Resource.Id.when_and_where),
                    BottomDividerView = view.FindViewById<View>(Resource.Id.bottom_divider_view)
                };
                view.Tag = holder;
            }

            SetShowArt(show, holder.ArtImageView);
            holder.TitleTextView.SetText(show.Name, TextView.BufferType.Normal);
            holder.ArtistTagLineTextView.SetText(show.ArtistsTagline, TextView.BufferType.Normal);

            // Schedule entries are joined with a bare comma, so ["Mon", "Wed"] becomes "Mon,Wed";
            // a null or empty list yields null rather than an empty string.
            string humanReadableSchedule =
                show.HumanReadableSchedule != null && show.HumanReadableSchedule.Count > 0
                    ? String.Join(",", show.HumanReadableSchedule)
                    : null;

            string humanReadableTime = null;

            // A time is produced only when both StartAt and EndAt are set, yet only StartAt is
            // formatted, in the device's 12- or 24-hour time format.
            if (show.StartAt != null)
            {
                if (show.EndAt != null)
                {
                    // The offset's Unix milliseconds build a Java Date, so the same instant is
                    // shown in the device's time zone.
                    Java.Util.Date time = new Java.Util.Date(show.StartAt.Value.ToUnixTimeMilliseconds());
                    humanReadableTime = DateFormat.GetTimeFormat(context).Format(time) ?? "";
                }
            }

            string channelName = show.Channel?.Name;

            // If either schedule or time is missing, the line falls back to the channel name alone
            // in red, or is hidden when there is no channel either.
            if (humanReadableSchedule == null || humanReadableTime == null)
            {
                if (channelName == null)
                {
                    holder.WhenAndWhereTextView.Visibility = ViewStates.Gone;
                }
                else
                {
                    SpannableStringBuilder sb = new SpannableStringBuilder(channelName);
                    ForegroundColorSpan foregroundColorSpan = new ForegroundColorSpan(Util.GetColor(Resource.Color.cr_red, context));
                    // ExclusiveExclusive keeps the colour from spreading to text inserted at
                    // either edge of the span.
                    sb.SetSpan(foregroundColorSpan, 0, channelName.Length, SpanTypes.ExclusiveExclusive);
                    holder.WhenAndWhereTextView.Visibility = ViewStates.Visible;
                    holder.WhenAndWhereTextView.SetText(sb, TextView.BufferType.Spannable);
                }
            }
            else
            {
                // Schedule and time are known. Without a channel the line is hidden, so a recycled
                // view does not keep what this line showed for its previous show.
                if (channelName != null)
                {
                    string result = context.Resources.GetString(Resource.String.formatted_show_when_and_where,
                        humanReadableSchedule, humanReadableTime, channelName);
                    SpannableStringBuilder sb = new SpannableStringBuilder(result);
                    // The colour span starts at the first ordinal match of the channel name; if
                    // the formatted text were "Mon,Wed 8:00 PM on Radio" with channel "Radio", the
                    // index is 19 and the span covers 19 to 24.
                    int channelIndex = result.IndexOf(channelName, StringComparison.Ordinal);
                    ForegroundColorSpan foregroundColorSpan = new ForegroundColorSpan(Util.GetColor(Resource.Color.cr_red, context));
                    sb.SetSpan(foregroundColorSpan, channelIndex, channelIndex + channelName.Length, SpanTypes.ExclusiveExclusive);
                    holder.WhenAndWhereTextView.SetText(sb, TextView.BufferType.Spannable);
                    holder.WhenAndWhereTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.WhenAndWhereTextView.Visibility = ViewStates.Gone;
                }
            }

            // Divider visibility is reset on every bind for the same recycling reason as in the
            // other rows.
            holder.BottomDividerView.Visibility = lastInList ? ViewStates.Gone : ViewStates.Visible;

            // Refreshes the holder's item so row clicks report this show after recycling.
            holder.Data = show;

            view.SetOnClickListener(this);
            return view;
        }

        /// <summary>
        /// Builds a track row whose play and pause buttons follow the view model's playback state
        /// for this track.
        /// </summary>
        public View GetTrackView(Track track, bool lastInList, View convertView, LayoutInflater inflater)
        {
            View view = convertView;
            if (track == null)
                throw new ArgumentNullException(nameof(track));

            TrackResultHolder holder = null;

            if (view != null)
            {
                holder = view.Tag as TrackResultHolder;
            }

            if (holder == null)
            {
                view = inflater.Inflate(Resource.Layout.list_item_mobile_track_result, null);
                holder = new TrackResultHolder(track)
                {
                    ArtImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.art),
                    PlayImageButton = view.FindViewById<ImageButton>(Resource.Id.play),
                    PauseImageButton = view.FindViewById<ImageButton>(Resource.Id.pause),
                    ArtistTextView = view.FindViewById<TextView>(Resource.Id.artists),
                    TitleTextView = view.FindViewById<TextView>(Resource.Id.title),
                    DurationTextView = view.FindViewById<TextView>(Resource.Id.duration),
                    MoreIconRelativeLayout = view.FindViewById<RelativeLayout>(Resource.Id.relative_more),
                    BottomDividerView = view.FindViewById<View>(Resource.Id.bottom_divider_view)
                };
                view.Tag = holder;
            }

            // One tag object is shared by both buttons, and the row dispatches through the holder,
            // whose target is also TrackPlayPause, so row, play and pause taps all raise
            // TrackPlayPauseClicked.
            ClickTargetTag sharedClickTargetTag = new ClickTargetTag(ClickTarget.TrackPlayPause, track);

            SetContentArt(track, holder.ArtImageView);
            holder.ArtistTextView.SetText(track.DisplayArtist, TextView.BufferType.Normal);
            holder.TitleTextView.SetText(track.DisplayTitle, TextView.BufferType.Normal);
            // A null Length shows the not-applicable resource text instead of a formatted time.
            holder.DurationTextView.SetText(track.Length?.FormatAsPlaybackTime() ?? context.Resources.GetString(Resource.String.playback_time_not_applicable), TextView.BufferType.Normal);

            holder.PauseImageButton.Tag = holder.PlayImageButton.Tag = sharedClickTargetTag;

            // Only tracks playable on demand get listeners; otherwise they are cleared, so a
            // recycled row stops reacting to taps set up for a previous playable track.
            if (track.CanPlayOnDemand())
            {
                // Exactly one of the two buttons is visible: pause while this track is playing,
                // play otherwise.
                bool isPlaying = viewModel.IsPlaying(track);
                holder.PlayImageButton.Visibility = isPlaying ? ViewStates.Gone : ViewStates.Visible;
                holder.PauseImageButton.Visibility = isPlaying ? ViewStates.Visible : ViewStates.Gone;

                view.SetOnClickListener(this);
                holder.PlayImageButton.SetOnClickListener(this);
                holder.PauseImageButton.SetOnClickListener(this);
            }
            else
            {
                holder.PlayImageButton.Visibility = holder.PauseImageButton.Visibility = ViewStates.Gone;
                view.SetOnClickListener(null);
                holder.PlayImageButton.SetOnClickListener(null);
                holder.PauseImageButton.SetOnClickListener(null);
            }

            // The more button stays clickable even for tracks that cannot play on demand.
            holder.MoreIconRelativeLayout.Tag = new ClickTargetTag(ClickTarget.TrackMore, track);
            holder.MoreIconRelativeLayout.SetOnClickListener(this);
            holder.BottomDividerView.Visibility = lastInList ? ViewStates.Gone : ViewStates.Visible;

            // Refreshes the holder's item so row taps act on this track after recycling.
            holder.Data = track;
            return view;
        }

        /// <summary>
        /// Every click from rows and sub-views built here arrives here, and the tag on the clicked
        /// view decides which event fires.
        /// </summary>
        public void OnClick(View v)
        {
            // Views without a ClickTargetTag are logged as an error and produce no event.
            if (!(v.Tag is ClickTargetTag clickTargetTag))
            {
                logger.Error("View clicked that didn't have a click target tag.");
                return;
            }

            logger.Info("Clicked target: {0} for item: {1}", clickTargetTag.ClickTarget, clickTargetTag.Data);

            // Data is cast with as, so an item of an unexpected type reaches handlers as null
            // instead of throwing.
            switch (clickTargetTag.ClickTarget)
            {
                case ClickTarget.Channel:
                {
                    ChannelClicked?.Invoke(this, new ChannelClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Channel));
                    break;
                }
                case ClickTarget.ChannelInfo:
                {
                    ChannelInfoClicked?.Invoke(this, new ChannelClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Channel));
                    break;
                }
                case ClickTarget.Playlist:
                {
                    PlaylistClicked?.Invoke(this, new PlaylistClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Playlist));
                    break;
                }
                case ClickTarget.PlaylistArt:
                {
                    PlaylistArtClicked?.Invoke(this, new PlaylistClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Playlist));
                    break;
                }
                case ClickTarget.Show:
                {
                    ShowClicked?.Invoke(this, new ShowClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Show));
                    break;
                }
                case ClickTarget.TrackPlayPause:
                {
                    TrackPlayPauseClicked?.Invoke(this, new TrackClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Track));
                    break;
                }
                case ClickTarget.TrackMore:
                {
                    // For this target the clicked view is the more layout, so the icon is looked
                    // up inside it; FindViewById gives null if that id is not among its
                    // descendants.
                    TrackMoreClicked?.Invoke(this, new TrackClickEventArgs(clickTargetTag.Data as IxsaZoAPI.Track, v.FindViewById<ImageView>(Resource.Id.track_more)));
                    break;
                }
            }
        }

        /// <summary>
        /// Loads channel art only when the channel has label-less or default artwork, preferring
        /// the "compact" variant whenever label-less artwork exists; otherwise returns without
        /// queuing anything.
        /// </summary>
        private void SetChannelArt([NotNull] IxsaZoAPI.Channel channel, [NotNull] FrescoProgressiveView view)
        {
            if (channel.HasLabelLessArtwork == false && channel.HasDefaultArtwork == false)
                return;

            string uri = channel.GetSizedImageUri(artSize,
                    channel.HasLabelLessArtwork ? "compact" : "default")
                .ToString();

            imageDownloader.QueueImageLoading(uri, Priority.Medium, view, null, null);
        }

        /// <summary>
        /// Picks the first available art URI: the show's preferred square template scaled to
        /// artSize, then the show's own default image, then its channel's default image.
        /// </summary>
        private void SetShowArt([NotNull] IxsaZoAPI.Show show, [NotNull] FrescoProgressiveView artImageView)
        {
            Uri artImageUri = null;

            if (show.PreferredSquareImageUrlTemplate != null)
            {
                artImageUri = IxsaZoAPI.GetProportionallyScaledImageUri(show.PreferredSquareImageUrlTemplate, artSize);
            }
            if (artImageUri == null)
            {
                artImageUri = show.GetSizedImageUri(artSize, "default");
            }
            if (artImageUri == null && show.Channel != null)
            {
                artImageUri = show.Channel.GetSizedImageUri(artSize, "default");
            }

            // artImageUri can still be null after all fallbacks, so AbsoluteUri is read with ?.
            // and null is passed to the downloader.
            imageDownloader.QueueImageLoading(artImageUri?.AbsoluteUri, Priority.Medium, artImageView, null, null);
        }

        /// <summary>
        /// Shared by playlists and tracks, which both arrive as ContentWithImages, and requests the
        /// "default" image at artSize.
        /// </summary>
        private void SetContentArt([NotNull] IxsaZoAPI.ContentWithImages content, FrescoProgressiveView artImageView)
        {
            Uri artImageUri = content.GetSizedImageUri(artSize, "default");
            imageDownloader.QueueImageLoading(artImageUri?.AbsoluteUri, Priority.Medium, artImageView, null, null);
        }

        /// <summary>
        /// Pairs a click target with the item it refers to and extends Java.Lang.Object so it can
        /// sit in a View Tag. The target is fixed at construction, while Data is settable so
        /// holders can be rebound to new items when rows are recycled.
        /// </summary>
        private class ClickTargetTag : Java.Lang.Object
        {
            public ClickTargetTag(ClickTarget target, object data)
            {
                ClickTarget = target;
                Data = data;
            }

            public ClickTarget ClickTarget { get; }
            public object Data { get; set; }
        }

        /// <summary>
        /// Channel row holder; its fixed Channel target makes a tap on the whole row raise
        /// ChannelClicked.
        /// </summary>
        private class ChannelResultHolder : ClickTargetTag
        {
            public ChannelResultHolder(Channel channel) : base(ClickTarget.Channel, channel)
            {
            }

            public FrescoProgressiveView ArtImageView { get; set; }
            public TextView ChannelNameLabel { get; set; }
            public TextView DescriptionTextView { get; set; }
            public RelativeLayout ChannelInfoView { get; set; }
            public View BottomDividerView { get; set; }
        }

        /// <summary>
        /// Playlist row holder; its fixed Playlist target makes row taps raise PlaylistClicked,
        /// while the art view's own tag overrides this for art taps.
        /// </summary>
        private class PlaylistResultHolder : ClickTargetTag
        {
            public PlaylistResultHolder(Playlist playlist) : base(ClickTarget.Playlist, playlist)
            {
            }

            public FrescoProgressiveView ArtImageView { get; set; }
            public TextView TitleLabel { get; set; }
            public TextView CuratorLabel { get; set; }
            public TextView ListenCountLabel { get; set; }
            public TextView LengthLabel { get; set; }
            public TextView TagsLabel { get; set; }
            public View DividerView { get; set; }
        }

        /// <summary>
        /// Show row holder; its fixed Show target is the only click route for show rows.
        /// </summary>
        private class ShowResultHolder : ClickTargetTag
        {
            public ShowResultHolder(Show show) : base(ClickTarget.Show, show)
            {
            }

            public FrescoProgressiveView ArtImageView { get; set; }
            public TextView TitleTextView { get; set; }
            public TextView ArtistTagLineTextView { get; set; }
            public TextView WhenAndWhereTextView { get; set; }
            public View BottomDividerView { get; set; }
        }

        private class TrackResultHolder : ClickTargetTag
        {
            /// <summary>
            /// The track holder's target is TrackPlayPause, not a row-level target, so tapping the
            /// row acts like tapping play or pause.
            /// </summary>
            public TrackResultHolder(Track track) : base(ClickTarget.TrackPlayPause, track)
            {
            }

            public FrescoProgressiveView ArtImageView { get; set; }
            public ImageButton PlayImageButton { get; set; }
            public ImageButton PauseImageButton { get; set; }
            public TextView ArtistTextView { get; set; }
            public TextView TitleTextView { get; set; }
            public TextView DurationTextView { get; set; }
            public RelativeLayout MoreIconRelativeLayout { get; set; }
            public View BottomDividerView { get; set; }
        }

        /// <summary>
        /// Targets matched in OnClick: the holders fix Channel, Playlist, Show and TrackPlayPause,
        /// while ChannelInfo, PlaylistArt and TrackMore come from per-bind tags on sub-views.
        /// </summary>
        private enum ClickTarget
        {
            Channel,
            ChannelInfo,
            PlaylistArt,
            Playlist,
            Show,
            TrackPlayPause,
            TrackMore
        }
    }
}
