/*
 * Watches the app's upcoming events for one channel and drives up to three one-shot timers per
 * show: a request for show information, an interruption of the radio at the start time, and an
 * optional reminder 30 seconds before. Events are filtered to those on the channel that have not
 * yet ended and are ordered by start. The first one starting before a cutoff is picked.
 * ScheduleTimersForNextLiveShow records the channel and arms the timers. A change to the app's
 * UpcomingEvents property tears them down and rearms them for that channel. Timer callbacks
 * dispose their own timer before raising the public events on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Threading;

using IxsaZo.Annotations;
using NotNullAttribute = IxsaZo.Annotations.NotNullAttribute;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;

namespace IxsaZo.Playback
{
	public class ScheduledEventMonitor
	{
		private static readonly TimeSpan ScheduledEventReminderTime = TimeSpan.FromSeconds(30);
		/// <summary>
		/// Cutoff for what counts as upcoming: only events starting within this span of server time
		/// are picked, and within it the info is requested at once.
		/// </summary>
		private static readonly TimeSpan MaxTimeBeforeEventStartToFetchInfo = TimeSpan.FromMinutes(5);
		private const int MinSecondsBeforeEventStartToFetchInfo = 30;
		private readonly IxsaZoApplication app;
		private readonly Logger logger = LogManager.GetLogger("ScheduledEventMonitor");
		private readonly Random random = new Random();
		private readonly HashSet<long> seenShows = new HashSet<long>();
		/// <summary>
		/// Channel last armed by ScheduleTimersForNextLiveShow; rearming on property change and the
		/// interrupt and reminder callbacks read it.
		/// </summary>
		private Channel currentChannel;
		private Timer requestInfoTimer;
		private Timer interruptForShowTimer;
		private Timer eventReminderTimer;
		private List<Event> fakeList;

		public ScheduledEventMonitor(IxsaZoApplication app)
		{
			this.app = app;
			this.app.PropertyChanged += AppOnPropertyChanged;
		}

		public event EventHandler<long> RequestLiveShowInformation;
		public event EventHandler<EventMonitorArgs> InterruptRadioForLiveShow;
		public event EventHandler<EventMonitorArgs> LiveEventReminderFired;

		public bool IsShowLiveOnChannel(Channel channel)
		{
			// Started before server time is enough for "in progress", because UpcomingEvents
			// already drops events whose precise end has passed.
			var eventInProgress = GetEventInProgress(channel);
			return eventInProgress != null && !eventInProgress.Skipped;
		}

		public Event GetEventInProgress(Channel channel)
		{
			return GetEventOnChannelStartingBefore(channel, app.ServerTime);
		}

		public Event GetUpcomingEvent(Channel channel, long? eventId = null)
		{
			// The cutoff is now plus five minutes, so an event already running also qualifies and,
			// being earlier in start order, wins.
			return GetEventOnChannelStartingBefore(channel, app.ServerTime + MaxTimeBeforeEventStartToFetchInfo, eventId);
		}

		Event GetEventOnChannelStartingBefore(Channel channel, DateTimeOffset time, long? eventId = null)
		{
			if (app.UpcomingEvents == null) {
				return null;
			}
			var channelEvents = UpcomingEvents(channel);
			// With eventId set, only that id can match; otherwise the earliest-starting qualifying
			// event is returned, or null if none.
			return eventId != null
				? channelEvents.FirstOrDefault(ue => ue.StartAt < time && ue.Id == eventId.Value && !seenShows.Contains(ue.Id))
				: channelEvents.FirstOrDefault(ue => ue.StartAt < time && !seenShows.Contains(ue.Id));
		}

		public void UnscheduleTimersForLiveShow()
		{
			// Change with -1 stops each timer before disposal; nulling requestInfoTimer matters
			// because ScheduleTimersForNextLiveShow returns early while it is set.
			this.requestInfoTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
			this.requestInfoTimer?.Dispose();
			this.requestInfoTimer = null;
			this.interruptForShowTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
			this.interruptForShowTimer?.Dispose();
			this.interruptForShowTimer = null;
			this.eventReminderTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
			this.eventReminderTimer?.Dispose();
			this.eventReminderTimer = null;
		}

		public void BeganPlaybackForShow(long eventId)
		{
		}

		private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// A new event list invalidates the armed timers, so they are dropped and rebuilt
				// for the last scheduled channel, if any.
				case "UpcomingEvents":
					this.UnscheduleTimersForLiveShow();
					if (this.currentChannel != null) {
						this.ScheduleTimersForNextLiveShow(this.currentChannel);
					}
					break;
			}
		}

		public void Dispose()
		{
			this.app.PropertyChanged -= AppOnPropertyChanged;
			this.UnscheduleTimersForLiveShow();
		}

		List<Event> UpcomingEvents(Channel channel)
		{
			var events = app.UpcomingEvents;
			if (events == null) {
				return null;
			}
			// Keeps events with a start and a precise end that ends after server time and whose
			// show lists this channel; a show with no channel list matches nothing.
			return events
				.Where(e =>
				{
					return 
						e.StartAt != null &&
						e.PreciseEndAt != null &&
						e.PreciseEndAt > app.ServerTime;
				})
				.Where(e =>
				{
					var showHasChannel = e.Show.Channels ?? new List<Channel>();
					return showHasChannel.Any(showChannel => channel?.Id == showChannel.Id);
				})
				.OrderBy(e => e.StartAt)
				.ToList();
		}


		[SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
		public void ScheduleTimersForNextLiveShow(Channel channel)
		{
			// Only requestInfoTimer is checked, and it exists only while an info request is
			// deferred in the else branch below.
			if (this.requestInfoTimer != null) return;

			var upcomingEvent = GetUpcomingEvent(channel);
			if (upcomingEvent != null) {
				this.currentChannel = channel;
				var timeTillStart = upcomingEvent.StartAt - app.ServerTime;

				this.logger.Debug("Next event: {0} starting at {1}", upcomingEvent.Show.Title, upcomingEvent.StartAt);
				this.logger.Debug("Server Time: {0}", app.ServerTime);
				this.logger.Debug("Time until start: {0}", timeTillStart);

				// Within five minutes of the start, the info is requested at once.
				if (timeTillStart >= TimeSpan.Zero && timeTillStart <= MaxTimeBeforeEventStartToFetchInfo)
				{
					logger.Debug("Scheduling message requests");
					this.RequestLiveShowInformation?.Invoke(this, upcomingEvent.Id);
				}
				else
				{
					// The picked event starts under five minutes ahead, so this branch mostly sees
					// shows already running: started 2 minutes ago gives -2 - 5 - 0.5 = -7.5
					// minutes, clamped to zero, so the request fires at once.
					var timeUntilRequestPlayoutInfo = timeTillStart - MaxTimeBeforeEventStartToFetchInfo - TimeSpan.FromSeconds(MinSecondsBeforeEventStartToFetchInfo);
					this.logger.Debug("Scheduling request for show information for {0} in {1}", upcomingEvent.Show.Title, timeUntilRequestPlayoutInfo);
					if (timeUntilRequestPlayoutInfo < TimeSpan.Zero) timeUntilRequestPlayoutInfo = TimeSpan.Zero;
					// Each callback captures upcomingEvent as picked now, and clears its own timer
					// field first so rearming is possible.
					this.requestInfoTimer = new Timer(_ =>
					{
						this.requestInfoTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
						this.requestInfoTimer?.Dispose();
						this.requestInfoTimer = null;
						this.logger.Debug("Invoking RequestLiveShowInformation");
						this.RequestLiveShowInformation?.Invoke(this, upcomingEvent.Id);
					}, null, (int)timeUntilRequestPlayoutInfo.Value.TotalMilliseconds, Timeout.Infinite);
				}

				var timeUntilSwitchToShow = timeTillStart;
				if (timeUntilSwitchToShow < TimeSpan.Zero) timeUntilSwitchToShow = TimeSpan.Zero;
				this.logger.Debug("Scheduling switch to show {0} in {1}", upcomingEvent.Show.Title, timeUntilSwitchToShow);
				this.interruptForShowTimer = new Timer(_ =>
				{
					this.interruptForShowTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
					this.interruptForShowTimer?.Dispose();
					this.interruptForShowTimer = null;
					if (this.currentChannel == null) return;
					this.logger.Debug("Invoking InterruptRadioForLiveShow");
					// TimeToStart is 0 at the switch; afterwards scheduling is attempted again for
					// the channel passed to this call, which returns early if requestInfoTimer is
					// still pending.
					var payload = new EventMonitorArgs(upcomingEvent, 0, this.currentChannel);
					this.InterruptRadioForLiveShow?.Invoke(this, payload);
					BeganPlaybackForShow(upcomingEvent.Id);
					this.ScheduleTimersForNextLiveShow(channel);
				}, null, (int)timeUntilSwitchToShow.Value.TotalMilliseconds, Timeout.Infinite);

				long millisecondsToReminder = 0;
				TimeSpan? timeTillReminder = null;

				// The reminder is due 30 seconds before the start; if that moment has passed, the
				// delay stays 0 and the reminder fires at once.
				timeTillReminder = timeTillStart - ScheduledEventReminderTime;

				if (upcomingEvent.ShouldShowReminderNotification)
				{
					if (timeTillReminder > TimeSpan.Zero) millisecondsToReminder = (long) timeTillReminder.Value.TotalMilliseconds;

					this.logger.Debug("Scheduling reminder for {0} in {1}", upcomingEvent.Show.Title,
						TimeSpan.FromMilliseconds(millisecondsToReminder));

					this.eventReminderTimer = new Timer(_ =>
					{
						this.eventReminderTimer?.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
						this.eventReminderTimer?.Dispose();
						this.eventReminderTimer = null;
						if (this.currentChannel == null) return;
						// Fixed at scheduling as whole seconds of start minus reminder, e.g. 240 -
						// 210 = 30 for a start 4 minutes away; truncation toward zero can give 29
						// when the start is under 30 seconds away.
						var payload = new EventMonitorArgs(upcomingEvent,
							(int)timeTillStart.Value.TotalSeconds - (int) timeTillReminder.Value.TotalSeconds, this.currentChannel);
						this.LiveEventReminderFired?.Invoke(this, payload);
					}, null, (int) millisecondsToReminder, Timeout.Infinite);
				} 
				else
				{
					this.logger.Debug("Not scheduling reminder for {0}, show not flagged for reminders", upcomingEvent.Show.Title);
				}
			}
		}
	}

	/// <summary>
	/// Payload of the interrupt and reminder events, with the channel as read at fire time and
	/// TimeToStart in seconds.
	/// </summary>
	public class EventMonitorArgs : EventArgs
	{
		public EventMonitorArgs([NotNull]Event channelEvent, int timeInterval, [NotNull]Channel channel)
		{
			Event = channelEvent;
			TimeToStart = timeInterval;
			Channel = channel;
		}

		[NotNull]
		public Event Event { get; }

		public int TimeToStart { get; }

		[NotNull]
		public Channel Channel { get; }
	}
}
