/*
 * Lists the user's followed shows in a RecyclerView, with a sort dialog, an edit mode that swaps
 * each row's reminder toggle for a delete button, and play, pause and reminder controls that
 * forward to FollowedShowsViewModel. OnCreate builds the view model and OnDestroy disposes it.
 * OnCreateView looks up the views, builds the adapter and subscribes change handlers, and
 * OnDestroyView unsubscribes them. The chosen ordering is stored in Arguments and in the
 * saved-state bundle under one key, and is applied to the view model when the view is built.
 * View-model changes are handled on the UI thread, where they refresh visibility, list contents
 * and playing rows. The skipNextListUpdate flag holds back list refreshes while an unfollow or its
 * undo edits the adapter's list in place.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.ViewModels;
using IxsaZo.Support;
using Android.Widget;

namespace IxsaZo.Android.Fragments
{
    [UsedImplicitly]
    public class FollowedShowsFragment : ContentFragment, ShowsAdapter.IShowInfoProxy
    {
        /// <summary>
        /// Bundle key for the ordering, stored as the enum's int value in both Arguments and the
        /// saved-state bundle and cast back on read.
        /// </summary>
        const string ShowOrderingKey = "FollowedShowsFragment.ShowOrdering";

        /// <summary>
        /// Maps each ordering offered in the sort dialog to the string resource of its label. Only
        /// these three orderings can be picked.
        /// </summary>
        static readonly Dictionary<IxsaZoAPI.ResultOrdering, int> OrderOptions =
            new Dictionary<IxsaZoAPI.ResultOrdering, int>
            {
                {
                    IxsaZoAPI.ResultOrdering.NameAscending, Resource.String.followed_shows_show_order_name_list_item
                },
                {
                    IxsaZoAPI.ResultOrdering.ChannelAscending, Resource.String.followed_shows_show_order_channel_list_item
                },
                {
                    IxsaZoAPI.ResultOrdering.FollowDate, Resource.String.followed_shows_show_order_recently_followed_list_item
                }
            };

        readonly IxsaZo.Logging.Logger logger;

        Application androidApp;
        FollowedShowsViewModel viewModel;
        View followedShowsContainer;
        View loadingContainer;
        View emptyContainer;
        Button findShowsButton;
        RecyclerView followedShowsListView;
        ShowsAdapter adapter;
        /// <summary>
        /// Captured when a show is deleted so that undo can restore its reminder setting. Only the
        /// latest unfollow is kept, so a second delete overwrites it.
        /// </summary>
        bool lastUnFollowedShowHadRemindersEnabled;
        Snackbar undoSnackbar;
        IMenuItem sortByItem;
        IMenuItem editFollowedShowsItem;
        bool editingFollowedShows;
        /// <summary>
        /// Id of the show whose row was last drawn as playing. It is kept so that row can be
        /// redrawn once playback moves elsewhere or stops.
        /// </summary>
        long? playingShowId;
        /// <summary>
        /// True while the adapter's list has been edited locally around an unfollow or undo. While
        /// it is set, a FollowedShows change from the view model does not replace the adapter's
        /// list unless the new list is empty.
        /// </summary>
        bool skipNextListUpdate;

        public FollowedShowsFragment() : base(Resource.Layout.followed_shows, "followed-shows")
        {
            logger = IxsaZo.Logging.LogManager.GetLogger("FollowedShowsFragment");
            // A bundle is created only if none is attached. The default NameAscending is written
            // only when no ordering is stored yet, so an ordering already in Arguments takes
            // precedence.
            Arguments = Arguments ?? new Bundle();

            if (!Arguments.ContainsKey(ShowOrderingKey))
            {
                Arguments.PutInt(ShowOrderingKey, (int)IxsaZoAPI.ResultOrdering.NameAscending);
            }
        }

        /// <summary>
        /// Same as the default constructor, but the caller's ordering is the default. An ordering
        /// already in Arguments still takes precedence.
        /// </summary>
        public FollowedShowsFragment(IxsaZoAPI.ResultOrdering ordering) : base(Resource.Layout.followed_shows, "followed-shows")
        {
            logger = IxsaZo.Logging.LogManager.GetLogger("FollowedShowsFragment");
            Arguments = Arguments ?? new Bundle();

            if (!Arguments.ContainsKey(ShowOrderingKey))
            {
                Arguments.PutInt(ShowOrderingKey, (int)ordering);
            }
        }

        /// <summary>
        /// Tells the adapter which button each row shows: delete while editing, otherwise the
        /// reminder toggle.
        /// </summary>
        public ShowsAdapter.ItemAction ShownAction => EditingFollowedShows ? ShowsAdapter.ItemAction.Delete : ShowsAdapter.ItemAction.ReminderToggle;

        bool EditingFollowedShows
        {
            get { return editingFollowedShows; }
            set
            {
                var newValue = value;

                // Edit mode is forced off when there is no adapter or no followed shows. For
                // example, toggling it with 0 shows leaves it false, and the early return below
                // then does nothing.
                if (adapter == null || (viewModel.FollowedShows?.Count ?? 0) == 0)
                {
                    newValue = false;
                }

                if (editingFollowedShows == newValue) return;

                editingFollowedShows = newValue;

                // Only an actual change reaches this point. The menu item's title and icon are
                // switched, and every row is redrawn so its button matches ShownAction.
                if (adapter != null)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        editFollowedShowsItem.SetTitle(editingFollowedShows ? Resource.String.done : Resource.String.edit);
                        editFollowedShowsItem.SetIcon(editingFollowedShows
                            ? Resource.Drawable.Icon_Check
                            : Resource.Drawable.Icon_Delete);

                        adapter.NotifyDataSetChanged();
                    });
                }
            }
        }

        public bool IsLive(IxsaZoAPI.Show show)
        {
            return viewModel.IsLive(show);
        }

        public bool IsPlaying(IxsaZoAPI.Show show)
        {
            return viewModel.IsPlaying(show);
        }

        public bool IsEventReminderEnabled(IxsaZoAPI.Show show)
        {
            return viewModel.IsEventReminderEnabled(show);
        }

        /// <summary>
        /// Every show in this list is followed, so the answer is always true.
        /// </summary>
        public bool IsFollowed(IxsaZoAPI.Show show)
        {
            return true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = Resources.GetString(Resource.String.Followed_shows);
            androidApp = (Application)MainActivity.Application;
            // The view model is built here rather than in OnCreateView, so it lives across view
            // recreation until OnDestroy disposes it.
            viewModel = new FollowedShowsViewModel(androidApp.App);
            HasOptionsMenu = true;

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.MyDIScreens.FollowedShows);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            viewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            followedShowsContainer = this.FindViewById<View>(Resource.Id.followed_shows_container);
            loadingContainer = this.FindViewById<View>(Resource.Id.loading_container);
            emptyContainer = this.FindViewById<View>(Resource.Id.empty_container);
            findShowsButton = this.FindViewById<Button>(Resource.Id.find_shows_button);
            followedShowsListView = this.FindViewById<RecyclerView>(Resource.Id.followed_shows_list_view);

            findShowsButton.Click += (s, e) => { Util.Go(Route.Calendar()); };

            // Both handlers are removed in OnDestroyView, so each created view holds exactly one
            // subscription.
            androidApp.PropertyChanged += AndroidAppOnPropertyChanged;
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            // The adapter starts with the view model's current FollowedShows. HasStableIds is off,
            // so rows are matched by position.
            adapter = new ShowsAdapter(Activity, this, useLargeImage: true)
            {
                Shows = viewModel.FollowedShows,
                HasStableIds = false
            };

            followedShowsListView.SetLayoutManager(new LinearLayoutManager(Activity));
            followedShowsListView.SetAdapter(adapter);
            adapter.ItemClick += AdapterOnItemClick;
            adapter.PlayClick += AdapterOnPlayClick;
            adapter.PauseClick += AdapterOnPauseClick;
            adapter.ReminderToggleClick += AdapterOnReminderToggleClick;
            adapter.DeleteClick += AdapterOnDeleteClick;

            // Sets the loading, empty and list visibility before the ordering is applied and the
            // list is filled.
            UpdateLoading();

            IxsaZoAPI.ResultOrdering? order = null;
            // The saved-state ordering wins over Arguments. Arguments is read only when no state
            // was saved.
            if (savedInstanceState != null && savedInstanceState.ContainsKey(ShowOrderingKey))
            {
                order = (IxsaZoAPI.ResultOrdering)savedInstanceState.GetInt(ShowOrderingKey);
            }
            else if (Arguments.ContainsKey(ShowOrderingKey))
            {
                order = (IxsaZoAPI.ResultOrdering)Arguments.GetInt(ShowOrderingKey);
            }

            // The view model is reordered only when the stored ordering differs from its current
            // one.
            if (order.HasValue && viewModel.ShowOrder != order.Value)
            {
                viewModel.FollowedShowsOrderedBy(order.Value);
            }

            UpdateList();

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Dismisses a pending undo snackbar, so its undo action cannot run after the view is
            // gone.
            undoSnackbar?.Dismiss();
            androidApp.PropertyChanged -= AndroidAppOnPropertyChanged;
            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the current ordering so that OnCreateView can restore it when the fragment is
            // recreated.
            outState.PutInt(ShowOrderingKey, (int)viewModel.ShowOrder);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.favorites_menu, menu);
            sortByItem = menu.FindItem(Resource.Id.action_sort);
            editFollowedShowsItem = menu.FindItem(Resource.Id.action_edit);
            // With a null list, the lifted comparison is false, so the edit item is hidden. It
            // shows only with at least one followed show.
            editFollowedShowsItem.SetVisible(viewModel.FollowedShows?.Count > 0);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base result is ignored. Edit and sort return true as handled, and any other item
            // returns false.
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case Resource.Id.action_edit:
                    EditingFollowedShows = !EditingFollowedShows;
                    return true;
                case Resource.Id.action_sort:
                    ShowSortDialog();
                    return true;
            }

            logger.Debug("Some other menu item tapped");
            return false;
        }

        async void ShowSortDialog()
        {
            try
            {
                // The dialog opens with the current ordering preselected. Dismissing it without a
                // choice surfaces as OperationCanceledException, which the catch below logs.
                var response = await RadioButtonChoiceDialog<IxsaZoAPI.ResultOrdering>.AskUserResponse(Activity, OrderOptions, viewModel.ShowOrder);
                logger.Debug("User chose option {0}{1}", response, response == viewModel.ShowOrder ? ", same as current ordering. Not doing anything." : string.Empty);
                if (response != viewModel.ShowOrder)
                {
                    viewModel.FollowedShowsOrderedBy(response);
                }
            }
            catch (OperationCanceledException)
            {
                logger.Debug("User canceled choice dialog without making a choice");
            }
        }

        void UpdateLoading()
        {
            loadingContainer.Visibility = viewModel.Loading ? ViewStates.Visible : ViewStates.Gone;
            // Example: when not loading and the count is 0 or the list is null (null > 0 is
            // false), the empty view shows and the list is hidden. While loading, only the loading
            // view shows.
            emptyContainer.Visibility = viewModel.Loading ? ViewStates.Gone : (viewModel.FollowedShows?.Count > 0 ? ViewStates.Gone : ViewStates.Visible);
            followedShowsListView.Visibility = viewModel.Loading ? ViewStates.Gone : (viewModel.FollowedShows?.Count > 0 ? ViewStates.Visible : ViewStates.Gone);
        }

        void UpdateList()
        {
            // Reassigns the list and redraws every row, rather than diffing against the old
            // contents.
            adapter.Shows = viewModel.FollowedShows;
            adapter.NotifyDataSetChanged();
        }

        void AdapterOnItemClick(object sender, ShowsAdapter.ShowClickEventArgs args)
        {
            Util.Go(Route.ShowSearch(args.Show.Id));
            // Turns off adapter clicks once navigation starts. This class never sets Clickable
            // back to true.
            adapter.Clickable = false;
        }

        void AdapterOnPlayClick(object sender, ShowsAdapter.ShowClickEventArgs args)
        {
            viewModel.TuneIn(args.Show);
        }

        void AdapterOnPauseClick(object sender, ShowsAdapter.ShowClickEventArgs args)
        {
            viewModel.Stop();
        }

        async void AdapterOnReminderToggleClick(object sender, ShowsAdapter.ShowClickEventArgs args)
        {
            // The prompt appears only when turning a reminder on while the global show reminder or
            // push is off. If the user declines, the reminder is left unchanged.
            if (!viewModel.IsEventReminderEnabled(args.Show) &&
            (!androidApp.App.EventReminder.IsGlobalShowReminderEnabled || !androidApp.PushEnabled))
            {
                if (!await Util.AskToEnableShowReminder())
                {
                    return;
                }
            }

            // Sets the reminder to the opposite of its current state and redraws only the tapped
            // row.
            viewModel.ToggleEventReminders(args.Show, !viewModel.IsEventReminderEnabled(args.Show));
            adapter.NotifyItemChanged(args.Position);
        }

        async void AdapterOnDeleteClick(object sender, ShowsAdapter.ShowClickEventArgs args)
        {
            // Read before the unfollow so that an undo can restore the same reminder state.
            lastUnFollowedShowHadRemindersEnabled = viewModel.IsEventReminderEnabled(args.Show);
            skipNextListUpdate = true;
            // The row leaves the adapter's list before the server call, but the removal is only
            // announced to the RecyclerView on success. On failure the row is put back at its
            // index and the flag is cleared.
            adapter.Shows.RemoveAt(args.Position);
            var result = await viewModel.UnfollowShow(args.Show);

            if (result.Status == AsyncOperationStatus.Success)
            {
                FlurryHelper.FollowEvent.LogEvent(
                    FlurryHelper.FollowOrigins.FollowedShows,
                    FlurryHelper.Items.Show,
                    true);
                // The server confirmed the unfollow, so the earlier list removal is now announced
                // to the RecyclerView.
                adapter.NotifyItemRemoved(args.Position);
                // Only one undo snackbar exists at a time, so the undo for any earlier unfollow is
                // dropped here.
                undoSnackbar?.Dismiss();
                // Copied into a local so the undo lambda reinserts the show at the index it was
                // removed from.
                var originalPosition = args.Position;
                undoSnackbar = Snackbar.Make(followedShowsContainer, Resources.GetString(Resource.String.user_has_unfollowed_format, args.Show.Name), Snackbar.LengthIndefinite);
                // Undo sets the skip flag, restores the row locally, then follows the show again.
                // Once that completes, it clears the flag and reapplies the reminder state saved
                // at delete time. The result of FollowShow is not checked.
                undoSnackbar.SetAction(Resource.String.undo, async v =>
                {
                    undoSnackbar?.Dismiss();
                    undoSnackbar = null;
                    skipNextListUpdate = true;
                    adapter.NotifyItemInserted(originalPosition);
                    adapter.Shows.Insert(originalPosition, args.Show);
                    await viewModel.FollowShow(args.Show);
                    FlurryHelper.FollowEvent.LogEvent(
                        FlurryHelper.FollowOrigins.FollowedShows,
                        FlurryHelper.Items.Show,
                        false);
                    skipNextListUpdate = false;
                    viewModel.ToggleEventReminders(args.Show, lastUnFollowedShowHadRemindersEnabled);
                });
                SnackbarHelper.ApplyTheme(undoSnackbar, Activity);
                undoSnackbar.Show();
            }
            else
            {
                adapter.Shows.Insert(args.Position, args.Show);
                skipNextListUpdate = false;
            }
        }

        void AndroidAppOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Change events are marshalled to the UI thread before any view is touched. Only a
            // PushEnabled change acts, redrawing every row.
            Activity.RunOnUiThread(() =>
            {
                switch (args.PropertyName)
                {
                    case nameof(androidApp.PushEnabled):
                        adapter.NotifyItemRangeChanged(0, adapter.ItemCount);
                        break;
                }
            });
        }

        void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            Activity.RunOnUiThread(() =>
            {
                switch (args.PropertyName)
                {
                    case nameof(viewModel.Loading):
                        UpdateLoading();
                        break;
                    case nameof(viewModel.FollowedShows):
                        // Example: after an unfollow with the flag set and 3 shows left, the
                        // refresh is skipped and the flag stays set. If the list drops to 0, the
                        // refresh runs anyway so the empty view appears. Any refresh that runs
                        // clears the flag.
                        if (!skipNextListUpdate || viewModel.FollowedShows.Count == 0)
                        {
                            skipNextListUpdate = false;
                            UpdateLoading();
                            UpdateList();
                            // Leaves edit mode once the list is empty. Otherwise the current edit
                            // state is kept.
                            EditingFollowedShows = EditingFollowedShows && viewModel.FollowedShows?.Count > 0;
                            editFollowedShowsItem?.SetVisible(viewModel?.FollowedShows?.Count > 0);
                        }
                        break;
                    case nameof(viewModel.ShowOrder):
                        // Keeps Arguments in step with the view model, so a later view creation
                        // applies the latest ordering.
                        Arguments.PutInt(ShowOrderingKey, (int)viewModel.ShowOrder);
                        break;
                    case nameof(viewModel.PlayingShow):
                        // First redraws the previously playing row, then records the new id and
                        // redraws its row. Example: moving from show 5 to show 9 refreshes both
                        // rows, and stopping refreshes only show 5's row. A show not in the list
                        // gives index -1 and is skipped.
                        if (playingShowId.HasValue)
                        {
                            var currentPlayingShowIndex = adapter.Shows.FindIndex(s => s.Id == playingShowId.Value);
                            if (currentPlayingShowIndex != -1)
                            {
                                adapter.NotifyItemChanged(currentPlayingShowIndex);
                            }
                        }
                        playingShowId = viewModel.PlayingShow?.Id;
                        if (playingShowId.HasValue)
                        {
                            var currentPlayingShowIndex = adapter.Shows.FindIndex(s => s.Id == playingShowId.Value);
                            if (currentPlayingShowIndex != -1)
                            {
                                adapter.NotifyItemChanged(currentPlayingShowIndex);
                            }
                        }
                        break;
                    // A change to the global reminder setting redraws every row.
                    case nameof(viewModel.IsGlobalShowReminderEnabled):
                        adapter.NotifyItemRangeChanged(0, adapter.ItemCount);
                        break;
                }
            });
        }

    }
}
