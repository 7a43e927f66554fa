/*
 * Shows one playlist: a header with cover art, a blurred copy of that art as background, title,
 * description, tags, follow and play/pause controls, a stats block, and a list of the playlist's
 * recent tracks. The playlist id or slug travels in the fragment's Arguments bundle, and OnCreate
 * uses it to build the view model. OnCreateView wires the header and then loads the details on a
 * background task. Load results and later view model property and collection changes are applied
 * to views through RunOnUiThread. Taps on tags and on the curator navigate to other routes, a
 * track's "more" icon opens a TrackDialog, and the share menu builds share text per network.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using IxsaZo.Logging;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Apmem;
using Java.Lang;
using Java.Text;
using Xamarin.Android.Net;
using Action = System.Action;
using Math = System.Math;
using NumberFormat = Java.Text.NumberFormat;
using Object = Java.Lang.Object;
using Priority = Com.Facebook.Imagepipeline.Common.Priority;
using Uri = Android.Net.Uri;
using String = Java.Lang.String;
using Tag = IxsaZo.Api.IxsaZoAPI.Tag;
using TrackMetadata = IxsaZo.Api.IxsaZoAPI.TrackMetadata;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Owns the view model from OnCreate to OnDestroy, while the view references are rebuilt each
    /// time OnCreateView runs.
    /// </summary>
    public class PlaylistDetailFragment : ContentFragment, View.IOnClickListener
    {
        private const float BackgroundBlurRadius = 25f;
        /// <summary>
        /// Resolution of the playlist progress bar: a progress fraction is scaled by this value, so
        /// 1.0 fills the bar.
        /// </summary>
        private const int ProgressMax = 5000;
        /// <summary>
        /// Bundle keys shared by the constructors, OnCreate, OnSaveInstanceState and OnCreateView;
        /// renaming one breaks restoring state saved under the old name.
        /// </summary>
        private const string PlaylistIdKey = "PlaylistDetailFragmentPlaylistIdKey";
        private const string ScrollPositionKey = "PlaylistDetailFragmentScrollPosition";
        private const string PlaylistSlugKey = "PlaylistDetailFragmentPlaylistSlugKey";

        /// <summary>
        /// Created in OnCreate from either an id or a slug, and disposed in OnDestroy.
        /// </summary>
        private IxsaZo.ViewModels.PlaylistDetailViewModel viewModel;
        private TracksAdapter tracksAdapter;
        private TrackDialog dialog;

        /// <summary>
        /// All view fields below are assigned in OnCreateView, OnCreateHeaderView or
        /// SetupStatsView, so they are null until the view exists.
        /// </summary>
        private ListView listView;
        private ProgressBar loadingProgressBar;
        private ImageView backgroundImageView;
        private ImageView backgroundGradientImageView;
        private FrescoProgressiveView artImageView;
        private ViewGroup playButtonContainer;
        private ViewGroup pauseButtonContainer;
        private TextView titleLabel;
        private TextView descriptionLabel;
        private ViewGroup tagContainer;
        private FollowButton followButton;
        private ViewGroup statsContainer;
        private FrescoProgressiveView curatorAvatarImageView;
        private TextView createdByLabel;
        private ViewGroup curatorNameContainer;
        private TextView curatorNameLabel;
        private ImageView staffIndicatorImageView;
        private TextView newTracksCountLabel;
        private TextView newTracksLabel;
        private TextView noOfTracksLabel;
        private TextView durationLabel;
        private TextView followersLabel;
        private TextView playsLabel;
        private ViewGroup playlistProgressHeadingContainer;
        private ProgressBar progressBar;

        /// <summary>
        /// First visible list row read from saved state; UpdateRecentTracks applies it once the
        /// adapter is set.
        /// </summary>
        private int restoredScrollPosition;
        private readonly Logger logger = LogManager.GetLogger("PlaylistDetailFragment");
        private readonly ProgressiveImageDownloader imageDownloader = ProgressiveImageDownloader.Instance;

        [Annotations.UsedImplicitly]
        public PlaylistDetailFragment()
            : base(Resource.Layout.Content_PlaylistDetail, "playlist-detail")
        {
            // We use an empty contructor so we can restore this type of fragment on backstack restore
        }

        /// <summary>
        /// Stores the id in Arguments, so the system can rebuild it through the parameterless
        /// constructor and OnCreate still finds the id.
        /// </summary>
        public PlaylistDetailFragment(long playlistId) : base(Resource.Layout.Content_PlaylistDetail, "playlist-detail")
        {
            Arguments = Arguments ?? new Bundle();
            Arguments.PutLong(PlaylistIdKey, playlistId);
        }

        /// <summary>
        /// Same as the id constructor, but keyed by slug; OnCreate falls back to the slug whenever
        /// no non-zero id is found.
        /// </summary>
        public PlaylistDetailFragment(string playlistSlug) : base(Resource.Layout.Content_PlaylistDetail, "playlist-detail")
        {
            Arguments = Arguments ?? new Bundle();
            Arguments.PutString(PlaylistSlugKey, playlistSlug);
        }

        /// <summary>
        /// Picks how the view model is built: a saved or argument id wins, and a missing or zero id
        /// falls back to the slug.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // We can be restored directly if all our args are String parameterized, so check for it here
            var playlistId = savedInstanceState?.GetLong(PlaylistIdKey, Arguments.GetLong(PlaylistIdKey)) ?? Arguments?.GetLong(PlaylistIdKey);
            // Zero is what GetLong returns for an absent key, so it counts as "no id" here.
            if (playlistId == null || playlistId == 0)
            {
                var slug = savedInstanceState?.GetString(PlaylistSlugKey, Arguments.GetString(PlaylistSlugKey)) ?? Arguments?.GetString(PlaylistSlugKey);
                viewModel = new IxsaZo.ViewModels.PlaylistDetailViewModel(IxsaZoApplication.Instance, slug);
            }
            else
            {
                viewModel = new IxsaZo.ViewModels.PlaylistDetailViewModel(IxsaZoApplication.Instance, playlistId.Value);
            }

            // Needed for OnCreateOptionsMenu to be called, which adds the share action.
            HasOptionsMenu = true;
			
			IxsaZo.Support.FlurryHelper.OpenScreenEvent.LogEvent(IxsaZo.Support.FlurryHelper.PlaylistsScreens.PlaylistDetails);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Disposed here rather than in OnDestroyView, because the view model outlives view
            // re-creation on the back stack.
            viewModel?.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Zero means "no saved position", which UpdateRecentTracks treats as nothing to
            // restore.
            restoredScrollPosition = savedInstanceState?.GetInt(ScrollPositionKey) ?? 0;

            // Must run before the handlers below, since it assigns followButton and the play and
            // pause containers.
            var headerView = OnCreateHeaderView(inflater);

            followButton.Click += (sender, e) =>
            {
                // The button's Checked state at click time decides follow or unfollow; the view
                // model then raises IsFollowing changes that refresh the count and the button.
                if (followButton.Checked)
                {
                    viewModel.FollowPlaylist();
					IxsaZo.Support.FlurryHelper.FollowEvent.LogEvent(IxsaZo.Support.FlurryHelper.FollowOrigins.PlaylistDetail, IxsaZo.Support.FlurryHelper.Items.Playlist, false);
                }
                else
                {
					IxsaZo.Support.FlurryHelper.FollowEvent.LogEvent(IxsaZo.Support.FlurryHelper.FollowOrigins.PlaylistDetail, IxsaZo.Support.FlurryHelper.Items.Playlist, true);
                    viewModel.UnfollowPlaylist();
                }
            }; 

            // Play and pause only call into the view model; which container is visible is switched
            // later by UpdatePlayButton when IsPlaying changes.
            playButtonContainer.Click += (sender, e) =>
            {
                IxsaZo.Support.FlurryHelper.TuneInEvent.LogEvent(IxsaZo.Support.FlurryHelper.TuneInOrigins.PlaylistDetail, IxsaZo.Support.FlurryHelper.Items.Playlist);
				viewModel.Play();
            };
            pauseButtonContainer.Click += (sender, e) => viewModel.Pause();

            listView = FindViewById<ListView>(Resource.Id.playlistTrackListview);
            // The header becomes list position 0, so saved scroll positions count it as a row.
            listView.AddHeaderView(headerView);

            loadingProgressBar = FindViewById<ProgressBar>(Resource.Id.loading_progress_bar);

            // Subscribed after the views exist, because the handlers touch them; OnDestroyView
            // removes both subscriptions.
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            viewModel.RecentTracks.CollectionChanged += RecentTracksOnCollectionChanged;

            // This is done in a Task.Run here because the reactive magic doesn't seem to kick in when left to .OnCreateView
            Task.Run(async () =>
            {
                // Runs off the UI thread; the two update methods post their view work back through
                // Activity.RunOnUiThread, and do nothing if the fragment is no longer attached.
                await viewModel.LoadingOfPlaylistDetails();
                UpdateViewWithPlaylist();
                UpdateRecentTracks();
            });

            return RootView;
        }

        /// <summary>
        /// Unsubscribes so a view model that outlives this view no longer calls into views that
        /// were torn down.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (tracksAdapter != null)
                tracksAdapter.MoreClick -= TracksAdapterOnMoreClick;

            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            viewModel.RecentTracks.CollectionChanged -= RecentTracksOnCollectionChanged;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Saves the list's first visible row, header included, for OnCreateView to read back.
            outState.PutInt(ScrollPositionKey, listView.FirstVisiblePosition);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.share_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            if (item.ItemId == Resource.Id.actionbar_share)
            {
                // BuildShareObject is passed as a callback, so share text is built from whatever
                // playlist is loaded when the helper asks for it.
                ShareHelper.BuildShareIntents(BuildShareObject, Activity, "playlist");
            	ShareHelper.StartShareActivity();
                return true;
            }
            
            // Returning false lets other handlers process menu items other than share.
            return false;
        }

        #region IOnClickListener impl

        /// <summary>
        /// Handles taps on tag views made by CreateTag, which carry their Tag in a TagWrapper.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            // View.Tag holds a Java object, so the API Tag is wrapped; any view without the
            // wrapper is logged and ignored.
            if (!(v.Tag is TagWrapper tagWrapper))
            {
                logger.Warn("Click event from a view that does not have a TagWrapper. View: {0}", v);
                return;
            }

            var tag = tagWrapper.Tag;
            logger.Info("Tag clicked, navigating to playlists filtered to tag {0}", tag.Name);

            // Navigates to the playlists screen filtered by the tapped tag's name.
            Util.Go(Route.Playlists(tag: tag.Name));
        }

        #endregion

        /// <summary>
        /// Maps each view model property to the narrowest refresh; properties not listed here cause
        /// no view update.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(viewModel.IsPlaying):
                    UpdatePlayButton();
                    break;
                case nameof(viewModel.IsFollowing):
                    // The follow count changes along with the following state, so both are
                    // refreshed together.
                    UpdateFollowCount();
                    UpdateFollowButtonState();
                    break;
                case nameof(viewModel.Progress):
                    UpdateProgress();
                    break;
            }
        }

        private void RecentTracksOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRecentTracks();
        }

        /// <summary>
        /// Fills the header from the loaded playlist on the UI thread; if loading gave no playlist,
        /// only a warning is logged and the spinner stays visible.
        /// </summary>
        private void UpdateViewWithPlaylist()
        {
            Activity?.RunOnUiThread(() =>
            {
                if (viewModel.Playlist == null)
                {
                    logger.Warn("UpdateViewWithPlaylist: no playlist loaded yet");
                    return;
                }

                Title = viewModel.Playlist.Name;

                // Tags are appended to the container, not replacing what is already there.
                viewModel.Playlist.Tags.ForEach(t => tagContainer.AddView(CreateTag(t)));

                loadingProgressBar.Visibility = ViewStates.Gone;

                var imageUri = viewModel.Playlist.GetSizedImageUri(
                    Resources.GetDimensionPixelSize(Resource.Dimension.track_art_size), "default");
                // Once the art bitmap arrives, the follow-up work is posted to the art view so it
                // runs on the UI thread after layout.
                imageDownloader.QueueImageLoading(imageUri?.AbsoluteUri, Priority.Medium, artImageView, 
                                                  bitmap => artImageView.Post(() =>
                                                  {
                                                      var layoutParams = backgroundGradientImageView.LayoutParameters;
                                                      // The gradient is sized to a fifth of the measured
                                                      // background height: a 600 px background gives a 120
                                                      // px gradient.
                                                      layoutParams.Height = backgroundImageView.MeasuredHeight / 5;
                                                      backgroundGradientImageView.LayoutParameters = layoutParams;

                                                      // Runs after the art is loaded, because the blur is
                                                      // made from the art view's bitmap.
                                                      SetupBlurredBackground();
                                                  }));
                
                titleLabel.Text = viewModel.Playlist.Name;
                descriptionLabel.Text = viewModel.Playlist.Description;
                descriptionLabel.Visibility = string.IsNullOrWhiteSpace(viewModel.Playlist.Description)
                                                  ? ViewStates.Gone
                                                  : ViewStates.Visible;

                // A null IsFollowing is shown as not following.
                followButton.Checked = viewModel.IsFollowing.GetValueOrDefault();

                // Max is set before UpdateProgress, so the scaled value lands on the 0 to
                // ProgressMax scale.
                progressBar.Max = ProgressMax;
                UpdateProgress();

                // Builds the curator and counts block, which needs the playlist loaded just above.
                SetupStatsView();
                UpdatePlayButton();
            });
        }

        private void UpdatePlayButton()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Exactly one of play and pause is visible, driven only by IsPlaying.
                playButtonContainer.Visibility = viewModel.IsPlaying ? ViewStates.Gone : ViewStates.Visible;
                pauseButtonContainer.Visibility = viewModel.IsPlaying ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        private void UpdateProgress()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Scales the fraction to the bar's range: a Progress of 0.37 gives 0.37 × 5000 =
                // 1850, and a null Progress gives 0.
                var progressInt = (int)(viewModel.Progress.GetValueOrDefault() * ProgressMax);
                progressBar.Progress = progressInt;
            });
        }

        /// <summary>
        /// Replaces the list adapter with a fresh one each time the recent tracks change, and shows
        /// the progress heading only when there are tracks.
        /// </summary>
        private void UpdateRecentTracks()
        {
            Activity?.RunOnUiThread(() =>
            {
                // With no tracks, an empty adapter is still set, so the list shows no stale rows;
                // it gets no MoreClick handler since it has no rows to click.
                if (viewModel.RecentTracks.IsNullOrEmpty())
                {
                    playlistProgressHeadingContainer.Visibility = ViewStates.Gone;

                    tracksAdapter = new TracksAdapter(this, new List<TrackMetadata>());
                    listView.Adapter = tracksAdapter;

                    return;
                }

                // Copies the collection, so the adapter's list does not change under it when the
                // view model's collection changes.
                var listTracks = viewModel.RecentTracks.ToList();
                tracksAdapter = new TracksAdapter(this, listTracks);
                tracksAdapter.MoreClick += TracksAdapterOnMoreClick;

                // Playlist artwork stands in for any track whose own image URI is null.
                var placeholder = viewModel.GetPlaylistArtworkUri(Resources.GetDimensionPixelSize(Resource.Dimension.track_art_size));
                if (placeholder != null)
                    tracksAdapter.PlaceholderImage = placeholder.AbsoluteUri;

                listView.Adapter = tracksAdapter;
                // Zero is skipped, since it is the list's default position anyway.
                if (restoredScrollPosition != 0)
                    listView.SetSelection(restoredScrollPosition);

                playlistProgressHeadingContainer.Visibility = ViewStates.Visible;
            });
        }

        private void UpdateFollowCount()
        {
            Activity?.RunOnUiThread(() =>
            {
                // followersLabel only exists after SetupStatsView has run, so an early IsFollowing
                // change just skips the count.
                if (followersLabel != null)
                    followersLabel.Text = NumberFormat.Instance.Format(viewModel.Playlist.FollowCount);
            });
        }

        private void UpdateFollowButtonState()
        {
            Activity?.RunOnUiThread(() =>
            {
                followButton.Checked = viewModel.IsFollowing.GetValueOrDefault();
            });
        }

        /// <summary>
        /// Inflates the list header and stores its views in fields; the header is attached to no
        /// parent here, as AddHeaderView adds it later.
        /// </summary>
        private View OnCreateHeaderView(LayoutInflater inflater)
        {
            var rootView = inflater.Inflate(Resource.Layout.PlaylistDetail_HeaderView, null);

            backgroundImageView = rootView.FindViewById<ImageView>(Resource.Id.playlistDetailHeader);
            backgroundGradientImageView = rootView.FindViewById<ImageView>(Resource.Id.playlistDetailHeaderGradient);
            artImageView = rootView.FindViewById<FrescoProgressiveView>(Resource.Id.artImageView);
            playButtonContainer = rootView.FindViewById<ViewGroup>(Resource.Id.playButtonContainer);
            pauseButtonContainer = rootView.FindViewById<ViewGroup>(Resource.Id.pauseButtonContainer);
            titleLabel = rootView.FindViewById<TextView>(Resource.Id.titleTextView);
            descriptionLabel = rootView.FindViewById<TextView>(Resource.Id.descriptionTextView);
            tagContainer = rootView.FindViewById<ViewGroup>(Resource.Id.tagContainer);
            followButton = rootView.FindViewById<FollowButton>(Resource.Id.followButton);
            statsContainer = rootView.FindViewById<ViewGroup>(Resource.Id.statsContainer);
            playlistProgressHeadingContainer = rootView.FindViewById<ViewGroup>(Resource.Id.playlistProgressHeadingContainer);
            progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressBar);
            
            UpdateArtImageViewHierarchy();

            return rootView;
        }

        /// <summary>
        /// Gives the art view a loading placeholder and center-crop scaling for both placeholder
        /// and final image.
        /// </summary>
        private void UpdateArtImageViewHierarchy()
        {
            var hierarchy =
                new Com.Facebook.Drawee.Generic.GenericDraweeHierarchyBuilder(Resources)
                       .SetPlaceholderImage(Resource.Drawable.ic_loading_bg)
                       .SetActualImageScaleType(Com.Facebook.Drawee.Drawable.ScalingUtils.ScaleType.CenterCrop)
                       .SetPlaceholderImageScaleType(Com.Facebook.Drawee.Drawable.ScalingUtils.ScaleType.CenterCrop)
                       .Build();
            artImageView.Hierarchy = hierarchy;
        }

        /// <summary>
        /// Shared handler for the avatar, the "created by" label and the curator name, all leading
        /// to the curator's route.
        /// </summary>
        private void CuratorOnClick(object sender, EventArgs e)
        {
            Util.Go(Route.Curator(viewModel.CuratorSlug));
        }

        /// <summary>
        /// Rebuilds the stats block from scratch on each call and swaps it into statsContainer,
        /// picking the layout by whether there are new tracks.
        /// </summary>
        private void SetupStatsView()
        {
            if (viewModel.Playlist == null)
            {
                logger.Warn("SetupStatsView: no playlist loaded yet");
                return;
            }

            var hasNewTracks = viewModel.NewTrackCount > 0;

            // Create new so we create the new views for scalable subviews (fonts etc.)
            var inflater = Activity.LayoutInflater;
            // A positive new track count selects the layout with the new tracks section; zero or
            // less selects the plain one.
            var layoutId = hasNewTracks
                               ? Resource.Layout.PlaylistDetail_StatsView_WithNewTracks
                               : Resource.Layout.PlaylistDetail_StatsView;

            var rootView = inflater.Inflate(layoutId, null);

            curatorAvatarImageView = rootView.FindViewById<FrescoProgressiveView>(Resource.Id.curatorAvatarImageView);
            createdByLabel = rootView.FindViewById<TextView>(Resource.Id.curatorLabel);
            curatorNameContainer = rootView.FindViewById<ViewGroup>(Resource.Id.curatorNameContainer);
            curatorNameLabel = rootView.FindViewById<TextView>(Resource.Id.curatorNameTextView);
            staffIndicatorImageView = rootView.FindViewById<ImageView>(Resource.Id.staffIndicatorImageView);
            newTracksCountLabel = rootView.FindViewById<TextView>(Resource.Id.newTracksCountTextView);
            newTracksLabel = rootView.FindViewById<TextView>(Resource.Id.youveGotNewTracksTextView);
            noOfTracksLabel = rootView.FindViewById<TextView>(Resource.Id.playlistDetailTrackCountTextView);
            durationLabel = rootView.FindViewById<TextView>(Resource.Id.playlistDetailTimeTextView);
            followersLabel = rootView.FindViewById<TextView>(Resource.Id.playlistDetailFollowersTextView);
            playsLabel = rootView.FindViewById<TextView>(Resource.Id.playlistDetailPlaysTextView);

            // Handle the NewTracksLabel visibility separately since it's a non-nullable field in ON
            if (newTracksLabel != null && newTracksCountLabel != null)
            {
                newTracksLabel.Visibility = newTracksCountLabel.Visibility = hasNewTracks
                                                                                 ? ViewStates.Visible
                                                                                 : ViewStates.Gone;
                if (hasNewTracks)
                    newTracksCountLabel.Text = viewModel.NewTrackCount.ToString();
            }

            // Handlers are attached to views that were just inflated, so each rebuild starts with
            // fresh views carrying one handler each.
            curatorAvatarImageView.Click += CuratorOnClick;
            createdByLabel.Click += CuratorOnClick;
            curatorNameContainer.Click += CuratorOnClick;

            var curatorArtworkUri =
                viewModel.GetCuratorArtworkUri(Resources.GetDimensionPixelSize(Resource.Dimension.avatar_dimens));
            if (curatorArtworkUri != null)
                imageDownloader.QueueImageLoading(curatorArtworkUri.AbsoluteUri, Priority.Medium, curatorAvatarImageView);

            curatorNameLabel.Text = viewModel.Playlist.Curator.Name;
            staffIndicatorImageView.Visibility = viewModel.Playlist.Curator.Official ? ViewStates.Visible : ViewStates.Gone;

            noOfTracksLabel.Text = NumberFormat.Instance.Format(viewModel.Playlist.TrackCount);
            // Duration is shown as its string form in parentheses.
            durationLabel.Text = $"({viewModel.Playlist.Duration})";
            followersLabel.Text = NumberFormat.Instance.Format(viewModel.Playlist.FollowCount);
            playsLabel.Text = NumberFormat.Instance.Format(viewModel.Playlist.PlayCount);

            // Clears the previous stats block so repeated calls replace it instead of stacking
            // copies.
            statsContainer.RemoveAllViews();
            statsContainer.AddView(rootView);
        }

        /// <summary>
        /// Builds one styled tag chip for the flow layout; its margins space chips horizontally and
        /// vertically.
        /// </summary>
        private TextView CreateTag(Tag tag)
        {
            var textView = new TextView(Activity)
            {
                Text = tag.Name,
                Gravity = GravityFlags.Left | GravityFlags.CenterVertical
            };

            var layoutParams = new FlowLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    RightMargin = Activity.Resources.GetDimensionPixelSize(Resource.Dimension.tag_horiz_distance),
                    BottomMargin = Activity.Resources.GetDimensionPixelSize(Resource.Dimension.tag_vert_distance)
                };
            textView.LayoutParameters = layoutParams;

        	textView.SetTypeface(global::Android.Support.V4.Content.Res.ResourcesCompat.GetFont(textView.Context, Resource.Font.firasans_regular), global::Android.Graphics.TypefaceStyle.Normal);
            textView.SetTextSize(global::Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.ixsazo_prefer_small_text));
            textView.SetLineSpacing(0f, 1f);
            textView.SetTextColor(Util.GetColor(Resource.Color.ixsaZoDarkerBlue, Activity));
            textView.SetBackgroundResource(Resource.Drawable.tag_rounded_overlay);

            // The wrapper lets the fragment's OnClick recover the API Tag from the tapped view.
            textView.Tag = new TagWrapper(tag);
            textView.SetOnClickListener(this);

            return textView;
        }

        /// <summary>
        /// This is a little hack to circumvent not being able to specify a blur transformation on <see cref="Fresco"/>
        /// </summary>
        private void SetupBlurredBackground()
        {
            // Works only once the art view holds a bitmap drawable; otherwise it logs and returns
            // without a background.
            var originalBitmap = (artImageView.Drawable as global::Android.Graphics.Drawables.BitmapDrawable)?.Bitmap;
            if (originalBitmap == null)
            {
                logger.Debug("SetupBlurredBackground: couldn't get bitmap to work from");
                return;
            }

            // The blur runs on a worker task; the continuation uses the context captured here,
            // which is the UI thread since this method is called from a posted callback, so the
            // image view is set on that thread.
            Task.Factory.StartNew(() => BitmapUtil.CreateBlurredImage(Activity, originalBitmap, BackgroundBlurRadius))
                .ContinueWith(task =>
            {
                logger.Debug("ContinueWith result: {0}", task.Result == null ? "[null]" : "Yep");
	                
                backgroundImageView.SetImageBitmap(task.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Reacts to a "more" icon toggle: any open dialog is closed first, and a new one opens
        /// only when the icon has just become selected.
        /// </summary>
        private void TracksAdapterOnMoreClick(object sender, TracksAdapter.TrackMoreClickEventArgs args)
        {
            dialog?.BaseDialog.Dismiss();

            // A tap that deselects the icon only closes the open dialog.
            if (!args.MoreIconImageView.Selected)
                return;

            // The track is tied to the playlist player context, so playback started from the
            // dialog counts as playlist playback.
            TrackWithContext trackWithContext = args.Track.ConvertToTrackWithContext(BaseAudioPlayer.PlayerContext.Playlist);
            dialog = new TrackDialog(Activity, trackWithContext, playlist:viewModel.Playlist) { DialogOrigin = FlurryHelper.TuneInOrigins.PlaylistDetail };
            dialog.Show();
            // Clears the icon's selected state when the dialog closes, so the next tap opens it
            // again.
            dialog.BaseDialog.DismissEvent += (s, a) => args.MoreIconImageView.Selected = false;
        }
        
        /// <summary>
        /// Returns null when no playlist is loaded; otherwise builds the text to share and the
        /// plain message without a link.
        /// </summary>
        private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
        	if (viewModel.Playlist == null)
        		return null;
        	
        	string shareText;
        	string originalString;
            switch (shareTarget)
            {
                // Twitter gets the formatted message with the share link appended: a message "M"
                // and link "L" give "M L", with "M" kept as the plain string.
                case "twitter":
                    originalString = shareText = Resources.GetString(Resource.String.sharing_content, 
                        viewModel.Playlist.Name,
                            networkName);
                    shareText = $"{shareText} {viewModel.Playlist.ShareUri.AbsoluteUri}";
                    break;
                case "facebook":
                    // Facebook gets only the link as share text, and the formatted Facebook
                    // message as the plain string.
                    shareText = viewModel.Playlist.ShareUri.AbsoluteUri;
                    originalString = Resources.GetString(Resource.String.facebook_sharing_content, 
                    	viewModel.Playlist.Name,
                    		networkName);
                    break;
                default:
                    // Any other target uses the Facebook message with the link appended, in the
                    // same way as the Twitter case.
                    originalString = shareText = Resources.GetString(Resource.String.facebook_sharing_content, 
                        viewModel.Playlist.Name,
                            networkName);
                    shareText = $"{shareText} {viewModel.Playlist.ShareUri.AbsoluteUri}";
                    break;
            }
            
        	return new ShareHelper.ShareObject(shareText, originalString);
        }

        #region Nested type: TagWrapper

        /// <summary>
        /// Java-object wrapper so an API Tag can be stored in a view's Tag property.
        /// </summary>
        private class TagWrapper : Object
        {
            public TagWrapper(Tag tag)
            {
                Tag = tag;
            }

            public Tag Tag { get; }
        }

        #endregion

        #region Nested type: TracksAdapter

        /// <summary>
        /// Binds recent tracks to rows and raises MoreClick when a row's "more" icon is tapped.
        /// </summary>
        private class TracksAdapter : ArrayAdapter<TrackMetadata>
        {
            private readonly PlaylistDetailFragment fragment;
            /// <summary>
            /// Kept alongside the base adapter's copy so GetView and MoreClicked can index tracks
            /// by position.
            /// </summary>
            private readonly List<TrackMetadata> tracks;

            #region ctors

            public TracksAdapter(PlaylistDetailFragment fragment, List<TrackMetadata> tracks) :
                base(fragment.Activity, Resource.Layout.List_Item_Track, tracks)
            {
                this.fragment = fragment;
                this.tracks = tracks;
            }

            #endregion

            /// <summary>
            /// Reuses a recycled row when it carries a ViewHolder, and otherwise inflates a new row
            /// with its own holder.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                ViewHolder holder = null;

                View view = convertView;
                TrackMetadata track = tracks[position];
                if (view != null)
                    holder = view.Tag as ViewHolder;

                if (holder == null)
                {
                    view = fragment.Activity.LayoutInflater.Inflate(Resource.Layout.List_Item_Track, null);
                    holder = new ViewHolder(this, view, fragment.imageDownloader);
                    view.Tag = holder;
                }

                holder.Artist = track.DisplayArtist;
                holder.Title = track.DisplayTitle;
                holder.Duration = track.Length;
                holder.ShowTimeAgo = true;
                holder.TimeAgo = track.StartedAt;
                // Set on every bind, because a recycled row's holder must report the track it
                // currently shows.
                holder.Position = position;

                var trackUri = track.GetSizedImageUri(
                    fragment.Resources.GetDimensionPixelSize(Resource.Dimension.avatar_dimens), "default");
                // Falls back to the playlist placeholder when the track has no sized image URI;
                // the placeholder itself may be null if none was set.
                holder.ArtUrl = trackUri?.AbsoluteUri ?? PlaceholderImage;

                return view;
            }

            /// <summary>
            /// Set once by UpdateRecentTracks, before the adapter is given to the list.
            /// </summary>
            public string PlaceholderImage { private get; set; }

            /// <summary>
            /// Called by a ViewHolder with its current position, and turns that position back into
            /// a track for the event.
            /// </summary>
            private void MoreClicked(int pos, ImageView moreIconImageView)
            {
                var args = new TrackMoreClickEventArgs(tracks[pos], moreIconImageView);
                MoreClick?.Invoke(this, args);
            }

            public event EventHandler<TrackMoreClickEventArgs> MoreClick;

            #region Nested type: TrackMoreClickEventArgs

            /// <summary>
            /// Carries the icon view as well, so the handler can read and reset its selected state.
            /// </summary>
            public class TrackMoreClickEventArgs : EventArgs
            {
                public TrackMoreClickEventArgs(TrackMetadata track, ImageView moreIconImageView)
                {
                    Track = track;
                    MoreIconImageView = moreIconImageView;
                }

                public TrackMetadata Track { get; }

                public ImageView MoreIconImageView { get; }
            }

            #endregion

            #region Nested type: ViewHolder

            /// <summary>
            /// Caches one row's subviews and acts as click listener for the row's "more" area; the
            /// setters below write straight into the views.
            /// </summary>
            private class ViewHolder : Object, View.IOnClickListener
            {
                private readonly Context context;
                private readonly TracksAdapter adapter;
                private readonly FrescoProgressiveView artImageView;
                private readonly TextView artistTextView;
                private readonly TextView titleTextView;
                private readonly TextView durationTextView;
                private readonly View timeSeparatorLabel;
                private readonly TextView timeAgoLabel;
                private readonly ImageView moreIconImageView;
                private readonly ProgressiveImageDownloader imageDownloader;

                public ViewHolder(TracksAdapter adapter, View rootView, ProgressiveImageDownloader imageDownloader)
                {
                    this.adapter = adapter;
                    this.imageDownloader = imageDownloader;
                    context = adapter.Context;

                    artImageView = rootView.FindViewById<FrescoProgressiveView>(Resource.Id.artImageView);
                    artistTextView = rootView.FindViewById<TextView>(Resource.Id.artistTextView);
                    titleTextView = rootView.FindViewById<TextView>(Resource.Id.titleTextView);
                    durationTextView = rootView.FindViewById<TextView>(Resource.Id.durationTextView);
                    timeSeparatorLabel = rootView.FindViewById<View>(Resource.Id.timeSeparatorLabel);
                    timeAgoLabel = rootView.FindViewById<TextView>(Resource.Id.timeAgoLabel);
                    moreIconImageView = rootView.FindViewById<ImageView>(Resource.Id.moreIconImageView);
                    // The larger container takes the click, not the icon itself, giving a bigger
                    // touch target.
                    var moreIconTouchArea = rootView.FindViewById<ViewGroup>(Resource.Id.moreIconContainer);

                    // Starts deselected, because the selected state tells the fragment whether to
                    // open or only close the dialog.
                    moreIconImageView.Selected = false;
                    moreIconTouchArea.SetOnClickListener(this);
                }

                public int Position { private get; set; }

                public string ArtUrl
                {
                    // Setting a URL queues an image load into the art view; reading it back is not
                    // possible.
                    set => imageDownloader.QueueImageLoading(value, Priority.Medium, artImageView);
                }

                public string Artist
                {
                    set => artistTextView.Text = value;
                }

                public string Title
                {
                    set => titleTextView.Text = value;
                }

                [Annotations.CanBeNull]
                public TimeSpan? Duration
                {
                    // A null duration shows the unknown label instead of a time.
                    set => durationTextView.Text = value?.FormatAsPlaybackTime() ?? context.Resources.GetString(Resource.String.ixsazo_unknown_label);
                }

                public bool ShowTimeAgo
                {
                    // The separator and the time-ago label are shown or hidden together.
                    set => timeSeparatorLabel.Visibility = timeAgoLabel.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }

                [Annotations.CanBeNull]
                public DateTimeOffset? TimeAgo
                {
                    // A null start time clears the label.
                    set => timeAgoLabel.Text = value?.FormatTimeAgo() ?? string.Empty;
                }

                #region Implementation of IOnClickListener

                public void OnClick(View v)
                {
                    // Toggles before notifying, so the fragment sees the new state: selected opens
                    // the dialog, deselected only closes it.
                    moreIconImageView.Selected = !moreIconImageView.Selected;
                    adapter.MoreClicked(Position, moreIconImageView);
                }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
