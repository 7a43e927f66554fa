/*
 * Runs a paged, infinitely scrolling list of liked tracks (TrackVote items), with play/pause and a
 * per-track options dialog. A TracksViewModel, built in OnCreate, acts as the data loader: the
 * base class asks for earlier or later pages through LoadPreviousPage and LoadNextPage, and the
 * view model reports new data through PropertyChanged. That handler moves to the UI thread, then
 * redraws rows or calls UpdateList, which builds or refills the nested TracksAdapter and switches
 * between the list and the no-results view. The adapter raises TogglePlayClicked and MoreClicked,
 * which the fragment handles by playing or pausing the track, or by opening a TrackDialog. The
 * scroll position is restored once after each view creation.
 */
namespace IxsaZo.Android.Fragments
{
    using System;
    using System.ComponentModel;

    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Widget;

    using Com.Facebook.Imagepipeline.Common;

    using IxsaZo.Android.Activities;
    using IxsaZo.Android.ProgressiveImage;
    using IxsaZo.Android.UI;
    using IxsaZo.Android.Support;
    using IxsaZo.Android.Views;
    using IxsaZo.Api;
    using IxsaZo.Playback;
    using IxsaZo.Support;
    using IxsaZo.ViewModels;

    using static IxsaZo.Api.IxsaZoAPI;

    using Activity = global::Android.App.Activity;
    using FlurryHelper = IxsaZo.Support.FlurryHelper;

    public partial class TracksFragment : InfiniteListViewFragment<TrackVote>
    {
        /// <summary>
        /// The view model lives from OnCreate to OnDestroy, longer than any single view.
        /// </summary>
        private TracksViewModel viewModel;
        private AudioPlayer audioPlayer;
        private TracksAdapter tracksAdapter;
        /// <summary>
        /// The track whose options dialog is open, or null when no dialog is open.
        /// </summary>
        private TrackVote contextMenuTrackVote;
        private TrackDialog dialog;
        /// <summary>
        /// Set on each view creation and cleared after the first scroll restore, so the position is
        /// restored only once per view.
        /// </summary>
        private bool restoreScroll;

        /// <summary>
        /// Base arguments: layout, key, list view id and no-results view id.
        /// </summary>
        public TracksFragment()
            : base(Resource.Layout.Tracks, "tracks", Resource.Id.tracksListView, Resource.Id.tracksNoResultsRelativeLayout)
        {
        }

        /// <summary>
        /// The base class pages through the view model.
        /// </summary>
        protected override IDataLoader<TrackVote> DataLoader => this.viewModel;

        /// <summary>
        /// The item in the first visible row, read from the adapter by the list's first visible
        /// position.
        /// </summary>
        protected override TrackVote FirstVisibleItem => this.tracksAdapter.GetItem(this.ListView.FirstVisiblePosition);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.Title = this.Resources.GetString(Resource.String.main_fragment_tracks_title);
            this.audioPlayer = ((Application) this.MainActivity.Application).App.AudioPlayer;
            // The view model starts from the base class's cached page.
            this.viewModel = new TracksViewModel(((Application) this.Activity.ApplicationContext).App, this.CachedPage);

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.MyDIScreens.Likes);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is disposed after the base teardown; its PropertyChanged subscription
            // was already removed in OnDestroyView.
            this.viewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Dropping the adapter makes the next UpdateList build a new one for the newly created
            // ListView.
            this.tracksAdapter = null;
            this.viewModel.PropertyChanged += this.ViewModelOnPropertyChanged;
            this.restoreScroll = true;

