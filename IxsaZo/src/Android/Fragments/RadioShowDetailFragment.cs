/*
 * Shows one radio show's detail page: a header with banner art, title, schedule line, description,
 * play/pause, follow and share controls, followed by an infinite list of past episodes. The view
 * model is created in OnCreate, either from a passed Show or from the id saved in Arguments.
 * OnCreateView builds the header and adapter and subscribes to the view model's PropertyChanged.
 * Each change is marshalled to the UI thread and routed to a matching Update method. Follow and
 * reminder state is mirrored in three places (header button, follow menu item, reminder toggle)
 * and updated together through UpdateFollowing and UpdateReminderState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using static IxsaZo.Android.Support.ShareHelper;
using static IxsaZo.Android.Support.Util;
using static IxsaZo.Support.FlurryHelper;

namespace IxsaZo.Android.Fragments
{
    public class RadioShowDetailFragment : InfiniteListViewFragment<ShowDetailViewModel.EpisodeInfo>
    {
        /// <summary>
        /// Banner width divided by height; for a 900 px wide banner the header sets the height to
        /// round(900 / 2.5) = 360 px.
        /// </summary>
        const float BannerAspectRatio = 2.5f;
        /// <summary>
        /// Arguments key for the show id, so a re-created fragment can reload the show by id when
        /// the show field is null.
        /// </summary>
        const string ShowIdKey = "RadioShowDetailFragment.ShowId";
        /// <summary>
        /// Only set by the Show constructor; a fragment re-created through the parameterless
        /// constructor has null here and loads by id instead.
        /// </summary>
        private readonly IxsaZoAPI.Show show;
        readonly Logger logger = LogManager.GetLogger("RadioShowDetailFragment");
        private Application androidApp;
        private TextView showDescriptionTextView;
        private TextView readMoreTextView;
        private TextView showEpisodesTextView;
        private PreviousEventListAdapter previousEventListAdapter;
        private FollowButton followShowButton;
        private ImageButton playButton;
        private ImageButton pauseButton;
        private Button shareButton;
        private IMenuItem followItem;
        private IMenuItem notificationsToggleItem;
        /// <summary>
        /// Banner width in pixels, cached; OnCreateHeader sets it, so GetBannerWidth normally
        /// returns this value directly.
        /// </summary>
        private int bannerWidth;
        /// <summary>
        /// Set true on each OnCreateView and cleared after the first successful scroll restore, so
        /// the saved position is applied once per view.
        /// </summary>
        private bool restoreScroll;

        public RadioShowDetailFragment()
            : base(Resource.Layout.fragment_radio_show_detail, "radio-show-detail", Resource.Id.show_list_view)
        {
        }

        public RadioShowDetailFragment(string key)
            : base(Resource.Layout.fragment_radio_show_detail, key, Resource.Id.show_list_view)
        {
        }

        /// <summary>
        /// Writes the show id into Arguments as well as keeping the object, so OnCreate can rebuild
        /// the view model from the id after the system re-creates the fragment.
        /// </summary>
        public RadioShowDetailFragment(IxsaZoAPI.Show show)
            : base(Resource.Layout.fragment_radio_show_detail, "radio-show-detail", Resource.Id.show_list_view)
        {
            Arguments = new Bundle();
            Arguments.PutLong(ShowIdKey, show.Id);

            this.show = show;
        }

        protected IxsaZoApplication App { get; private set; }
        protected virtual ShowDetailViewModel ViewModel { get; set; }
        /// <summary>
        /// The base infinite-list class pages data through the view model, so ViewModel must be set
        /// before the base class asks for data.
        /// </summary>
        protected override IDataLoader<ShowDetailViewModel.EpisodeInfo> DataLoader => ViewModel;
        /// <summary>
        /// Uses the adapter's item at the list's first visible position as the item the base class
        /// remembers for scroll restore.
        /// </summary>
        protected override ShowDetailViewModel.EpisodeInfo FirstVisibleItem => previousEventListAdapter.GetItem(ListView.FirstVisiblePosition);
        protected virtual IxsaZoAPI.Show Show => show;
        protected ViewGroup ShowDetailsContainer { get; private set; }
        protected ViewGroup LoadingContainer { get; private set; }
        protected FrescoProgressiveView ShowArtImageView { get; private set; }
        protected TextView ShowTitleTextView { get; private set; }
        protected TextView ShowArtistTextView { get; private set; }
        protected TextView ShowDetailTextView { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            androidApp = (Application)Activity.Application;
            App = androidApp.App;

            // Without Arguments no view model is built and the options menu stays off.
            if (Arguments == null)
                return;

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.ShowsScreens.ShowDetails);

            // Only the exact type builds a ShowDetailViewModel and enables the options menu; a
            // subclass has to assign ViewModel (and HasOptionsMenu if wanted) itself.
            if (GetType().Name != nameof(RadioShowDetailFragment))
                return;
            // Prefers the already loaded show object; otherwise the view model starts from the
            // saved id alone.
            ViewModel = show != null
                ? new ShowDetailViewModel(App, show, CachedPage)
                : new ShowDetailViewModel(App, Arguments.GetLong(ShowIdKey), CachedPage);

            HasOptionsMenu = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The header is added before SetupPreviousEpisodesListAdapter sets ListView.Adapter,
            // an order older Android ListView versions require for header views.
            var header = OnCreateHeader(inflater);
            ListView.AddHeaderView(header);

            SetupPreviousEpisodesListAdapter();

            UpdateShareIntent();
            // Subscribes before UpdateAll, so a property change raised after the initial refresh
            // is still seen; UpdateAll itself does nothing while Show is still null.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            UpdateAll();

            restoreScroll = true;
            RootView.RequestLayout();

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            // Drops the adapter together with the view; UpdateList rebuilds it if episodes arrive
            // later, and UpdateEpisodePlayState tolerates null.
            ListView.Adapter = previousEventListAdapter = null;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.show_options, menu);
            followItem = menu.FindItem(Resource.Id.follow_show_menu_item);
            notificationsToggleItem = menu.FindItem(Resource.Id.menu_toggle_desired);
            // The menu is inflated after the header exists, so follow and reminder items are
            // synced from the view model at once.
            UpdateFollowing();
            UpdateReminderState();

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case Resource.Id.follow_show_menu_item:
                    // Menu follow reuses the header button's handler; the item is passed as sender
                    // and the event args are null, neither of which the handler reads.
                    FollowShowButtonClicked(item, null);
                    return true;
                case Resource.Id.menu_toggle_desired:
                    // The toggle's new state is the inverse of its current check mark.
                    var desired = !item.IsChecked;

                    // Turning reminders on while the global show reminder or push is off asks the
                    // user first and leaves the item unchanged; AskToEnableReminders applies it
                    // only if the user accepts.
                    if ((!ViewModel.IsGlobalShowReminderEnabled || !androidApp.PushEnabled) && desired)
                    {
                        AskToEnableReminders();
                        return true;
                    }

                    item.SetChecked(desired);
                    ViewModel.ReminderEnabled = desired;

                    // The toast text comes from the enable or disable string resource, with the
                    // show name as its argument.
                    var messagePrompt = Resources.GetString(desired ? Resource.String.menu_enable_reminder_toast : Resource.String.menu_disable_reminder_toast, Show.Name);
                    Toast.MakeText(Activity, messagePrompt, ToastLength.Long).Show();

                    return true;
                default:
                    return false;
            }
        }

        protected override void LoadPreviousPage()
        {
            // true asks the view model for the earlier page of episodes and false (LoadNextPage)
            // for the later one.
            ViewModel.RequestMoreEpisodes(true);
        }

        protected override void LoadNextPage()
        {
            ViewModel.RequestMoreEpisodes(false);
        }

        protected override void UpdateList()
        {
            // With no episodes, only the "episodes" header label is hidden; the adapter keeps
            // whatever it already holds.
            if (ViewModel.ItemCount == 0)
            {
                showEpisodesTextView.Visibility = ViewStates.Gone;
                return;
            }

            showEpisodesTextView.Visibility = ViewStates.Visible;

            // A missing adapter, as after OnDestroyView, is rebuilt straight from
            // ViewModel.Episodes, so Clear/AddAll are only needed when it already exists.
            if (previousEventListAdapter == null)
            {
                SetupPreviousEpisodesListAdapter();
                showEpisodesTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                previousEventListAdapter.Clear();
                previousEventListAdapter.AddAll(ViewModel.Episodes);
                previousEventListAdapter.NotifyDataSetChanged();
            }

            // Posted so scroll restore runs after the list has laid out the new items; it is
            // skipped when detached, already restored, or the adapter has nothing to scroll to.
            ListView.Post(() =>
            {
                if (Activity == null || !restoreScroll || previousEventListAdapter == null || previousEventListAdapter.IsEmpty)
                    return;

                RestoreScrollPosition();
                restoreScroll = false;
            });
        }

        protected virtual void PreviousEventClicked(object sender, PreviousEventListAdapter.PreviousEventClickEventArgs e)
        {
            // Episodes locked behind premium open the premium dialog, passing the trial
            // eligibility, instead of playing.
            if (e.EpisodeInfo.DisabledDueToLackOfPremium)
            {
                PremiumFeatureDialog
                    .Create(Activity, App.MobileTrialEligible)
                    .Show();
            }
            else if (ViewModel.PlayEpisode(e.EpisodeInfo))
            {
                MainActivity.AutoExpandPlayer();
                FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.ShowDetail, Items.Show);
            }
            else
            {
                ViewModel.Pause();
            }
        }

        protected int GetBannerWidth(View imageView)
        {
            // Fallback when OnCreateHeader has not set the width: the view's layout width is taken
            // as dp and scaled by density, e.g. 300 × 2.0 = 600 px.
            if (bannerWidth != 0)
                return bannerWidth;

            var viewLayoutParameters = imageView.LayoutParameters;
            var scale = Resources.DisplayMetrics.Density;
            bannerWidth = (int)(viewLayoutParameters.Width * scale);
            return bannerWidth;
        }

        protected virtual void UpdateShowData()
        {
            if (ViewModel.Show == null)
                return;
            // The banner is requested at exactly the header's banner width in pixels, so the image
            // matches the view.
            var uri = IxsaZoAPI.GetProportionallyScaledImageUri(ViewModel.PreferredBannerImageUrlTemplate, GetBannerWidth(ShowArtImageView));
            ProgressiveImage.ProgressiveImageDownloader.Instance.QueueImageLoading(uri.AbsoluteUri, Com.Facebook.Imagepipeline.Common.Priority.Medium, ShowArtImageView, null, null);
            ShowTitleTextView.SetText(ViewModel.Show.Name, TextView.BufferType.Normal);

            // The schedule line is only built for a show still scheduled, with a start time and a
            // known channel; otherwise the "show ended" text is shown.
            if (ViewModel.IsStillScheduled && ViewModel.Show.StartAt.HasValue && ViewModel.Channel != null)
            {
                ShowArtistTextView.SetText(ViewModel.Show.ArtistsTagline, TextView.BufferType.Normal);
                var channelName = ViewModel.Channel.Name;
                var time = "--";

                if (ViewModel.Show.StartAt.HasValue)
                {
                    // StartAt is converted via Unix milliseconds to a Java Date so Android can
                    // format it with the device's 12/24-hour time setting.
                    var timeLocal = new Java.Util.Date(ViewModel.Show.StartAt.Value.ToUnixTimeMilliseconds());
                    time = global::Android.Text.Format.DateFormat.GetTimeFormat(Activity).Format(timeLocal) ?? "";
                }

                // The info line is formatted from periodicity, time and channel name; the channel
                // name inside it is then coloured as clickable text.
                var epg = Resources.GetString(Resource.String.show_info_line, ViewModel.Periodicity, time, channelName);
                var text = new global::Android.Text.SpannableStringBuilder(epg);
                // The channel name is located in the final formatted string, so the span covers it
                // wherever the resource places it.
                var index = epg.IndexOf(channelName, StringComparison.Ordinal);
                var clickableForegroundSpan = new global::Android.Text.Style.ForegroundColorSpan(IxsaZo.Android.Support.Util.GetColor(Resource.Color.clickableTextColor, Activity));
                text.SetSpan(clickableForegroundSpan, index, index + channelName.Length, global::Android.Text.SpanTypes.ExclusiveExclusive);
                ShowDetailTextView.SetText(text, TextView.BufferType.Spannable);
            }
            else
            {
                ShowDetailTextView.SetText(Resource.String.text_show_ended);
            }

            ShowDetailTextView.Visibility = ViewStates.Visible;

            UpdateShowDescription();
        }

        protected void UpdateShowDescription()
        {
            // A show without HTML description keeps the description view as it was.
            if (ViewModel.Show.DescriptionHtml == null)
                return;

            showDescriptionTextView.SetText(Html.FromHtml(ViewModel.Show.DescriptionHtml), TextView.BufferType.Normal);
            // Hidden when the HTML produces empty text, e.g. a description of only tags.
            showDescriptionTextView.Visibility = string.IsNullOrEmpty(showDescriptionTextView.Text) ? ViewStates.Gone : ViewStates.Visible;
            showDescriptionTextView.SetMaxLines(8);
            // LineCount is only valid after layout, so the "read more" check is posted; e.g. 12
            // laid-out lines against a max of 8 shows "read more".
            showDescriptionTextView.Post(() =>
            {
                if (Activity == null)
                    return;
                var showReadMore = showDescriptionTextView.LineCount > showDescriptionTextView.MaxLines;
                readMoreTextView.Visibility = showReadMore ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        protected void UpdateShareIntent()
        {
            // Share intents are built through a callback, so the share object is produced from the
            // view model's current state when a target is chosen.
            BuildShareIntents(BuildShareObject, Activity, "show");
        }

        protected void ChannelNameClicked(object sender, EventArgs e)
        {
            // Navigates to the channel search for the show's channel, then detaches itself, so
            // later taps do nothing until the header is rebuilt.
            if (ViewModel?.Channel != null)
            {
                Util.Go(Route.ChannelSearch(ViewModel.Channel.Id));
                ShowDetailTextView.Click -= ChannelNameClicked;
            }
        }

        private async void AskToEnableReminders()
        {
            // Reminders are switched on only if the user agrees; a declined prompt leaves the
            // toggle and view model unchanged.
            if (!await AskToEnableShowReminder())
                return;

            ViewModel.ReminderEnabled = true;
            UpdateReminderState();

            var messagePrompt = Resources.GetString(Resource.String.menu_enable_reminder_toast, Show.Name);
            Toast.MakeText(Activity, messagePrompt, ToastLength.Long).Show();
        }

        private void SetupPreviousEpisodesListAdapter()
        {
            if (Activity == null)
                return;

            var previousEpisodes = ViewModel.Episodes;
            // A null or empty episode list is replaced by a new empty list so the adapter always
            // gets a non-null collection.
            if (previousEpisodes == null || previousEpisodes.Count == 0)
                previousEpisodes = new List<ShowDetailViewModel.EpisodeInfo>();
            // The adapter receives the fragment and the currently playing episode so it can mark
            // that row.
            previousEventListAdapter = new PreviousEventListAdapter(this, previousEpisodes, ViewModel.EpisodeIsPlaying);
            previousEventListAdapter.EventClicked += PreviousEventClicked;
            ListView.Adapter = previousEventListAdapter;
        }

        #region View lifecycle

        private View OnCreateHeader(LayoutInflater inflater)
        {
            var header = inflater.Inflate(Resource.Layout.fragment_radio_show_detail_list_header, null);
            ShowDetailsContainer = header.FindViewById<ViewGroup>(Resource.Id.show_details_container);
            LoadingContainer = header.FindViewById<ViewGroup>(Resource.Id.loading_data_container);
            ShowArtImageView = header.FindViewById<FrescoProgressiveView>(Resource.Id.show_art_image_view);
            playButton = header.FindViewById<ImageButton>(Resource.Id.button_play);
            pauseButton = header.FindViewById<ImageButton>(Resource.Id.button_pause);
            ShowTitleTextView = header.FindViewById<TextView>(Resource.Id.show_name_text_view);
            ShowArtistTextView = header.FindViewById<TextView>(Resource.Id.show_artist_text_view);
            ShowDetailTextView = header.FindViewById<TextView>(Resource.Id.show_detail_text_view);
            followShowButton = header.FindViewById<FollowButton>(Resource.Id.follow_show_button);
            shareButton = header.FindViewById<Button>(Resource.Id.share_button);
            showDescriptionTextView = header.FindViewById<TextView>(Resource.Id.show_description_text_view);
            readMoreTextView = header.FindViewById<TextView>(Resource.Id.text_view_read_more);
            showEpisodesTextView = header.FindViewById<TextView>(Resource.Id.show_episodes);
            showDescriptionTextView.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;

            // Banner width is the smaller of the dimension resource and screen width, e.g.
            // min(900, 720) = 720 px wide and round(720 / 2.5) = 288 px high.
            bannerWidth = Math.Min(Resources.GetDimensionPixelSize(Resource.Dimension.show_banner_max_width), Resources.DisplayMetrics.WidthPixels);
            var bannerHeight = (int)Math.Round(bannerWidth / BannerAspectRatio);
            var bannerLayoutParameters = ShowArtImageView.LayoutParameters;
            bannerLayoutParameters.Width = bannerWidth;
            bannerLayoutParameters.Height = bannerHeight;
            ShowArtImageView.LayoutParameters = bannerLayoutParameters;

            playButton.Click += PlayButtonOnClick;
            pauseButton.Click += PauseButtonOnClick;
            ShowDetailTextView.Click += ChannelNameClicked;
            followShowButton.Click += FollowShowButtonClicked;
            shareButton.Click += ShareClicked;
            // Removing before adding keeps exactly one "read more" handler even if this runs
            // again.
            readMoreTextView.Click -= ReadMoreTextViewOnClick;
            readMoreTextView.Click += ReadMoreTextViewOnClick;

            return header;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // View model events may arrive off the UI thread; they are marshalled back and ignored
            // once the fragment has no Activity.
            Activity?.RunOnUiThread(() =>
            {
                switch (e.PropertyName)
                {
                    case nameof(ViewModel.UriToShare):
                        UpdateShareIntent();
                        break;
                    // A new Show refreshes every part of the header and both menu items.
                    case nameof(ViewModel.Show):
                        UpdateShowTitle();
                        UpdateShowData();
                        UpdateShowDescription();
                        UpdatePlayState();
                        UpdateFollowing();
                        UpdateReminderState();
                        break;
                    case nameof(ViewModel.Episodes):
                        UpdateList();
                        break;
                    case nameof(ViewModel.ChannelIsPlaying):
                        UpdatePlayState();
                        break;
                    case nameof(ViewModel.EpisodeIsPlaying):
                        UpdateEpisodePlayState();
                        break;
                    case nameof(ViewModel.LoadingShowData):
                        UpdateDataLoading();
                        break;
                    case nameof(ViewModel.Following):
                        UpdateFollowing();
                        break;
                    case nameof(ViewModel.ReminderEnabled):
                        UpdateReminderState();
                        break;
                }
            });
        }

        private void UpdateAll()
        {
            // Nothing is shown until the show is known; the Show property change later triggers
            // the same updates.
            if (ViewModel.Show == null)
                return;
            UpdateDataLoading();
            UpdateShowTitle();
            UpdateShowDescription();
            UpdateFollowing();
            UpdateReminderState();
            UpdateShowData();
            UpdateList();
            UpdateShareIntent();
            UpdatePlayState();
        }

        private void UpdateShowTitle()
        {
            Title = ViewModel.Show.Name;
            ShowTitleTextView.SetText(ViewModel.Show.Name, TextView.BufferType.Normal);
        }

        private void UpdateFollowing()
        {
            followShowButton.Checked = ViewModel.Following;
            // followItem is null until the options menu exists, so the header button may update
            // before the menu does.
            followItem?.SetTitle(ViewModel.Following ? Resource.String.menu_unfollow_show : Resource.String.menu_follow_show);
            UpdateReminderState();
        }

        private void UpdateReminderState()
        {
            // The reminder toggle is visible only while following, and checked only when reminders
            // are on and the show is followed.
            notificationsToggleItem?.SetVisible(ViewModel.Following);
            notificationsToggleItem?.SetChecked((ViewModel.ReminderEnabled) && ViewModel.Following);
            if (notificationsToggleItem != null)
            {
                if (notificationsToggleItem.IsChecked)
                {
                    // A checked toggle is disabled while the global show reminder or push is off,
                    // so it cannot be changed from here until those are enabled.
                    if (!ViewModel.IsGlobalShowReminderEnabled || !androidApp.PushEnabled)
                    {
                        notificationsToggleItem.SetEnabled(false);
                        return;
                    }
                }
                notificationsToggleItem.SetEnabled(true);
            }
        }

        private void UpdatePlayState()
        {
            // Without a channel the buttons keep their current visibility.
            if (ViewModel.Channel == null)
                return;

            if (ViewModel.ScheduledEventIsLive) // only display the play button if the event is live right now
            {
                // Pause replaces play only while the live event's channel is playing and the event
                // was not skipped; otherwise play is shown.
                var showPauseButton = ViewModel.ScheduledEventIsLive && ViewModel.ChannelIsPlaying && !ViewModel.ScheduledEventWasSkipped;
                pauseButton.Visibility = showPauseButton ? ViewStates.Visible : ViewStates.Gone;
                playButton.Visibility = showPauseButton ? ViewStates.Gone : ViewStates.Visible;
            }
            else
            {
                playButton.Visibility = pauseButton.Visibility = ViewStates.Gone;
            }
        }

        private void UpdateDataLoading()
        {
            // The loading placeholder replaces the details only while loading data for an already
            // known show.
            var loadData = ViewModel.LoadingShowData && ViewModel.Show != null;
            ShowDetailsContainer.Visibility = loadData ? ViewStates.Gone : ViewStates.Visible;
            LoadingContainer.Visibility = loadData ? ViewStates.Visible : ViewStates.Gone;
        }

        private void UpdateEpisodePlayState()
        {
            // The adapter reads the playing episode when binding rows, so a redraw is enough to
            // move the playing marker.
            previousEventListAdapter?.NotifyDataSetChanged();
        }

        private void PlayButtonOnClick(object sender, EventArgs e)
        {
            ViewModel.PlayScheduledEvent();
            MainActivity.AutoExpandPlayer();
            FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.ShowDetail, Items.Show);
        }

        private void PauseButtonOnClick(object sender, EventArgs e)
        {
            ViewModel.Pause();
        }

        private async void FollowShowButtonClicked(object sender, EventArgs e)
        {
            // The target state is decided before awaiting, so the rest of the method acts on the
            // user's intended change.
            bool newFollowingValue = !ViewModel.Following;
            // A failed follow or unfollow returns early, with no analytics event, prompt or toast.
            if (await (newFollowingValue
                    ? ViewModel.FollowShow()
                    : ViewModel.UnfollowShow()) != AsyncOperationStatus.Success)
            {
                return;
            }

            // The last argument is true when the action was an unfollow.
            FlurryHelper.FollowEvent.LogEvent(
                FlurryHelper.FollowOrigins.ShowDetail,
                FlurryHelper.Items.Show,
                !newFollowingValue);

            if (newFollowingValue)
            {
                // A new follow with global show reminders or push off asks the user; event
                // reminders follow the answer and the menu toggle is refreshed.
                if (!ViewModel.IsGlobalShowReminderEnabled || !androidApp.PushEnabled)
                {
                    if (await AskToEnableShowReminder())
                        ViewModel.ToggleEventReminders(true);
                    else
                        ViewModel.ToggleEventReminders(false);
                    UpdateReminderState();
                }
            }

            // Unfollow confirms with a toast; a follow may instead show a one-time tip bubble
            // anchored to the overflow menu icon.
            if (!newFollowingValue)
            {
                // Unfollowing
                Toast.MakeText(Activity, Resources.GetString(Resource.String.notification_unfollowed, ViewModel.Show.Name), ToastLength.Long).Show();
            }
            else if (ViewModel.ShouldShowTipAboutShowReminders)
            {
                var anchorView = MainActivity.GetOverflowMenuIconView();
                // The tip text depends on whether reminders are currently on for this show.
                var reminderStatusId = (ViewModel.IsReminderEnabled())
                    ? Resource.String.bubble_message_unmute
                    : Resource.String.bubble_message_mute;

                new BubbleMessage.Builder(Activity, Resource.Layout.layout_bubble_message)
                    .SetAnchorView(anchorView)
                    .SetArrowPosition(BubbleMessage.ArrowPositions.Top)
                    .SetContentGravityFlags(GravityFlags.CenterVertical | GravityFlags.CenterHorizontal)
                    .SetShowDismissButton(false)
                    .SetDismissOnTap(true)
                    .SetContent(Resources.GetString(reminderStatusId))
                    .Show();

                // Marks the tip as seen in the view model after it has been shown.
                ViewModel.HasSeenTipAboutShowReminders = true;

            }
        }

        private void ShareClicked(object sender, EventArgs e)
        {
            StartShareActivity();
        }

        private void ReadMoreTextViewOnClick(object sender, EventArgs e)
        {
            // Removes the 8-line limit; the "read more" link hides because the full text is now
            // shown.
            showDescriptionTextView.SetMaxLines(int.MaxValue);
            readMoreTextView.Visibility = ViewStates.Gone;
        }

        private ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
            // Without a loaded show there is nothing to share, so null is returned to the share
            // helper.
            if (ViewModel.Show == null)
                return null;
            string title;
            if (ViewModel.Channel == null)
            {
                // The subject names the channel only when one is known; the message title always
                // uses the show-only form.
                title = Resources.GetString(Resource.String.share_show_subject, ViewModel.Show.Name, networkName);
            }
            else
            {
                title = Resources.GetString(Resource.String.share_show_and_channel_subject, ViewModel.Show.Name, ViewModel.Channel.Name, networkName);
            }

            var messageTitle = Resources.GetString(Resource.String.share_show_subject, ViewModel.Show.Name, networkName);


            // The "facebook" target receives only the link; every other target gets the subject
            // followed by a space and the link.
            title = shareTarget == "facebook" ? ViewModel.UriToShare.AbsoluteUri : title + " " + ViewModel.UriToShare.AbsoluteUri;
            var obj = new IxsaZo.Android.Support.ShareHelper.ShareObject(title, messageTitle);
            return obj;
        }

        #endregion
    }
}
