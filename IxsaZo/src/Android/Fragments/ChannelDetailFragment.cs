/*
 * Shows one channel's page: its artwork and text, favorite state, the track now playing, recently
 * played tracks, upcoming shows and similar channels, with controls to tune in, stop, favorite and
 * share. The channel id travels in Arguments. OnCreate waits for the app to be ready and builds
 * the view model from that id. OnCreateView finds views and wires clicks, then PopulateWhenReady
 * waits again, fills the fixed text, subscribes to view model changes and runs UpdateAll. After
 * that, property changes from the view model and the audio player are moved to the UI thread and
 * routed to the matching Update method. Scroll position and list expansion survive view recreation
 * through the saved instance bundle, and the view model is active only while the fragment is
 * resumed and the main content is visible.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Graphics.Drawable;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using Com.Appsflyer;

namespace IxsaZo.Android.Fragments
{
	/// <summary>
	/// Implements IShowInfoProxy so the upcoming events adapter can ask this fragment, row by row,
	/// whether a show is live, playing or followed, and which action button to offer.
	/// </summary>
	public class ChannelDetailFragment : ContentFragment, ShowsAdapter.IShowInfoProxy
	{
		/// <summary>
		/// Passed to ChannelDetailViewModel together with the channel in OnCreate.
		/// </summary>
		private const int TotalUpcomingEvents = 10;
		/// <summary>
		/// Rows shown in the recently played and upcoming lists while collapsed; with 5 items, 3
		/// rows appear plus a show more label, and with 3 or fewer every row appears and the label
		/// is hidden.
		/// </summary>
		private const int CollapsedItemsShown = 3;

		/// <summary>
		/// Arguments key for the channel id, written by the channel constructor and read in
		/// OnCreate.
		/// </summary>
		private const string ChannelIdKey = "ChannelDetailFragment.channelId";
		/// <summary>
		/// Keys for the saved instance bundle, written in OnSaveInstanceState and read back in
		/// ReadState.
		/// </summary>
		private const string CachedScrollYKey = "ChannelDetailFragment.CachedScrollY";
		private const string RecentExpandedKey = "ChannelDetailFragment.RecentExpanded";
		private const string UpcomingExpandedKey = "ChannelDetailFragment.UpcomingExpandedKey";

		private readonly Logger logger = LogManager.GetLogger(nameof(ChannelDetailFragment));

		// Holds onto the scroll position to be restored when the view is recreated (after sleep or tab change)
		private int cachedScrollY = 0;
		/// <summary>
		/// Set by every UpdateRecentlyPlayed call, so later data updates rebuild the list with the
		/// same expansion the user chose.
		/// </summary>
		private bool recentExpanded = false;
		private bool upcomingExpanded = false;

		private ScrollView scrollView;

		private FrescoProgressiveView channelArtImageView;
		private TextView channelNameLabel;
		private TextView channelDescriptionLabel;
		private TextView channelCuratorLabel;

		private FrameLayout toggleFavoriteFrameLayout;
		private ImageView favoriteChannelImageView;

		private FrameLayout playPauseContainer;
		private ImageView playPauseIconImageView;
		private TextView playPauseLabel;

		private ViewGroup nowPlayingContainer;
		private FrescoProgressiveView currentTrackArtImageView;
		private TextView currentTrackAuthorLabel, currentTrackTitleLabel;
		private ImageView trackTimeImageView;
		private TextView trackTimeTextView;
		private TextView onAirLabel;
		private ImageButton currentTrackMenuImageButton;

		private RelativeLayout viewCalendarRelativeLayout;

		private LinearLayout upcomingShowsLinearLayout;
		private RecyclerView upcomingShowsListView;
		private TextView showMoreUpcomingLabel;

		private LinearLayout recentlyPlayedLinearLayout;
		private RecyclerView recentlyPlayedListView;
		private TextView showMoreRecentTracksLabel;

		private LinearLayout similarChannelsLinearLayout;
		private AdvancedRecyclerView similarChannelsListView;
		private SimilarChannelListAdapter similarChannelsAdapter;

		private TextView viewCalendarLinkLabel;

		private ChannelDetailViewModel viewModel;
		private IxsaZoApplication app;
		private AudioPlayer audioPlayer;
		private FrescoBitmapLoader bitmapLoader;
		/// <summary>
		/// Last track dialog opened; ShowTrackDialog dismisses it before opening another, so at
		/// most one is shown.
		/// </summary>
		private TrackDialog dialog;
		/// <summary>
		/// Computed in UpdateIsPlaying; decides whether the play/pause button stops playback or
		/// tunes in.
		/// </summary>
		private bool isPlaying;

		/// <summary>
		/// Filled by UpdateShowOnAir from the view model lookup; null when nothing is airing on
		/// this channel.
		/// </summary>
		private UpcomingEvent eventOnAir;

		/// <summary>
		/// Parameterless constructor for the framework when it recreates the fragment; the
		/// Arguments bundle set by the other constructor is restored by the platform.
		/// </summary>
		[UsedImplicitly]
		public ChannelDetailFragment() : base(Resource.Layout.fragment_channel_detail, "channel-detail")
		{
		}

		public ChannelDetailFragment(IxsaZoAPI.Channel channel) : base(Resource.Layout.fragment_channel_detail, "channel-detail")
		{
			Arguments = new Bundle();
			Arguments.PutInt(ChannelIdKey, (int)channel.Id);
		}

		/// <summary>
		/// Null until OnCreate has built the view model after the app became ready.
		/// </summary>
		public long? ChannelId => viewModel?.Channel?.Id;

		public ShowsAdapter.ItemAction ShownAction => ShowsAdapter.ItemAction.Follow;

		/// <summary>
		/// Looks up the event airing on this channel and compares its show id; when nothing airs,
		/// the lookup leaves upcomingEvent null and the comparison yields false.
		/// </summary>
		public bool IsLive(IxsaZoAPI.Show show)
		{
			viewModel.CurrentlyAiringOnChannels.TryGetValue(viewModel.Channel.Id, out UpcomingEvent upcomingEvent);
			return upcomingEvent?.Event.Show.Id == show.Id;
		}

		/// <summary>
		/// A show counts as playing only when it is live on this channel and the view model reports
		/// the channel playing.
		/// </summary>
		public bool IsPlaying(IxsaZoAPI.Show show) => IsLive(show) && viewModel.ChannelIsPlaying;

		/// <summary>
		/// Always false here, so upcoming rows offer no reminder state.
		/// </summary>
		public bool IsEventReminderEnabled(IxsaZoAPI.Show show) => false;

		public bool IsFollowed(IxsaZoAPI.Show show) => viewModel.IsFollowed(show);

		/// <summary>
		/// The view model and Title are assigned only after the await, so code that can run earlier
		/// (OnDestroy, UpdateIsPlaying, the property handlers) checks viewModel for null.
		/// </summary>
		public override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			app = ((Application)Activity.Application).App;
			audioPlayer = app.AudioPlayer;
			bitmapLoader = new FrescoBitmapLoader();

			await app.WaitForReady();

			// Dependent on the app being ready
			viewModel = new ChannelDetailViewModel(app.GetChannel(Arguments.GetInt(ChannelIdKey)), TotalUpcomingEvents);
			Title = viewModel.Channel.Name;

			FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.ChannelsScreens.ChannelDetails);

			// Makes the framework call OnCreateOptionsMenu, which adds the share item.
			HasOptionsMenu = true;
		}

		/// <summary>
		/// Waiting for readiness guarantees viewModel exists; if the main content is hidden,
		/// activation is left to MainActivityOnContentVisibilityChanged.
		/// </summary>
		public override async void OnResume()
		{
			base.OnResume();

			await app.WaitForReady();

			if (MainActivity.ContentVisible)
				viewModel.Active = true;
		}

		public override async void OnPause()
		{
			base.OnPause();

			await app.WaitForReady();

			viewModel.Active = false;
		}

		/// <summary>
		/// viewModel is still null if the fragment is destroyed before the app became ready, so
		/// there is nothing to dispose.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();

			if (viewModel == null)
				return;
			viewModel.Dispose();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// Runs before PopulateWhenReady so the restored cachedScrollY is in place before the
			// first ScrollTo.
			ReadState(savedInstanceState);

			// Find views
			scrollView = FindViewById<ScrollView>(Resource.Id.scroll_view);
			channelArtImageView = FindViewById<FrescoProgressiveView>(Resource.Id.image_channel_art);
			channelNameLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_channel_name);
			channelDescriptionLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_channel_description);
			channelCuratorLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_curator_name);

			playPauseContainer = FindViewById<FrameLayout>(Resource.Id.container_channel_detail_play_pause);
			playPauseIconImageView =
				FindViewById<ImageView>(Resource.Id.image_view_channel_detail_play_pause_channel_icon);
			playPauseLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_play_pause_label);

			nowPlayingContainer = FindViewById<ViewGroup>(Resource.Id.container_channel_detail_now_playing);
			currentTrackArtImageView = FindViewById<FrescoProgressiveView>(Resource.Id.image_channel_detail_album_art);
			currentTrackAuthorLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_track_artist);
			currentTrackTitleLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_track_title);
			trackTimeTextView = FindViewById<TextView>(Resource.Id.text_view_channel_detail_track_time);
			trackTimeImageView = FindViewById<ImageView>(Resource.Id.image_view_channel_detail_track_time_clock);
			onAirLabel = FindViewById<TextView>(Resource.Id.text_view_channel_detail_on_air_icon);
			currentTrackMenuImageButton =
				FindViewById<ImageButton>(Resource.Id.image_button_channel_detail_track_menu);

			toggleFavoriteFrameLayout = FindViewById<FrameLayout>(Resource.Id.frame_layout_channel_detail_toggle_favorite);
			favoriteChannelImageView = FindViewById<ImageView>(Resource.Id.image_view_channel_detail_favorite_icon);

			viewCalendarRelativeLayout =
				FindViewById<RelativeLayout>(Resource.Id.relative_layout_channel_detail_view_calendar);

			recentlyPlayedLinearLayout =
				FindViewById<LinearLayout>(Resource.Id.linear_layout_channel_detail_recently_played);
			recentlyPlayedListView =
				FindViewById<RecyclerView>(Resource.Id.list_view_channel_detail_recently_played);
			showMoreRecentTracksLabel =
				FindViewById<TextView>(Resource.Id.text_view_channel_detail_show_more_recent);

			upcomingShowsLinearLayout =
				FindViewById<LinearLayout>(Resource.Id.linear_layout_channel_detail_upcoming_shows);
			upcomingShowsListView =
				FindViewById<RecyclerView>(Resource.Id.list_view_channel_detail_upcoming_shows);
			viewCalendarLinkLabel =
				FindViewById<TextView>(Resource.Id.text_view_channel_detail_view_calendar_link);
			showMoreUpcomingLabel =
				FindViewById<TextView>(Resource.Id.text_view_channel_detail_show_more_upcoming);

			similarChannelsLinearLayout =
				FindViewById<LinearLayout>(Resource.Id.linear_layout_channel_detail_similar_channels);
			similarChannelsListView =
				FindViewById<AdvancedRecyclerView>(Resource.Id.list_view_channel_detail_similar_channels);

			// Configure views
			playPauseContainer.Click += PlayChannelClicked;
			toggleFavoriteFrameLayout.Click += ToggleFavoriteClicked;
			viewCalendarRelativeLayout.Click += ViewCalendarClicked;
			// Prefers the likeable form of the current track when the view model has one; does
			// nothing when no track is current.
			currentTrackMenuImageButton.Click += (s, e) =>
			{
				if (viewModel.CurrentTrack != null)
					ShowTrackDialog(viewModel.CurrentLikeableTrack ?? viewModel.CurrentTrack.Track);
			};

			viewCalendarRelativeLayout.AddTouchFeedback(Activity, Resource.Color.ripple_dark, Resource.Drawable.background_lightgray_rounded_border);

			viewCalendarLinkLabel.Click += ViewCalendarClicked;

			// Set up event listeners
			audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;

			// Passing true shows every track; UpdateRecentlyPlayed stores the flag so later
			// rebuilds stay expanded.
			showMoreRecentTracksLabel.Click += (sender, args) => UpdateRecentlyPlayed(true);
			// refresh is false so the adapter is rebuilt with all events; with true it would only
			// re-notify the existing collapsed rows.
			showMoreUpcomingLabel.Click += (sender, args) => UpdateUpcomingEvents(false, true);

			// Every scroll updates cachedScrollY, which OnSaveInstanceState saves and
			// ExpandRecyclerListToFullHeight scrolls back to.
			scrollView.ViewTreeObserver.ScrollChanged += (sender, args) => { cachedScrollY = scrollView.ScrollY; };

			// Set up views
			ClipArtImageView();

			// Not awaited: RootView is returned at once and filled in once the app is ready.
			PopulateWhenReady();

			return RootView;
		}

		private void ClipArtImageView()
		{
			// ClipToOutline exists only from API level 21.
			if ((int)Build.VERSION.SdkInt >= 21)
				channelArtImageView.ClipToOutline = true;
		}

		/// <summary>
		/// Each value is replaced only when its key is present, so a null bundle or a missing key
		/// keeps the field's current value.
		/// </summary>
		private void ReadState(Bundle savedInstanceState)
		{
			if (savedInstanceState != null && savedInstanceState.ContainsKey(CachedScrollYKey))
				cachedScrollY = savedInstanceState.GetInt(CachedScrollYKey, cachedScrollY);
			if (savedInstanceState != null && savedInstanceState.ContainsKey(RecentExpandedKey))
				recentExpanded = savedInstanceState.GetBoolean(RecentExpandedKey, recentExpanded);
			if (savedInstanceState != null && savedInstanceState.ContainsKey(UpcomingExpandedKey))
				upcomingExpanded = savedInstanceState.GetBoolean(UpcomingExpandedKey, upcomingExpanded);
		}

		/// <summary>
		/// Undoes the subscriptions made in OnCreateView and PopulateWhenReady so handlers stop
		/// touching views that no longer exist.
		/// </summary>
		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Remove the ListView adapters so that they're available for the garbage collector to collect.
			upcomingShowsListView.SetAdapter(null);
			similarChannelsListView.SetAdapter(null);

			// The view model subscription only happens after readiness, so viewModel may still be
			// null here.
			if (viewModel != null)
				viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

			audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
			MainActivity.ContentVisibilityChanged -= MainActivityOnContentVisibilityChanged;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			outState.PutInt(CachedScrollYKey, cachedScrollY);
			outState.PutBoolean(RecentExpandedKey, recentExpanded);
			outState.PutBoolean(UpcomingExpandedKey, upcomingExpanded);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.channel_detail, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		/// <summary>
		/// Returns true only for the share item; every other item is reported as not handled.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			if (item.ItemId == Resource.Id.item_channel_detail_action_share)
			{
				ShareHelper.BuildShareIntents(BuildShareObject, Activity, "channel");
				ShareHelper.StartShareActivity();
				return true;
			}

			return false;
		}

		private async void PopulateWhenReady()
		{
			await app.WaitForReady();

			// Created here, after readiness, and before UpdateAll; UpdateSimilarChannels calls
			// NotifyDataSetChanged on it and relies on this order.
			similarChannelsAdapter = new SimilarChannelListAdapter(this, viewModel.SimilarChannels);
			similarChannelsAdapter.ChannelClicked += ChannelClicked;

			similarChannelsListView.SetAdapter(similarChannelsAdapter);

			// Pixel width used to request a scaled channel image.
			int size = Resources.GetDimensionPixelSize(Resource.Dimension.channel_detail_channel_image_size);
			var channel = viewModel.Channel;
			// Label-less artwork wins over default artwork; when neither flag is set no image is
			// queued.
			if (channel.HasLabelLessArtwork || channel.HasDefaultArtwork)
			{
				string imageUrl = IxsaZoAPI
					.GetProportionallyScaledImageUri(
						channel.HasLabelLessArtwork
							? channel.LabelLessImageUrlString
							: channel.DefaultImageUrlString, size).ToString();
				ProgressiveImageDownloader.Instance.QueueImageLoading(imageUrl,
				                                                      Com.Facebook.Imagepipeline.Common.Priority
				                                                         .Medium, channelArtImageView);
			}

			// Trim requires Name, Description and ChannelDirector to be non-null.
			channelNameLabel.Text = viewModel.Channel.Name.Trim();
			channelDescriptionLabel.Text = viewModel.Channel.Description.Trim();
			channelCuratorLabel.Text = viewModel.Channel.ChannelDirector.Trim();

			UpdateCurrentTrack();

			// Subscribing before UpdateAll means changes that arrive later are handled by events,
			// and UpdateAll covers the state present at this point.
			viewModel.PropertyChanged += ViewModelOnPropertyChanged;
			MainActivity.ContentVisibilityChanged += MainActivityOnContentVisibilityChanged;
			UpdateAll();

			// This first scroll may happen before the lists reach full height, so
			// ExpandRecyclerListToFullHeight repeats it after each list grows.
			scrollView.ScrollTo(0, cachedScrollY);
			RootView.RequestLayout();
		}

		/// <summary>
		/// Change events may arrive on any thread, so handling is posted to the UI thread; with no
		/// Activity (fragment detached) the event is dropped.
		/// </summary>
		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Activity?.RunOnUiThread(() =>
			{
				if (viewModel == null)
					return;

				switch (e.PropertyName)
				{
					case nameof(viewModel.ChannelIsFavorite):
						UpdateFavoriteState();
						break;
					case nameof(viewModel.ChannelUriToShare):
						UpdateShareIntent();
						break;
					case nameof(viewModel.SimilarChannels):
						UpdateSimilarChannels();
						break;
					case nameof(viewModel.UpcomingEvents):
						// A new event list rebuilds the adapter with the current expansion, so
						// new or changed events are shown.
						UpdateUpcomingEvents(false, upcomingExpanded);
						break;
					// The on-air change alters what IsLive and IsPlaying answer for each row, so
					// the upcoming list is rebuilt as well as the on-air label.
					case nameof(viewModel.CurrentlyAiringOnChannels):
						UpdateShowOnAir();
						UpdateUpcomingEvents(false, upcomingExpanded);
						break;
					case nameof(viewModel.CurrentTrack):
						UpdateCurrentTrack();
						UpdateShowOnAir();
						break;
					case nameof(viewModel.RecentlyPlayed):
						UpdateRecentlyPlayed(recentExpanded);
						break;
				}
			});
		}

		/// <summary>
		/// Player state changes recompute the play/pause button; a track change rebuilds recently
		/// played, but only once the view model exists.
		/// </summary>
		private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			Activity?.RunOnUiThread(() =>
			{
				switch (args.PropertyName)
				{
					case nameof(AudioPlayer.CurrentChannel):
					case nameof(AudioPlayer.State):
					case nameof(AudioPlayer.Context):
					case nameof(AudioPlayer.CanPause):
						UpdateIsPlaying();
						break;
					case nameof(AudioPlayer.Track):
						if (viewModel != null)
							UpdateRecentlyPlayed(recentExpanded);
						break;
				}
			});
		}

		/// <summary>
		/// Keeps the view model active only while the main content is visible, mirroring the check
		/// in OnResume.
		/// </summary>
		private void MainActivityOnContentVisibilityChanged(object sender, EventArgs e)
		{
			if (MainActivity.ContentVisible)
				viewModel.Active = true;
			else
				viewModel.Active = false;
		}

		private void PlayChannelClicked(object sender, EventArgs e)
		{
			if (isPlaying)
				audioPlayer.Stop();
			else
				TuneIn();
		}

		/// <summary>
		/// The message is chosen before toggling, so a channel that was a favorite gets the no
		/// longer favorite text.
		/// </summary>
		private void ToggleFavoriteClicked(object sender, EventArgs e)
		{
			string message = Resources.GetString(viewModel.ChannelIsFavorite
				                                     ? Resource.String.channel_detail_no_longer_favorite_message
				                                     : Resource.String.channel_detail_favorite_message,
			                                     viewModel.Channel.Name);
			viewModel.ToggleFavorite();
			Toast.MakeText(Activity, message, ToastLength.Short).Show();
		}

		private void ViewCalendarClicked(object sender, EventArgs e)
		{
			Todo("View calendar for channel");
		}

		/// <summary>
		/// Info taps open the channel's page through the channel search route; other taps tune
		/// straight in to that channel; the analytics event is logged in both cases.
		/// </summary>
		private void ChannelClicked(object sender, SimilarChannelListAdapter.ChannelClickEventArgs e)
		{
			if (e.Info)
			{
				Util.Go(Route.ChannelSearch(e.Channel.Id));
			}
			else
			{
				TuneIn(e.Channel.Id);
			}
			FlurryHelper.SimilarChannelTapEvent.LogEvent();
		}

		/// <summary>
		/// With no id, tunes in to this fragment's own channel.
		/// </summary>
		private void TuneIn(long? channelId = null)
		{
			channelId = channelId ?? viewModel.Channel.Id;
			Util.Go(Route.PlayChannel(channelId.Value));
			MainActivity.AutoExpandPlayer(false);
			FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.ChannelDetail,
			                                  FlurryHelper.Items.Channel);
			AppsFlyerLib.Instance.TrackEvent(Context, "channel_tune_in", null);
		}

		/// <summary>
		/// On the first call the upcoming list has no adapter yet, so refresh true still builds it;
		/// later refresh calls only re-notify rows.
		/// </summary>
		private void UpdateAll()
		{
			UpdateIsPlaying();
			UpdateShowOnAir();
			UpdateFavoriteState();
			UpdateRecentlyPlayed(recentExpanded);
			UpdateUpcomingEvents(true, upcomingExpanded);
			UpdateSimilarChannels();
			UpdateShareIntent();
			UpdateCurrentTrack();
		}

		/// <summary>
		/// Playing means the player is on this channel, in radio context and not idle; for example
		/// a different channel, a non-radio context or an idle player all show the play icon.
		/// </summary>
		private void UpdateIsPlaying()
		{
			if (viewModel == null)
				return;
			isPlaying = audioPlayer.CurrentChannel != null &&
			            audioPlayer.CurrentChannel.Id == viewModel.Channel.Id &&
			            audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio &&
			            audioPlayer.State != BaseAudioPlayer.PlayerState.Idle;

			Activity.RunOnUiThread(() =>
			{
				playPauseIconImageView.SetImageResource(!isPlaying
					                                        ? Resource.Drawable.player_play
					                                        : Resource.Drawable.player_pause);
				playPauseLabel.SetText(!isPlaying
					                       ? Resource.String.channel_detail_tap_to_tune_in
					                       : Resource.String.channel_detail_tap_to_stop);
				// Called here too so the now playing block follows play state changes.
				UpdateCurrentTrack();
			});
		}

		/// <summary>
		/// Label hidden when nothing airs; shown when something airs and the player is on another
		/// channel; on this channel it is shown when the player is idle or its current event is not
		/// skipped, and a null CurrentEvent counts as skipped.
		/// </summary>
		private void UpdateShowOnAir()
		{
			viewModel.CurrentlyAiringOnChannels.TryGetValue(viewModel.Channel.Id, out eventOnAir);
			bool showOnAirLabel = true;
			if (eventOnAir == null)
				showOnAirLabel = false;
			else if (audioPlayer.CurrentChannel?.Id == viewModel.Channel.Id)
				showOnAirLabel = audioPlayer.IsIdle || !(audioPlayer.CurrentEvent?.Skipped ?? true);

			onAirLabel.Visibility = showOnAirLabel ? ViewStates.Visible : ViewStates.Gone;
		}

		private void UpdateFavoriteState()
		{
			favoriteChannelImageView.SetImageDrawable(
			                                          VectorDrawableCompat.Create(Activity.Resources,
			                                                                      viewModel.ChannelIsFavorite
				                                                                      ? Resource.Drawable.icon_star_filled
				                                                                      : Resource.Drawable.icon_star_empty,
			                                                                      Activity.Theme));
		}

		/// <summary>
		/// Rebuilds the share intents from the current ChannelUriToShare and announces the channel
		/// name and description for accessibility.
		/// </summary>
		private void UpdateShareIntent()
		{
			ShareHelper.BuildShareIntents(BuildShareObject, Activity, "channel");
			channelNameLabel.AnnounceForAccessibility(channelNameLabel.Text);
			channelDescriptionLabel.AnnounceForAccessibility(channelDescriptionLabel.Text);
		}

		/// <summary>
		/// Rebuilds the whole adapter on each call and stores showAll as the new expansion state.
		/// </summary>
		private void UpdateRecentlyPlayed(bool showAll = false)
		{
			recentExpanded = showAll;

			var recentlyPlayed = viewModel.RecentlyPlayed;

			recentlyPlayedLinearLayout.Visibility = recentlyPlayed != null && recentlyPlayed.Count > 0
				                                        ? ViewStates.Visible
				                                        : ViewStates.Gone;

			showMoreRecentTracksLabel.Visibility = showAll || recentlyPlayed?.Count <= CollapsedItemsShown
				                                       ? ViewStates.Gone
				                                       : ViewStates.Visible;

			var trackImageSize = Resources.GetDimensionPixelSize(Resource.Dimension.recently_played_track_image_size);
			var channel = viewModel.Channel;
			// Default image for tracks without art: the channel's label-less image, else its
			// default image, scaled to the track image size.
			string defaultImageUrl = IxsaZoAPI.GetProportionallyScaledImageUri(
			        viewModel.Channel.LabelLessImageUrlString ?? channel.DefaultImageUrlString, trackImageSize)
			    .ToString();

			var recentlyPlayedListAdapter = new RecentlyPlayedListAdapter(Activity)
			{
				DefaultTrackImageUrl = defaultImageUrl,
				Tracks = recentlyPlayed?.GetRange(0, showAll ? recentlyPlayed.Count : Math.Min(recentlyPlayed.Count, CollapsedItemsShown)),
				EveryTrackDisplayed = showAll || recentlyPlayed?.Count <= CollapsedItemsShown
			};

			recentlyPlayedListAdapter.OnTrackInfoClick += metadata =>
			{
				ShowTrackDialog(metadata.ConvertToTrackWithContext(audioPlayer.Context));
			};

			recentlyPlayedListView.SetLayoutManager(new LinearLayoutManager(Activity));
			recentlyPlayedListView.SetAdapter(recentlyPlayedListAdapter);
			// Posted so the list has laid out its rows before its height is measured.
			recentlyPlayedListView.Post(() =>
			{
				if (Activity == null) return;
				ExpandRecyclerListToFullHeight(recentlyPlayedListView);
			});

		}

		private void ShowTrackDialog(IxsaZoAPI.Track track)
		{
			dialog?.BaseDialog.Dismiss();
			dialog = new TrackDialog(Activity, track, viewModel.Channel) { DialogOrigin = FlurryHelper.TuneInOrigins.ChannelDetail };
			dialog.Show();
		}

		/// <summary>
		/// Two modes: refresh with an existing adapter re-binds every row in place so live and
		/// followed state is re-queried; otherwise the adapter is rebuilt from the view model's
		/// events.
		/// </summary>
		private void UpdateUpcomingEvents(bool refresh = true, bool showAll = false)
		{
			// Stored even on the refresh path, which does not change the rows shown.
			upcomingExpanded = showAll;

			if (refresh && upcomingShowsListView.GetAdapter() != null)
			{
				var adapter = upcomingShowsListView.GetAdapter();
				for (int i = 0; i < adapter.ItemCount; i++)
					adapter.NotifyItemChanged(i);
				return;
			}

			// Null means the events have not arrived yet; the section stays hidden until a later
			// UpcomingEvents change.
			if (viewModel.UpcomingEvents == null)
			{
				logger.Debug("UpdateUpcomingEvents: no upcoming events available (yet)");
				upcomingShowsLinearLayout.Visibility = ViewStates.Gone;
				return;
			}

			if (viewModel.UpcomingEvents.Count == 0)
			{
				upcomingShowsLinearLayout.Visibility = ViewStates.Gone;
				return;
			}

			upcomingShowsLinearLayout.Visibility = ViewStates.Visible;

			showMoreUpcomingLabel.Visibility = showAll || viewModel.UpcomingEvents?.Count <= CollapsedItemsShown
				                                    ? ViewStates.Gone
				                                    : ViewStates.Visible;

			// With 10 events collapsed the range is the first 3; expanded it is all 10.
			var range = viewModel.UpcomingEvents.GetRange(0, showAll ? viewModel.UpcomingEvents.Count : Math.Min(viewModel.UpcomingEvents.Count, CollapsedItemsShown));
			// Passes this fragment as the proxy that answers IsLive, IsPlaying and IsFollowed for
			// each row.
			var upcomingEventsAdapter = new UpcomingEventsAdapter(Activity, this, false)
			{
				UpcomingEvents = range.ToList(),
				HasStableIds = false
			};
			upcomingEventsAdapter.ItemClick += ShowClicked;
			upcomingEventsAdapter.PlayClick += ShowOnPlayClick;
			upcomingEventsAdapter.PauseClick += ShowOnPauseClick;
			upcomingEventsAdapter.FollowToggleClick += FollowingToggleClick;

			upcomingShowsListView.SetLayoutManager(new LinearLayoutManager(Activity));
			upcomingShowsListView.SetAdapter(upcomingEventsAdapter);
			upcomingShowsListView.Post(() =>
			{
				if (Activity == null) return;
				ExpandRecyclerListToFullHeight(upcomingShowsListView);
			});
		}

		private void ShowClicked(object sender, ShowsAdapter.ShowClickEventArgs e)
		{
			Util.Go(Route.Event(e.UpcomingEvent.Event.Id));
		}

		/// <summary>
		/// Tunes in to this channel whichever show row was tapped, since a live show plays on this
		/// channel.
		/// </summary>
		private void ShowOnPlayClick(object sender, ShowsAdapter.ShowClickEventArgs e)
		{
			Util.Go(Route.PlayChannel(viewModel.Channel.Id));
			MainActivity.AutoExpandPlayer(false);
			FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.ChannelDetail,
			                                  FlurryHelper.Items.Channel);
		}

		private void ShowOnPauseClick(object sender, ShowsAdapter.ShowClickEventArgs e)
		{
			audioPlayer.Stop();
		}

		private void FollowingToggleClick(object sender, ShowsAdapter.ShowClickEventArgs e)
		{
			viewModel.ToggleFollowShow(e.Show);
		}

		/// <summary>
		/// A null list leaves the section as it is and waits for the next SimilarChannels change;
		/// an empty list hides it.
		/// </summary>
		private void UpdateSimilarChannels()
		{
			if (viewModel.SimilarChannels == null)
			{
				logger.Debug("UpdateSimilarChannels: no similar channels available (yet)");
				return;
			}

			if (viewModel.SimilarChannels.Count == 0)
			{
				similarChannelsLinearLayout.Visibility = ViewStates.Gone;
				return;
			}

			similarChannelsLinearLayout.Visibility = ViewStates.Visible;

			similarChannelsAdapter.NotifyDataSetChanged();

			// The list is then expanded to full height after layout, like the other two lists.
			similarChannelsListView.SetLayoutManager(new LinearLayoutManager(Activity));
			similarChannelsListView.Post(() =>
			{
				if (Activity == null) return;
				ExpandRecyclerListToFullHeight(similarChannelsListView);
			});
		}

		/// <summary>
		/// Hides the now playing block when there is no current track; the length and clock icon
		/// appear only when the player's own track has the same id and a known length.
		/// </summary>
		private void UpdateCurrentTrack()
		{
			var track = viewModel.CurrentTrack?.Track;
			if (track == null)
			{
				nowPlayingContainer.Visibility = ViewStates.Gone;
				return;
			}

			nowPlayingContainer.Visibility = ViewStates.Visible;
			currentTrackAuthorLabel.Text = GetString(Resource.String.now_playing_by,
			                                         track.DisplayArtist);
			currentTrackTitleLabel.Text = track.DisplayTitle;

			if (audioPlayer?.Track?.Id == track.Id && audioPlayer.Track.Length != null)
			{
				trackTimeTextView.Visibility = ViewStates.Visible;
				trackTimeImageView.Visibility = ViewStates.Visible;
				trackTimeTextView.Text = (audioPlayer.Track.Length != null)
					                         ? audioPlayer.Track.Length.Value.FormatAsPlaybackTime()
					                         : null;
			}
			else
			{
				trackTimeTextView.Visibility = ViewStates.Gone;
				trackTimeImageView.Visibility = ViewStates.Gone;
			}

			// set the image
			var desiredWidth = Resources.GetDimensionPixelSize(Resource.Dimension.image_size_medium);
			// Art fallback order: the track's label-less image, its default image, the player's
			// label-less image when the player holds an equal track, then the channel's label-less
			// or default image.
			var trackArtUrl = track.LabelLessImageUrlString
			                  ?? track.DefaultImageUrlString
			                  ?? (audioPlayer != null && track.Equals(audioPlayer.Track)
				                      ? audioPlayer.Track?.LabelLessImageUrlString
				                      : null)
			                  ?? (viewModel.Channel.LabelLessImageUrlString
			                      ?? viewModel.Channel.DefaultImageUrlString);
			if(trackArtUrl != null)
			{
				string imageUri = IxsaZoAPI.GetProportionallyScaledImageUri(
				                                                                 trackArtUrl,
				                                                                 desiredWidth).ToString();
				ProgressiveImageDownloader.Instance.QueueImageLoading(imageUri, Com.Facebook.Imagepipeline.Common.Priority.Medium,
				                                                      currentTrackArtImageView);
			}
		}

		/// <summary>
		/// Grows the list to the height of all its rows so the outer ScrollView does the scrolling,
		/// turns off nested scrolling, then restores the cached scroll position after layout.
		/// </summary>
		private void ExpandRecyclerListToFullHeight(RecyclerView listView)
		{
			if (Activity == null || listView.GetAdapter() == null)
				return;

			int scrollRange = listView.ComputeVerticalScrollRange();
			// A range of 0 means no rows are measured yet, so the height is left as it is.
			if (scrollRange > 0)
			{
				listView.LayoutParameters.Height = scrollRange;
				// Assigning the same parameters back makes the view apply the new height.
				listView.LayoutParameters = listView.LayoutParameters;
			}

			new RecyclerViewUtils(listView).SetNestedScrollingEnabled(false);

			listView.Post(() =>
			{
				if (Activity == null) return;
				// Done expanding, restore the cached scroll position
				scrollView.ScrollTo(0, cachedScrollY);
			});
		}

		/// <summary>
		/// A facebook target gets the bare URI; every other target gets the formatted listen
		/// message, a space and the URI; the subject is always the formatted share text.
		/// </summary>
		private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
		{
			var uri = viewModel.ChannelUriToShare.AbsoluteUri;
			var text = shareTarget == "facebook"
				           ? uri
				           : Resources.GetString(Resource.String.channel_detail_listen_on_app,
				                                 viewModel.Channel.Name, networkName) + " " + uri;
			var subject = Resources.GetString(Resource.String.channel_detail_share_channel_app,
			                                  viewModel.Channel.Name, networkName);

			return new ShareHelper.ShareObject(text, subject);
		}

		private void Todo(string message)
		{
			logger.Warn("Todo: {0}", message);
			Toast.MakeText(Activity, "TODO: " + message, ToastLength.Short).Show();
		}
	}
}