            return this.RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            this.viewModel.PropertyChanged -= this.ViewModelOnPropertyChanged;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Every resume reloads all data and rebuilds the list from what the view model
            // currently holds.
            this.viewModel.RefreshAll();
            this.UpdateList();
        }

        protected override void LoadPreviousPage()
        {
            // true requests the page before the loaded items, false the page after.
            this.viewModel.RequestMoreTracks(true);
        }

        protected override void LoadNextPage()
        {
            this.viewModel.RequestMoreTracks(false);
        }

        protected override void UpdateList()
        {
            // init adapter
            if (this.tracksAdapter == null)
            {
                // The first call after a view is created builds the adapter and subscribes to its
                // events once.
                this.tracksAdapter = new TracksAdapter(this, this.viewModel);
                this.tracksAdapter.TogglePlayClicked += this.TracksAdapterOnTogglePlayClicked;
                this.tracksAdapter.MoreClicked += this.TracksAdapterOnMoreClicked;
                this.ListView.Adapter = this.tracksAdapter;
            }
            else
            {
                // Later calls replace the adapter's items with the view model's current TrackLikes
                // and redraw the rows.
                this.tracksAdapter.Clear();
                this.tracksAdapter.AddAll(this.viewModel.TrackLikes);
                this.tracksAdapter.NotifyDataSetChanged();
            }

            // While a load is in progress, the visibility of the list and no-results view is left
            // unchanged.
            if (!this.DataLoader.Loading)
            {
                // toggle empty list indicator
                if (this.DataLoader.ItemCount == 0 && this.NoResultsView != null)
                {
                    this.NoResultsView.Visibility = ViewStates.Visible;
                    this.ListView.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.NoResultsView.Visibility = ViewStates.Gone;
                    this.ListView.Visibility = ViewStates.Visible;
                }
            }

            // Posting defers the restore until the list has laid out its new rows.
            this.ListView.Post(() =>
            {
                // Skipped when the fragment is detached, when a restore already happened, or when
                // there are no rows yet; a later update with rows then performs it.
                if (this.Activity == null || !this.restoreScroll || this.tracksAdapter.IsEmpty)
                {
                    return;
                }
                
                this.RestoreScrollPosition();
                this.restoreScroll = false;
            });
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Events can arrive off the UI thread; when the fragment has no activity they are
            // dropped.
            this.Activity?.RunOnUiThread(() =>
            {
                switch (args.PropertyName)
                {
                    case nameof(this.viewModel.ResumableTrack):
                    case nameof(this.viewModel.PlayingTrack):
                        // A change of playing or resumable track only redraws rows so the play and
                        // pause buttons match.
                        this.tracksAdapter?.NotifyDataSetChanged();
                        break;
                    case nameof(this.viewModel.TrackLikes):
                        this.UpdateList();
                        break;
                }
            });
        }

        private void TracksAdapterOnTogglePlayClicked(object sender, TracksAdapter.PlayPauseClickEventArgs args)
        {
            // A tap on a playing track pauses it; otherwise it tries to play it.
            if (this.viewModel.IsPlaying(args.TrackVote.Track))
            {
                this.viewModel.Pause(args.TrackVote.Track);
                return;
            }

            // Play reports success; only then is the player expanded and the tune-in event logged.
            if (this.viewModel.Play(args.TrackVote))
            {
                this.MainActivity.AutoExpandPlayer(false);
                FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.Likes, FlurryHelper.Items.Track);
            }
        }

        private void TracksAdapterOnMoreClicked(object sender, TracksAdapter.MoreClickEventArgs args)
        {
            // clear out previously selected dialog
            this.dialog?.BaseDialog.Dismiss();
            // Cleared first so that a tap that closes the icon leaves no track marked.
            this.contextMenuTrackVote = null;

            // The listener toggles Selected before raising the event, so false means this tap
            // deselected the icon and no dialog should open.
            if (!args.IconImageView.Selected)
            {
                return;
            }

            this.contextMenuTrackVote = args.TrackVote;

            var app = (Application) this.Activity.Application;
            // The channel is looked up only when the track vote has a channel id; otherwise the
            // dialog gets null.
            var channel = args.TrackVote.ChannelId.HasValue ? app.App.GetChannel(args.TrackVote.ChannelId.Value) : null;
            this.dialog = new TrackDialog(this.Activity, args.TrackVote.Track, channel, args.TrackVote.Playlist)
            {
                DialogOrigin = FlurryHelper.TuneInOrigins.Likes
            };
            this.dialog.Show();

            // Dismissing the dialog unselects the icon and clears the marked track, so the next
            // tap opens the dialog again.
            this.dialog.BaseDialog.DismissEvent += (s, a) =>
                {
                    args.IconImageView.Selected = false;
                    this.contextMenuTrackVote = null;
                };
        }

        #region View Adapters

        private partial class TracksAdapter : ArrayAdapter<TrackVote>
        {
            /// <summary>
            /// Fields used by GetView to load artwork and check the play state.
            /// </summary>
            private readonly TracksFragment context;
            private readonly TracksViewModel viewModel;
            private readonly Application androidApp;
            private readonly IxsaZoApplication app;
            private readonly ProgressiveImageDownloader imageDownloader;

            internal event EventHandler<PlayPauseClickEventArgs> TogglePlayClicked;

            internal event EventHandler<MoreClickEventArgs> MoreClicked;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                ViewHolder holder = null;
                var view = convertView;
                // Row content is read from the view model's TrackLikes by position, not from the
                // adapter's own items; UpdateList refills the adapter from TrackLikes so both line
                // up.
                var trackVote = this.viewModel.TrackLikes[position];

                if (view != null)
                {
                    holder = view.Tag as ViewHolder;
                }

                if (holder == null)
                {
                    view = ((Activity) this.context.Activity).LayoutInflater.Inflate(Resource.Layout.TracksListItem, null);
                    holder = new ViewHolder
                    {
                        ArtImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.trackArtImageView),
                        PlayImageButton = view.FindViewById<ImageButton>(Resource.Id.trackPlayImageButton),
                        PauseImageButton = view.FindViewById<ImageButton>(Resource.Id.trackPlayingImageButton),
                        ArtistTextView = view.FindViewById<TextView>(Resource.Id.trackArtistTextView),
                        TitleTextView = view.FindViewById<TextView>(Resource.Id.trackTitleTextView),
                        DurationTextView = view.FindViewById<TextView>(Resource.Id.trackDurationTextView),
                        MoreIconRelativeLayout = view.FindViewById<RelativeLayout>(Resource.Id.trackLinksRelativeLayout),
                        MoreIconImageView = view.FindViewById<ImageView>(Resource.Id.trackMoreImageView),
                    };
                    // A newly inflated row starts with the options icon unselected.
                    holder.MoreIconImageView.Selected = false;
                    view.Tag = holder;
                }

                holder.ArtistTextView.Text = trackVote.Track.DisplayArtist;
                holder.TitleTextView.Text = trackVote.Track.DisplayTitle;
                // Tracks with no length show the duration-not-available string.
                holder.DurationTextView.Text = trackVote.Track.Length?.FormatAsPlaybackTime() ?? this.context.Resources.GetString(Resource.String.duration_not_available);

                // load art
                if (trackVote.Track.HasDefaultArtwork)
                {
                    // Track artwork is used first, scaled to the art width taken from resources.
                    var size = this.context.Resources.GetDimensionPixelSize(Resource.Dimension.track_art_width);
                    var trackArtwork = IxsaZoAPI.GetProportionallyScaledImageUri(this.viewModel.GetImageUrlTemplate(trackVote.Track), size);
                    this.imageDownloader.QueueImageLoading(trackArtwork.AbsoluteUri, Priority.Medium, holder.ArtImageView);
                }
                else if (trackVote.ChannelId.HasValue)
                {
                    // Without track artwork, the channel's image is used when a channel id exists;
                    // otherwise the fallback cover is shown.
                    var size = this.context.Resources.GetDimensionPixelSize(Resource.Dimension.track_art_width);
                    LoadImage(trackVote.ChannelId.Value, size, holder.ArtImageView);
                }
                else
                {
                    holder.ArtImageView.SetImageResource(Resource.Drawable.themed_ic_fallback_art_cover);
                }
    
                // Only on-demand playable tracks get play or pause controls, and exactly one of
                // the two buttons is visible.
                if (trackVote.Track.CanPlayOnDemand())
                {
                    var isPlaying = this.viewModel.IsPlaying(trackVote.Track);

                    holder.PlayImageButton.Visibility = isPlaying ? ViewStates.Gone : ViewStates.Visible;
                    holder.PauseImageButton.Visibility = isPlaying ? ViewStates.Visible : ViewStates.Gone;
                    
                    // event ahndlers
                    var playClickListener = new PlayPauseClickListener(trackVote, this, holder);
                    // The same listener handles taps on the whole row and on both buttons.
                    view.SetOnClickListener(playClickListener);
                    holder.PlayImageButton.SetOnClickListener(playClickListener);
                    holder.PauseImageButton.SetOnClickListener(playClickListener);
                }
                else
                {
                    // Controls are hidden and listeners cleared so a recycled row from a playable
                    // track does not keep its old listener.
                    holder.PlayImageButton.Visibility = holder.PauseImageButton.Visibility = ViewStates.Gone;
    
                    // event handlers
                    view.SetOnClickListener(null);
                    holder.PlayImageButton.SetOnClickListener(null);
                    holder.PauseImageButton.SetOnClickListener(null);
                }

                // A new listener is set on every bind so it refers to the track and holder of this
                // row.
                var moreClickListener = new MoreClickListener(trackVote, this, holder);
                holder.MoreIconRelativeLayout.SetOnClickListener(moreClickListener);
                
                return view;
            }

            private void LoadImage(long channelId, int size, FrescoProgressiveView view)
            {
                // The channel's default image URL is scaled to the given size before being queued.
                var url = IxsaZoAPI.GetProportionallyScaledImageUri(this.app.GetChannel(channelId)?.DefaultImageUrlString, size).ToString();
                this.imageDownloader.QueueImageLoading(url, Priority.Medium, view);
            }

            private void OnTogglePlayClicked(PlayPauseClickEventArgs args, ViewHolder viewHolder)
            {
                // The buttons are flipped from the state before the toggle: a playing track now
                // shows play, a paused one shows pause.
                var isPlaying = this.viewModel.IsPlaying(args.TrackVote.Track);

                viewHolder.PauseImageButton.Visibility = isPlaying ? ViewStates.Gone : ViewStates.Visible;
                viewHolder.PlayImageButton.Visibility = isPlaying ? ViewStates.Visible : ViewStates.Gone;

                // The fragment handler then performs the actual play or pause.
                this.TogglePlayClicked?.Invoke(this, args);
            }

            private void OnMoreClicked(MoreClickEventArgs args)
            {
                // With no subscribers the tap is dropped.
                this.MoreClicked?.Invoke(this, args);
            }

            internal class PlayPauseClickEventArgs : EventArgs
            {
                public PlayPauseClickEventArgs(TrackVote trackVote)
                {
                    this.TrackVote = trackVote;
                }

                public TrackVote TrackVote { get; }
            }

            internal class MoreClickEventArgs : EventArgs
            {
                public MoreClickEventArgs(TrackVote trackVote, ImageView iconImageView)
                {
                    this.TrackVote = trackVote;
                    this.IconImageView = iconImageView;
                }

                public TrackVote TrackVote { get; }

                public ImageView IconImageView { get; }
            }

            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in View.Tag.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public FrescoProgressiveView ArtImageView { get; set; }
                public ImageButton PlayImageButton { get; set; }
                public ImageButton PauseImageButton { get; set; }
                public TextView ArtistTextView { get; set; }
                public TextView TitleTextView { get; set; }
                public TextView DurationTextView { get; set; }
                public RelativeLayout MoreIconRelativeLayout { get; set; }
                public ImageView MoreIconImageView { get; set; }
            }

            /// <summary>
            /// Remembers the track and holder bound to its row and forwards taps to the adapter.
            /// </summary>
            private class PlayPauseClickListener : Java.Lang.Object, View.IOnClickListener
            {
                private readonly TrackVote trackVote;
                private readonly TracksAdapter adapter;
                private readonly ViewHolder viewHolder;

                public PlayPauseClickListener(TrackVote trackVote, TracksAdapter adapter, ViewHolder viewHolder)
                {
                    this.trackVote = trackVote;
                    this.adapter = adapter;
                    this.viewHolder = viewHolder;
                }

                public void OnClick(View v)
                {
                    this.adapter.OnTogglePlayClicked(new PlayPauseClickEventArgs(this.trackVote), this.viewHolder);
                }
            }

            private class MoreClickListener : Java.Lang.Object, View.IOnClickListener
            {
                private readonly TrackVote trackVote;
                private readonly TracksAdapter adapter;
                private readonly ViewHolder viewHolder;

                public MoreClickListener(TrackVote trackVote, TracksAdapter adapter, ViewHolder viewHolder)
                {
                    this.trackVote = trackVote;
                    this.adapter = adapter;
                    this.viewHolder = viewHolder;
                }

                public void OnClick(View v)
                {
                    // Each tap toggles the icon's selected state; the fragment reads it to decide
                    // whether to open the dialog.
                    this.viewHolder.MoreIconImageView.Selected = !this.viewHolder.MoreIconImageView.Selected;

                    var eventArgs = new MoreClickEventArgs(this.trackVote, this.viewHolder.MoreIconImageView);
                    this.adapter.OnMoreClicked(eventArgs);
                }
            }
        }
#endregion
    }
}
