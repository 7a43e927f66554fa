/*
 * Shows the detail page for one scheduled radio-show event, reusing the show-detail base fragment.
 * The fragment is built from an event object or from an event id kept in its arguments, and
 * OnCreate turns whichever is available into an EventDetailViewModel. OnCreateView subscribes to
 * the view model's changes and, once an event is loaded, assigns UpcomingEvent, which in turn
 * watches that event and calls UpdateShowData. UpdateShowData fills the banner image, title,
 * artist line and a scheduled-time line in which the channel name is coloured.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Text;
using Android.Text.Format;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Com.Facebook.Imagepipeline.Common;
using Java.Lang;
using Java.Util;

namespace IxsaZo.Android.Fragments
{
	public partial class RadioShowEventDetailFragment : RadioShowDetailFragment
	{
		#region member fields
		private const string EventIdKey = "RadioShowEventDetailFragment.EventId";

		private UpcomingEvent upcomingEvent;
		private IxsaZoAPI.Event scheduledEvent;
		private readonly Logger logger = LogManager.GetLogger("RadioShowEventDetailFragment");
		#endregion

		#region constructors
		public RadioShowEventDetailFragment() : base("radio-show-event-detail")
		{
		}

		/// <summary>
		/// The id also goes into Arguments because Android recreates fragments through the
		/// parameterless constructor and restores only the bundle, so the event object itself
		/// survives only in this instance.
		/// </summary>
		public RadioShowEventDetailFragment(IxsaZoAPI.Event @event) : base("radio-show-event-detail")
		{
			Arguments = new Bundle();
			Arguments.PutLong(EventIdKey, @event.Id);
			scheduledEvent = @event;
		}

		public RadioShowEventDetailFragment(long eventId) : base("radio-show-event-detail")
		{
			Arguments = new Bundle();
			Arguments.PutLong(EventIdKey, eventId);
		}
		#endregion

		/// <summary>
		/// Stays null for the base class until UpcomingEvent has been assigned.
		/// </summary>
		protected override IxsaZoAPI.Show Show => upcomingEvent?.Event?.Show;
		
		#region Properties
		private UpcomingEvent UpcomingEvent
		{
			set
			{
				// UpdateShowData assigns this property again and is itself called below, so this
				// equality check is what stops that from recursing endlessly.
				if (value.Equals(upcomingEvent)) return;

				// Detaching from the old event keeps a replaced event from still triggering
				// refreshes here.
				if (upcomingEvent != null)
					upcomingEvent.PropertyChanged -= UpcomingEventOnPropertyChanged;

				upcomingEvent = value;
				upcomingEvent.PropertyChanged += UpcomingEventOnPropertyChanged;
				
				UpdateShowData();
			}
		}

		private EventDetailViewModel EViewModel => ViewModel as EventDetailViewModel;
		#endregion

		#region lifecycle
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			// After recreation scheduledEvent is null, so the view model has to load the event by
			// the id stored in Arguments.
			if (scheduledEvent == null)
			{
				logger.Debug("OnCreate: no scheduledEvent, setting up from event id");
				ViewModel = new EventDetailViewModel(App, Arguments.GetLong(EventIdKey), CachedPage);
			}
			else
			{
				logger.Debug("OnCreate: have scheduledEvent, setting up from instance");
				ViewModel = new EventDetailViewModel(App, scheduledEvent, CachedPage);
			}

			Title = ViewModel.Show?.Name ?? string.Empty;

			HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// Subscribed here and removed in OnDestroyView, so a rebuilt view does not register
			// the handler twice.
			EViewModel.PropertyChanged += ViewModelOnPropertyChanged;
			if (EViewModel.Event != null)
				UpcomingEvent = EViewModel.Event;
			return RootView;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			EViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			return base.OnOptionsItemSelected(item);
		}
		#endregion

		#region helpers
		protected override void PreviousEventClicked(object sender, PreviousEventListAdapter.PreviousEventClickEventArgs e)
		{
			if (e.EpisodeInfo.DisabledDueToLackOfPremium)
			{
				PremiumFeatureDialog.Create(Activity, App.MobileTrialEligible).Show();
				return;
			}

			// A true result expands the player and logs the tune-in; a false one pauses playback
			// instead.
			if (ViewModel.PlayEpisode(e.EpisodeInfo, upcomingEvent))
			{
				MainActivity.AutoExpandPlayer();

				FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.ShowDetail, FlurryHelper.Items.Show);
			}
			else
			{
				ViewModel.Pause();
			}
		}

		protected override void UpdateShowData()
		{
			// view model might not have gotten data yet while view is working
			if (EViewModel.Event.Event == null)
				return;
			
			UpcomingEvent = EViewModel.Event;
			
			string scheduledTime = "--";
			
			// The banner URL is scaled to the width of the image view.
			var imageUri = IxsaZoAPI.GetProportionallyScaledImageUri(EViewModel.Event.PreferredBannerImageUrlTemplate, GetBannerWidth(ShowArtImageView));
			
			ProgressiveImageDownloader.Instance.QueueImageLoading(
				imageUri.AbsoluteUri,
				Priority.Medium,
				ShowArtImageView,
				null,
				null);

			ShowTitleTextView.SetText(ViewModel.Show.Name, TextView.BufferType.Normal);
			Title = ViewModel.Show.Name;

			if (ViewModel.Channel != null)
			{
				if (EViewModel.Event.Event.StartAt != null)
				{
					ShowArtistTextView.SetText(ViewModel.Show.ArtistsTagline, TextView.BufferType.Normal);
					
					var channelName = ViewModel.Channel.Name;

					if (EViewModel.Event.Event.StartAt != null)
					{
						// StartAt is turned into epoch milliseconds for a Java Date, then
						// formatted using the device's 12/24-hour time setting.
						var time = new Date(EViewModel.Event.Event.StartAt.Value.ToUnixTimeMilliseconds());
						scheduledTime = DateFormat.GetTimeFormat(Activity).Format(time) ?? "";
					}

					string showNameText = Resources.GetString(Resource.String.upcoming_event_title_template, EViewModel.Event.Periodicity, scheduledTime, channelName);
					var showInfo = new SpannableStringBuilder(showNameText);
					// The channel name is found in the formatted text so only that part gets
					// coloured; e.g. in "Daily 9:00 on Jazz" the index is 14 and the span covers
					// 14 to 18.
					int channelIndex = showNameText.IndexOf(channelName, StringComparison.Ordinal);
					var colorSpan = new ForegroundColorSpan(Util.GetColor(Resource.Color.music_channel_start_text, Activity));
					showInfo.SetSpan(colorSpan, channelIndex, channelIndex + channelName.Length, SpanTypes.ExclusiveExclusive);

					ShowDetailTextView.SetText(showInfo, TextView.BufferType.Spannable);
					ShowDetailTextView.Visibility = ViewStates.Visible;
				}
				else
				{
					ShowDetailTextView.Visibility = ViewStates.Gone;
				}
			}
			else
			{
				ShowDetailTextView.Visibility = ViewStates.Gone;
			}

			UpdateShowDescription();
		}

		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// View model changes may be raised off the UI thread, so view updates are marshalled
			// onto it.
			Activity.RunOnUiThread(() =>
			{
				switch (e.PropertyName)
				{
					case "EventUriToShare":
						UpdateShareIntent();
						break;
					case "Event":
						UpdateShowData();
						UpdateShowDescription();
						break;
				}
			});
		}

		private void UpcomingEventOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these three event properties refresh the view; any other change is ignored.
			switch (e.PropertyName)
			{
				case "AiringNow":
				case "ReminderEnabled":
				case "NextAiring":
					UpdateShowData();
					break;
			}
		}
		#endregion
	}
}
