/*
 * Shows upcoming radio show events from an EventsListViewModel as a day-by-day list, narrowed by a
 * toolbar spinner (all events, events on favorite channels, events with pending notifications) and
 * by the date chosen in a DatePagerView. Spinner selections, date pager changes and matching
 * view-model property changes all end in FilterEvents. FilterEvents picks the event array,
 * switches between the loading, empty and list layouts, builds a fresh EventListAdapter for the
 * selected day and rebuilds the pager's date range. OnDestroyView writes the filter, date, scroll
 * position and pager state into the Arguments bundle, and OnCreateView reads them back. The nested
 * adapter binds each event to a ViewHolder, whose clicks come back as adapter events that the
 * fragment's handlers act on, and audio player changes redraw the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Android.Graphics;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using Com.Appsflyer;
using Java.Lang;
using String = System.String;
using IxsaZo.Android;
using ListView = Android.Widget.ListView;

namespace IxsaZo.Android.Fragments
{
	public class RadioShowsFragment : ContentFragment
	{
		/// <summary>
		/// Keys into the fragment's Arguments bundle. OnDestroyView writes these values and
		/// OnCreateView reads them back, so the state outlives the view for as long as this
		/// fragment instance lives.
		/// </summary>
		private const string CachedDateKey = "RadioShowsFragment.CachedDate";
		private const string CachedFilterKey = "RadioShowsFragment.CachedFilter";
		private const string CachedListIndexKey = "RadioShowsFragment.CachedListIndex";
		private const string CachedListTopKey = "RadioShowsFragment.CachedListTopKey";
		private const string CachedDatePagerBundleKey = "RadioShowsFragment.CachedDataPagerBundleKey";

		private readonly Logger _logger = LogManager.GetLogger("RadioShowsFragment");

		private Application _androidApp;
		private IxsaZoApplication _app;
		private AudioPlayer _audioPlayer;
		private EventsListViewModel _viewModel;

		/// <summary>
		/// The filter currently shown. Its integer value doubles as the spinner position and as the
		/// index into _filterNavList, so the EventFilter member order must match the list order
		/// built in OnCreate.
		/// </summary>
		private EventFilter _activeFilter;
		/// <summary>
		/// A one-shot flag set by EventOnFollowClicked; the next RefreshEvents call clears it and
		/// returns without filtering.
		/// </summary>
		private bool _skipNextRefresh;
		private List<string> _filterNavList;

		private DatePagerView _datePagerView;
		private ListView _upcomingShowsListView;
		private RelativeLayout _loadingRelativeLayout;
		private RelativeLayout _emptyRelativeLayout;
		private TextView _emptyTextView;
		private Spinner _spinner;
		/// <summary>
		/// The date used by the last FilterEvents run. Together with _activeFilter it lets
		/// FilterEvents return early when nothing changed; resetting it to MinValue forces a
		/// rebuild.
		/// </summary>
		private DateTimeOffset _lastFilterDate;
		/// <summary>
		/// Saved scroll position: the list index of the first visible row, and that row's top
		/// offset in pixels.
		/// </summary>
		private int _cachedListIndex;
		private int _cachedListTop;
		private EventListAdapter _adapter;

		/// <summary>
		/// A fresh instance has no Arguments, so the All filter is stored there for OnCreateView's
		/// restore step to read.
		/// </summary>
		public RadioShowsFragment() : base(Resource.Layout.fragment_radio_shows, "radio-shows")
		{
			if (Arguments == null)
			{
				Arguments = new Bundle();
				_activeFilter = EventFilter.All;
				Arguments.PutInt(CachedFilterKey, (int)EventFilter.All);
			}
		}

		/// <summary>
		/// The initial filter goes into Arguments because OnCreateView overwrites _activeFilter
		/// from the bundle.
		/// </summary>
		public RadioShowsFragment(EventFilter initialEventFilter) : base(Resource.Layout.fragment_radio_shows, "radio-shows")
		{
			if (Arguments == null)
			{
				Arguments = new Bundle();
				_logger.Debug("Initial event filter: {0}", initialEventFilter);
				_activeFilter = initialEventFilter;
				Arguments.PutInt(CachedFilterKey, (int)initialEventFilter);
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Order must follow EventFilter, because SpinnerOnSelectionChanged casts the selected
			// position straight to that enum.
			_filterNavList = new List<string>()
			{
				Resources.GetString(Resource.String.all),
				Resources.GetString(Resource.String.my_channels),
				Resources.GetString(Resource.String.pending_notifications)
			};

			// MinValue never equals a real pager date, so the first FilterEvents call does not
			// take its early return.
			_lastFilterDate = DateTimeOffset.MinValue;

			_androidApp = (Application) Activity.Application;
			_app = _androidApp.App;
			_audioPlayer = _app.AudioPlayer;
			// One view model per fragment, released in OnDestroy.
			_viewModel = new EventsListViewModel(_app);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			_viewModel.Dispose();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			Title = string.Empty;

			_datePagerView = FindViewById<DatePagerView>(Resource.Id.datepager);
			_upcomingShowsListView = FindViewById<ListView>(Resource.Id.upcomingShowsList);
			_loadingRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.loadingRelativeLayout);
			_emptyRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.emptyRelativeLayout);
			_emptyTextView = FindViewById<TextView>(Resource.Id.emptyText);

			// The spinner is inflated from its own layout with no parent because it is added to
			// the activity toolbar, not to this fragment's layout.
			View view = inflater.Inflate(Resource.Layout.spinner_radio, null, false);
			_spinner = view.FindViewById<Spinner>(Resource.Id.spinner_nav);
			_spinner.Adapter = new ArrayAdapter<string>(MainActivity, Resource.Layout.spinner_radio_item, Resource.Id.text_view, _filterNavList);
			_spinner.ItemSelected += SpinnerOnSelectionChanged;
			_spinner.SetSelection((int) _activeFilter);

			_upcomingShowsListView.EmptyView = _emptyRelativeLayout;

			// Height in dp is pixels divided by density. For example, 1200 px at density 3 gives
			// 400 dp, which counts as short and keeps the pager collapsed.
			_datePagerView.AlwaysCollapsed = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density <= 400;

			// A blank header view as tall as the pager header reserves that space at the top of
			// the list. It also occupies list position 0, so adapter rows start at position 1.
			var listHeaderHeight = Resources.GetDimensionPixelSize(_datePagerView.AlwaysCollapsed? Resource.Dimension.datepager_header_small_height : Resource.Dimension.datepager_header_height);
			var listHeaderSpacerView = new View(Activity) { LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, listHeaderHeight) };
			_upcomingShowsListView.AddHeaderView(listHeaderSpacerView);
			// Converts the list's scroll offset into dp for the pager. While the spacer is the
			// first child, the offset is how far it has moved up. Past that, the offset is
			// estimated as FirstVisiblePosition × (row height + header height) − Top. For example,
			// position 2, row 300 px, header 150 px and Top −50 give 950 px, which at density 2
			// becomes 475.
			_upcomingShowsListView.Scroll += (sender, args) =>
			{
				var firstVisibleView = _upcomingShowsListView.GetChildAt(0);
				if (firstVisibleView == null)
					return;

				int scrollPos;
				if (firstVisibleView == listHeaderSpacerView)
				{
					scrollPos = -firstVisibleView.Top;
				}
				else
				{
					scrollPos = _upcomingShowsListView.FirstVisiblePosition * (firstVisibleView.Height + listHeaderHeight) - firstVisibleView.Top;
				}

				_datePagerView.ScrollPosition = (int) (scrollPos / Resources.DisplayMetrics.Density);
			};

			// Restore saved state.
			_cachedListIndex = Arguments.GetInt(CachedListIndexKey, _cachedListIndex);
			// A missing key returns the current field value as the default.
			_cachedListTop = Arguments.GetInt(CachedListTopKey, _cachedListTop);

			if (Arguments != null)
			{
				// The date defaults to today in local time. A saved string replaces it, and a
				// parsed MinValue is treated as unset.
				var cachedDate = new DateTimeOffset(DateTime.Today).ToLocalTime();
				var cachedDateString = Arguments.GetString(CachedDateKey);
				if (!String.IsNullOrEmpty(cachedDateString)) cachedDate = DateTimeOffset.Parse(cachedDateString);
				if (cachedDate.Equals(DateTimeOffset.MinValue)) cachedDate = new DateTimeOffset(DateTime.Today).ToLocalTime();

				_datePagerView.SelectedDate = cachedDate;
				_activeFilter = (EventFilter) Arguments.GetInt(CachedFilterKey);

				// This bundle exists only after an earlier OnDestroyView has saved the pager
				// state.
				var datePagerState = Arguments.GetBundle(CachedDatePagerBundleKey);
				if (datePagerState != null)
				{
					_datePagerView.RestoreState(datePagerState);
				}
			}

			// OnDestroyView removes these three handlers, so the subscribe and unsubscribe pairs
			// must stay matched.
			_viewModel.PropertyChanged += ViewModelOnPropertyChanged;
			_audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
			_datePagerView.PropertyChanged += DatePagerOnPropertyChanged;

			MainActivity.AddToToolbar(_spinner, false);
			// RefreshEvents resets _lastFilterDate, so this run rebuilds the list unless
			// _skipNextRefresh is set.
			RefreshEvents();
			return RootView;
		}

		public override void OnDestroyView()
		{
			// Save current state
			Arguments.PutInt(CachedFilterKey, (int) _activeFilter);
			// Saved with the default ToString and read back with DateTimeOffset.Parse in
			// OnCreateView.
			Arguments.PutString(CachedDateKey, _datePagerView.SelectedDate.ToString());
			_cachedListIndex = _upcomingShowsListView.FirstVisiblePosition;
			var topView = _upcomingShowsListView.GetChildAt(0);
			// The row's top offset is measured inside the padding. With no visible child, topView
			// is null, the whole expression is null, and the offset becomes 0.
			_cachedListTop = (topView?.Top - _upcomingShowsListView.PaddingTop) ?? 0;
			Arguments.PutInt(CachedListIndexKey, _cachedListIndex);
			Arguments.PutInt(CachedListTopKey, _cachedListTop);
			Arguments.PutBundle(CachedDatePagerBundleKey, _datePagerView.GetStateBundle());

			MainActivity.RemoveFromToolbar(_spinner);
			_viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
			_audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
			_datePagerView.PropertyChanged -= DatePagerOnPropertyChanged;

			base.OnDestroyView();
		}

		private void SpinnerOnSelectionChanged(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The position maps directly onto EventFilter because _filterNavList follows the
			// enum's order.
			var filter = (EventFilter)e.Position;
			FilterEvents(filter);
			LogFlurryOpenScreenEvent(filter);
		}

		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The view model may raise changes off the UI thread, so the work is posted there. If
			// the fragment is detached, Activity is null and the change is dropped. Only a change
			// to the collection for the active filter triggers a refresh.
			Activity?.RunOnUiThread(() =>
			{
				if ((e.PropertyName == nameof(EventsListViewModel.UpcomingEvents) && _activeFilter == EventFilter.All)
				||  (e.PropertyName == nameof(EventsListViewModel.UpcomingEventsOnFavoriteChannels) && _activeFilter == EventFilter.OnFavoriteChannels)
				||  (e.PropertyName == nameof(EventsListViewModel.EventsWithPendingNotifications) && _activeFilter == EventFilter.WithPendingNotifications))
				{
					RefreshEvents();
				}
			});
		}

		private void DatePagerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the selected date matter here.
			if (e.PropertyName != nameof(DatePagerView.SelectedDate))
			{
				return;
			}

			// The filter is unchanged but the date differs, so FilterEvents gets past its early
			// return.
			FilterEvents(_activeFilter);

			// Formats the selected date with the pager's formatting provider so accessibility
			// services can announce it.
			var dateStr = _datePagerView.SelectedDate.ToString("%dddd", _datePagerView.DateFormatting);
			_datePagerView.AnnounceForAccessibility(dateStr);

			// Scrolls back to the top of the list after a day change.
			_upcomingShowsListView.SetSelectionFromTop(0, 0);
		}

		private void RefreshEvents()
		{
			// One-shot skip: the flag is cleared on the first call that sees it.
			if (_skipNextRefresh)
			{
				_logger.Debug("Skipping refresh events.");
				_skipNextRefresh = false;
				return;
			}

			_logger.Debug("Refreshing events.");
			_lastFilterDate = DateTimeOffset.MinValue;
			FilterEvents(_activeFilter);
		}

		private void FilterEvents(EventFilter filter)
		{
			var activeDate = _datePagerView.SelectedDate;
			// Nothing changed since the last run, so the current list stays.
			if (_lastFilterDate == activeDate && _activeFilter == filter)
			{
				return;
			}
			_lastFilterDate = activeDate;

			UpcomingEvent[] events = null;

			// Shows the loading layout first; the branches below choose the final visibility.
			_upcomingShowsListView.Visibility = ViewStates.Gone;
			_emptyRelativeLayout.Visibility = ViewStates.Gone;
			_loadingRelativeLayout.Visibility = ViewStates.Visible;
			var hasListings = false;
			// For the favorites and notifications filters, the empty text depends on whether the
			// filter has any events at all. When it has events but none on the selected day, the
			// ListView's EmptyView shows this text instead of the list.
			switch (filter)
			{
				case EventFilter.All:
					events = _viewModel.UpcomingEvents;
					_emptyTextView.SetText(Resource.String.show_empty);
					hasListings = events?.Length > 0;
					break;
				case EventFilter.OnFavoriteChannels:
					events = _viewModel.UpcomingEventsOnFavoriteChannels;
					hasListings = events?.Length > 0;
					_emptyTextView.SetText(hasListings ? Resource.String.nofavesshow_empty : Resource.String.noshow_empty);
					break;
				case EventFilter.WithPendingNotifications:
					events = _viewModel.EventsWithPendingNotifications;
					hasListings = events?.Length > 0;
					_emptyTextView.SetText(hasListings ? Resource.String.hasnotifyshow_empty : Resource.String.nonotifyshow_empty);
					break;
			}

			// A null array means the view model has not delivered data yet, so loading stays
			// visible. An empty array shows the empty message. The pager is hidden in both cases.
			if (!hasListings)
			{
				_logger.Info("FilterEvents: No upcoming events");
				_datePagerView.Visibility = ViewStates.Gone;

				_upcomingShowsListView.Adapter = null;

				_upcomingShowsListView.Visibility = ViewStates.Gone;
				if (events == null)
				{
					_loadingRelativeLayout.Visibility = ViewStates.Visible;
					_emptyRelativeLayout.Visibility = ViewStates.Gone;
				}
				else
				{
					_loadingRelativeLayout.Visibility = ViewStates.Gone;
					_emptyRelativeLayout.Visibility = ViewStates.Visible;
				}

				// The filter is recorded in this branch too, so the early-return check sees it
				// next time.
				_activeFilter = filter;

				return;
			}

			_datePagerView.Visibility = ViewStates.Visible;

			// Keeps events that start in the half-open range [activeDate, activeDate + 1 day). An
			// event starting exactly at the next midnight belongs to the next day.
			var filteredEvents = new List<UpcomingEvent>(
				events.Where(upcomingEvent => upcomingEvent.Event.StartAt.HasValue
				                     && upcomingEvent.Event.StartAt.Value >= activeDate
				                     && upcomingEvent.Event.StartAt.Value < activeDate.AddDays(1)));

			// A new adapter is built on every run; the old one and its handler subscriptions go
			// with it.
			_adapter = new EventListAdapter(Activity, this, Resource.Layout.listitem_upcoming_event, filteredEvents);
			_adapter.ItemClick += EventOnClicked;
			_adapter.PlayClick += EventOnPlayClicked;
			_adapter.PauseClick += EventOnPauseClicked;
			_adapter.FollowClick += EventOnFollowClicked;

			_upcomingShowsListView.Visibility = ViewStates.Visible;

			_loadingRelativeLayout.Visibility = ViewStates.Gone;

			_upcomingShowsListView.Adapter = _adapter;
			_activeFilter = filter;

			// Min and Max skip null StartAt values and return null when all are null, which falls
			// back to MinValue. minStart is then cut to midnight at offset zero: an earliest start
			// of 14:15 at +02:00 becomes 00:00 at +00:00 on the same calendar day. MinValue stays
			// MinValue after this step.
			var minStart = events.Min(e => e.Event.StartAt) ?? DateTimeOffset.MinValue;
			var maxEnd = events.Max(e => e.Event.StartAt) ?? DateTimeOffset.MinValue;
			minStart = new DateTimeOffset(minStart.Year, minStart.Month, minStart.Day, 0, 0, 0, TimeSpan.Zero);

			// Events reaching here hold at least one item, but all of them may lack StartAt, in
			// which case the range falls back to MinValue.
			if (minStart == DateTimeOffset.MinValue || maxEnd == DateTimeOffset.MinValue)
			{
				_logger.Warn("Unable to get a date range from events.");
				return;
			}

			// Adds one entry per day from minStart while i ≤ TotalDays. For example, a range of
			// 2.5 days gives i = 0, 1, 2, which is three dates. The range ends at the latest start
			// time, not at an end time.
			var dateRange = maxEnd - minStart;
			var dates = new List<DateTimeOffset>();
			for (var i = 0; i <= dateRange.TotalDays; ++i)
			{
				dates.Add(minStart.AddDays(i));
			}

			_datePagerView.Dates = dates;

			// Scroll restore is skipped when either the cached index or the cached top offset is
			// zero.
			if (_cachedListIndex * _cachedListTop == 0)
			{
				return;
			}

			_upcomingShowsListView.SetSelectionFromTop(_cachedListIndex, _cachedListTop);
		}

		private void EventOnClicked(object sender, EventListAdapter.UpcomingEventClickEventArgs args)
		{
			Util.Go(Route.Event(args.UpcomingEvent.Event.Id));
		}

		private void EventOnPlayClicked(object sender, EventListAdapter.UpcomingEventClickEventArgs args)
		{
			// These checks mirror the rules GetView uses to decide whether the play button is
			// shown.
			if (!_viewModel.IsScheduledEventLive(args.UpcomingEvent))
			{
				_logger.Warn("Play clicked on an item that isn't currently live. Button shouldn't be visible.");
				return;
			}

			if (_viewModel.IsChannelPlaying(args.UpcomingEvent) && !_viewModel.WasScheduledEventSkipped(args.UpcomingEvent))
			{
				_logger.Warn("Play clicked on an item that was already playing in the player. Pause button should be shown, not play.");
				return;
			}

			IxsaZoAPI.Channel channel = args.UpcomingEvent.Event.Show.Channel;
			if (channel == null)
			{
				_logger.Warn("Play clicked on an item that has no channels associated with it. Play button shouldn't be visible, and about a dozen things other things that are wrong leading to this.");
				return;
			}

			// Starts the channel, keeps the player collapsed, records analytics, then redraws the
			// rows so the play and pause buttons swap.
			Util.Go(Route.PlayChannel(channel.Id));
			MainActivity.AutoExpandPlayer(false);
			TuneInEvent.LogEvent(TuneInOrigins.Show, Items.Show);
			AppsFlyerLib.Instance.TrackEvent(Context, "channel_tune_in", null);
			_adapter?.NotifyDataSetChanged();
		}

		private void EventOnPauseClicked(object sender, EventListAdapter.UpcomingEventClickEventArgs args)
		{
			// Pausing stops the player entirely and then redraws the rows.
			_app.AudioPlayer.Stop();
			_adapter?.NotifyDataSetChanged();
		}

		private async void EventOnFollowClicked(object sender, EventListAdapter.UpcomingEventClickEventArgs args)
		{
			var show = args.UpcomingEvent.Event.Show;

			//This helps us ignore notification control updates which fire too quickly for the API call to come back.
			_skipNextRefresh = true;

			// Unfollowing is not awaited. Following is awaited, so the reminder prompt only
			// appears after the follow call returns.
			if (show.Following)
			{
				_viewModel.UnfollowShow(show);
				FollowEvent.LogEvent(FollowOrigins.ShowSchedule, Items.Show, true);
			}
			else
			{
				await _viewModel.FollowShow(show);
				FollowEvent.LogEvent(FollowOrigins.ShowSchedule, Items.Show, false);

				// After a follow, the user is asked to enable reminders if the global show
				// reminder or push is off. Agreeing toggles the reminder for this event.
				if (!_viewModel.IsGlobalShowReminderEnabled || !_androidApp.PushEnabled)
				{
					if (await Util.AskToEnableShowReminder())
					{
						_viewModel.ToggleEventReminders(args.UpcomingEvent);
					}
				}
			}
		}

		private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			Activity?.RunOnUiThread(() =>
			{
				switch (args.PropertyName)
				{
					// Only these player properties affect a row's play and pause state.
					case nameof(AudioPlayer.CurrentChannel):
					case nameof(AudioPlayer.State):
					case nameof(AudioPlayer.Track):
						_adapter?.NotifyDataSetChanged();
						break;
				}
			});
		}

		private void LogFlurryOpenScreenEvent(EventFilter filter)
		{
			switch (filter)
			{
				case EventFilter.All:
					OpenScreenEvent.LogEvent(ShowsScreens.All);
					break;
				case EventFilter.OnFavoriteChannels:
					OpenScreenEvent.LogEvent(ShowsScreens.Favorites);
					break;
				case EventFilter.WithPendingNotifications:
					OpenScreenEvent.LogEvent(ShowsScreens.Notifications);
					break;
			}
		}


		/// <summary>
		/// Binds the filtered events to list rows, reusing a row's ViewHolder through its Tag, and
		/// raises one event per click target.
		/// </summary>
		private class EventListAdapter : ArrayAdapter<UpcomingEvent>
		{
			private readonly Logger _logger = LogManager.GetLogger("RadioShowsFragment.EventListAdapter");

			private readonly Context _context;
			private readonly RadioShowsFragment _fragment;
			private readonly List<UpcomingEvent> _items;
			private readonly int _layoutId;
			private LayoutInflater _layoutInflater;

			public bool Clickable { get; set; } = true;

			/// <summary>
			/// GetView reads _fragment._viewModel, and only the four-argument constructor sets
			/// _fragment.
			/// </summary>
			public EventListAdapter(Context context, List<UpcomingEvent> items) : base(context, Resource.Layout.listitem_upcoming_event, items)
			{
				_context = context;
				_items = items;
				_layoutId = Resource.Layout.listitem_upcoming_event;
			}

			public EventListAdapter(Context context, RadioShowsFragment fragment, int layoutId, List<UpcomingEvent> items)
				: base(context, layoutId, items)
			{
				_context = context;
				_fragment = fragment;
				_layoutId = layoutId;
				_items = items;
			}

			public event EventHandler<UpcomingEventClickEventArgs> PlayClick;

			public event EventHandler<UpcomingEventClickEventArgs> PauseClick;

			public event EventHandler<UpcomingEventClickEventArgs> FollowClick;

			public event EventHandler<UpcomingEventClickEventArgs> ItemClick;

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				ViewHolder holder = null;
				var view = convertView;

				UpcomingEvent item = _items[position];

				// A recycled view carries its holder in Tag. Otherwise a new row is inflated with
				// a lazily created inflater and given a new holder.
				if (view != null) holder = view.Tag as ViewHolder;

				if (holder == null)
				{
					_layoutInflater = _layoutInflater ?? LayoutInflater.From(_context);

					view = _layoutInflater.Inflate(_layoutId, null);

					holder = new ViewHolder(this, view);
					view.Tag = holder;
				}

				var show = item.Event.Show;

				holder.ShowTitle = show.Name;
				holder.TagLine = show.ArtistsTagline;
				holder.ShowTime = EventTimeRange(item);
				holder.FollowingShow = _fragment._viewModel.IsShowFollowed(item);

				if (show.Channel != null)
				{
					holder.ChannelName = show.Channel.Name;
				} else
				{
					_logger.Warn("Show \"{0}\" (id {1}) has no channels", show.Name, show.Id);
				}

				// Airing now and already playing on this channel, without the event having been
				// skipped, gives Playing. Airing otherwise gives Playable. Not airing gives
				// Unavailable.
				holder.PlayStatus = item.AiringNow ?
					_fragment._viewModel.IsChannelPlaying(item) && !_fragment._viewModel.WasScheduledEventSkipped(item) ? ViewHolder.PlayStates.Playing :
						ViewHolder.PlayStates.Playable
					: ViewHolder.PlayStates.Unavailable;

				// Position is rebound on every call so clicks on a recycled row refer to the
				// current item.
				holder.Position = position;
				holder.ShowArtUrl = item.PreferredBannerImageUrlTemplate;

				return view;
			}

			private string EventTimeRange(UpcomingEvent ue)
			{
				// Returns null when either time is missing. Otherwise both times are formatted
				// with Android's device time format, which follows the user's 12/24-hour setting.
				if (!ue.Event.StartAt.HasValue || !ue.Event.EndAt.HasValue)
				{
					return null;
				}

				var startDate = new Java.Util.Date(ue.Event.StartAt.Value.ToUnixTimeMilliseconds());
				var endDate = new Java.Util.Date(ue.Event.EndAt.Value.ToUnixTimeMilliseconds());
				return DateFormat.GetTimeFormat(_context).Format(startDate) + " - " + DateFormat.GetTimeFormat(_context).Format(endDate);
			}

			/// <summary>
			/// Maps the click target to one of the four events and raises it with the item at that
			/// position; a target with no subscribers does nothing.
			/// </summary>
			private void ItemClicked(int position, ViewHolder.ClickTargets clickTarget)
			{
				EventHandler<UpcomingEventClickEventArgs> handler = null;
				switch (clickTarget)
				{
					case ViewHolder.ClickTargets.PlayButton:
						handler = PlayClick;
						break;
					case ViewHolder.ClickTargets.PauseButton:
						handler = PauseClick;
						break;
					case ViewHolder.ClickTargets.FollowButton:
						handler = FollowClick;
						break;
					case ViewHolder.ClickTargets.Item:
						handler = ItemClick;
						break;
				}

				handler?.Invoke(this, new UpcomingEventClickEventArgs(_items[position]));
			}

			public class UpcomingEventClickEventArgs : EventArgs
			{

				public UpcomingEventClickEventArgs(UpcomingEvent upcomingEvent)
				{
					UpcomingEvent = upcomingEvent;
				}

				public UpcomingEvent UpcomingEvent { get; private set; }
			}

			/// <summary>
			/// One holder per inflated row. A single click listener serves all four clickable views
			/// and uses _clickTargetMap to tell them apart.
			/// </summary>
			class ViewHolder : Java.Lang.Object, View.IOnClickListener
			{
				/// <summary>
				/// Width to height ratio of the show banner: a 1000 px wide banner is 400 px tall.
				/// </summary>
				private const float BannerAspectRatio = 2.5f;
				private const string ResponsiveTag = "responsive";

				private readonly EventListAdapter _adapter;

				private readonly View _rootView;
				private readonly FrescoProgressiveView _showArtImageView;
				private readonly ImageButton _playButton;
				private readonly ImageButton _pauseButton;
				private readonly Space _buttonSpace;
				private readonly TextView _showTitleLabel;
				private readonly TextView _tagLineLabel;
				private readonly TextView _showTimeLabel;
				private readonly TextView _channelLabel;
				private readonly SmallFollowButton _followShowButton;
				private readonly Dictionary<View, ClickTargets> _clickTargetMap = new Dictionary<View, ClickTargets>();

				private int _bannerWidth;
				private int _bannerHeight;

				public enum ClickTargets
				{
					Item,
					PlayButton,
					PauseButton,
					FollowButton
				}

				public enum PlayStates
				{
					Unavailable,
					Playable,
					Playing
				}

				public ViewHolder(EventListAdapter adapter, View itemView)
				{
					_adapter = adapter;
					_rootView = itemView;
					_showArtImageView = itemView.FindViewById<FrescoProgressiveView>(Resource.Id.showArtImageView);
					_playButton = itemView.FindViewById<ImageButton>(Resource.Id.playButton);
					_pauseButton = itemView.FindViewById<ImageButton>(Resource.Id.pauseButton);
					_buttonSpace = itemView.FindViewById<Space>(Resource.Id.buttonSpace);
					_showTitleLabel = itemView.FindViewById<TextView>(Resource.Id.showTitleLabel);
					_tagLineLabel = itemView.FindViewById<TextView>(Resource.Id.tagLineLabel);
					_showTimeLabel = itemView.FindViewById<TextView>(Resource.Id.showTimeLabel);
					_channelLabel = itemView.FindViewById<TextView>(Resource.Id.channelLabel);
					_followShowButton = itemView.FindViewById<SmallFollowButton>(Resource.Id.followShowButton);

					_clickTargetMap.Add(_rootView, ClickTargets.Item);
					_rootView.SetOnClickListener(this);
					_clickTargetMap.Add(_playButton, ClickTargets.PlayButton);
					_playButton.SetOnClickListener(this);
					_clickTargetMap.Add(_pauseButton, ClickTargets.PauseButton);
					_pauseButton.SetOnClickListener(this);
					_clickTargetMap.Add(_followShowButton, ClickTargets.FollowButton);
					_followShowButton.SetOnClickListener(this);

					PrepareBanner();
				}

				public int Position { private get; set; }

				public string ShowArtUrl
				{
					set
					{
                        // A null URL clears the image. Otherwise an image scaled to _bannerWidth
                        // is queued at medium priority.
                        if (value == null)
                            _showArtImageView.SetImageBitmap(null);
                        else
						    ProgressiveImageDownloader.Instance.QueueImageLoading(IxsaZoAPI.GetProportionallyScaledImageUri(value, _bannerWidth).AbsoluteUri,
							    Com.Facebook.Imagepipeline.Common.Priority.Medium, _showArtImageView);
					}
				}

				public string ShowTitle
				{
					set
					{
						if (_showTitleLabel != null)
						{
							_showTitleLabel.Text = value;
						}
					}
				}

				public string TagLine
				{
					set
					{
						if (_tagLineLabel != null)
						{
							_tagLineLabel.Text = value;
						}
					}
				}

				/// <summary>
				/// The play button shows only when Playable and the pause button only when Playing.
				/// The title uses one color for Unavailable and another for both airing states. The
				/// button space is hidden only when Unavailable.
				/// </summary>
				public PlayStates PlayStatus
				{
					set
					{
						if (_playButton != null)
						{
							_playButton.Visibility = value == PlayStates.Playable ? ViewStates.Visible : ViewStates.Gone;
						}

						if (_pauseButton != null)
						{
							_pauseButton.Visibility = value == PlayStates.Playing ? ViewStates.Visible : ViewStates.Gone;
						}

						if (_showTitleLabel != null)
						{
							var colorId = value == PlayStates.Unavailable ? Resource.Color.cadet : Resource.Color.classic_rose;
							_showTitleLabel.SetTextColor(Util.GetColor(colorId, _adapter._context));
						}

						_buttonSpace.Visibility = value == PlayStates.Unavailable
							? ViewStates.Gone : ViewStates.Visible;
					}
				}

				public string ShowTime
				{
					set
					{
						if (_showTimeLabel != null)
						{
							_showTimeLabel.Text = value;
						}
					}
				}

				public string ChannelName
				{
					set
					{
						if (_channelLabel != null)
						{
							_channelLabel.Text = value;
						}
					}
				}

				public bool FollowingShow
				{
					set
					{
						if (_followShowButton != null)
						{
							_followShowButton.Checked = value;
						}
					}
				}

				public void OnClick(View v)
				{
					// Clicks are ignored while Clickable is false and on views missing from the
					// map.
					if (!_adapter.Clickable) return;
					if (_clickTargetMap.ContainsKey(v)) _adapter.ItemClicked(Position, _clickTargetMap[v]);
				}

				private void PrepareBanner()
				{
					if (_showArtImageView == null)
					{
						return;
					}

					// An image view tagged "responsive" spans the screen width minus the padding
					// on both sides and gets its height set from the aspect ratio. For example,
					// 1080 px with 24 px padding gives 1032 × 412. Otherwise the width comes from
					// a fixed dimension, and the height is only computed, not applied to the
					// layout.
					var tag = _showArtImageView.Tag as Java.Lang.String;

					if (tag != null && tag.ToString().Equals(ResponsiveTag))
					{
						int width = _adapter.Context.Resources.DisplayMetrics.WidthPixels;
						int padding = _adapter.Context.Resources.GetDimensionPixelSize(Resource.Dimension.event_list_item_padding);

						_bannerWidth = width - (padding * 2);
						_bannerHeight = (int) (_bannerWidth / BannerAspectRatio);

						var p = _showArtImageView.LayoutParameters;
						p.Height = _bannerHeight;
						_showArtImageView.LayoutParameters = p;
					}
					else
					{
						_bannerWidth = _adapter.Context.Resources.GetDimensionPixelSize(Resource.Dimension.event_list_item_banner_width);
						_bannerHeight = (int)(_bannerWidth / BannerAspectRatio);
					}
				}
			}
		}

		/// <summary>
		/// The member order fixes the integer stored in Arguments and the spinner position, and it
		/// must match _filterNavList.
		/// </summary>
		public enum EventFilter
		{
			All,
			OnFavoriteChannels,
			WithPendingNotifications
		}
	}
}
