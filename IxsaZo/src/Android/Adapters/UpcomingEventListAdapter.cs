/*
 * Binds a list of upcoming events to recycled list rows and raises separate events when a row, its
 * tune-in area or its reminder area is tapped. GetView inflates and wires a row only when the
 * recycled view carries no ViewHolder. It then fills the row from the event at that position and
 * stores that event in the holder, where the click handlers read it. Sub-views other than title,
 * tagline, time and reminder icon are null-checked, so layouts may omit them. Tapping the reminder
 * area flips the event's ReminderEnabled flag before RemindMeClicked fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

using Koush;

namespace IxsaZo.Android.Adapters
{
	public class UpcomingEventListAdapter : ArrayAdapter<UpcomingEvent>
	{
		readonly Context context;
		readonly List<UpcomingEvent> items;
		readonly int layoutId;
		readonly Logger logger = LogManager.GetLogger ("UpcomingEventListAdapter");

		/// <summary>
		/// Created on first use and then reused for every row: the inflater, the tune-in text and
		/// the banner width.
		/// </summary>
		LayoutInflater layoutInflater;
		SpannableString tuneInSpannable;
		int bannerWidth;

		/// <summary>
		/// Uses the default upcoming-events row layout; the other constructor lets a caller pass
		/// any layout, whose optional views may be absent.
		/// </summary>
		public UpcomingEventListAdapter (Context context, List<UpcomingEvent> items)
			: base (context, Resource.Layout.UpcomingEventsItemLayout, items)
		{
			this.context = context;
			this.items = items;
			layoutId = Resource.Layout.UpcomingEventsItemLayout;
		}

		public UpcomingEventListAdapter (Context context, int layoutId,
			List<UpcomingEvent> items)
			: base (context, layoutId, items)
		{
			this.context = context;
			this.layoutId = layoutId;
			this.items = items;
		}

		public event EventHandler<UpcomingEventClickEventArgs> EventClicked;
		public event EventHandler<UpcomingEventClickEventArgs> TuneInClicked;
		public event EventHandler<UpcomingEventClickEventArgs> RemindMeClicked;

		/// <summary>
		/// Built on first use and shared by every row: tune_in_now is formatted with the tune_in
		/// text, and the first match of that text is colored dark blue. If the match starts at
		/// index 4 and tune_in is 7 characters long, the span covers 4 to 11.
		/// </summary>
		SpannableString TuneInSpannable {
			get {
				if (tuneInSpannable != null) {
					return tuneInSpannable;
				}
				string tuneIn = context.Resources.GetString (Resource.String.tune_in);
				string full = context.Resources.GetString (Resource.String.tune_in_now,/* tune in button text */ tuneIn);
				int start = full.IndexOf (tuneIn, StringComparison.InvariantCultureIgnoreCase);
				int end = start + tuneIn.Length;

				tuneInSpannable = new SpannableString (full);
				tuneInSpannable.SetSpan (
					new ForegroundColorSpan (Util.GetColor (Resource.Color.app_dark_blue, context)),
					start, end, SpanTypes.ExclusiveExclusive
				);

				return tuneInSpannable;
			}
		}

		/// <summary>
		/// Returns the view for each item in the episode list.  The view is intentionally kept as
		/// light as possible by keeping all event data intact.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <param name="convertView">Convert view.</param>
		/// <param name="parent">Parent.</param>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			UpcomingEvent upcomingEvent = items [position];

			// A convertView is reused only when its Tag holds a ViewHolder; otherwise a fresh row
			// is inflated and wired.
			ViewHolder subViews = null;
			View view = convertView;
			if (view != null) {
				subViews = view.Tag as ViewHolder;
			}

			if (subViews == null) {
				layoutInflater = layoutInflater ?? LayoutInflater.From (context);

				view = layoutInflater.Inflate (layoutId, null);
				subViews = new ViewHolder {
					ShowTitleTextView = view.FindViewById<TextView> (Resource.Id.Schedule_TextView),
					TagLineTextView = view.FindViewById<TextView> (Resource.Id.Schedule_TagLine_TextView),
					ShowRecurrenceTextView = view.FindViewById<TextView> (Resource.Id.Schedule_Recurrence_TextView),
					ShowTimeTextView = view.FindViewById<TextView> (Resource.Id.Schedule_Time_TextView),
					ReminderIconLayout = view.FindViewById<ViewGroup> (Resource.Id.Schedule_ReminderIconLayout),
					ReminderIconGonnableLayout = view.FindViewById<ViewGroup> (Resource.Id.Schedule_ReminderIconGonnableLayout),
					ReminderIconImageView = view.FindViewById<ImageView> (Resource.Id.Schedule_ReminderImageView),
					ReminderLabelTextView = view.FindViewById<TextView> (Resource.Id.Schedule_Reminder_TextView),
					TuneInIconLayout = view.FindViewById<ViewGroup> (Resource.Id.Schedule_TuneInIconLayout),
					TuneInTextView = view.FindViewById<TextView> (Resource.Id.Schedule_TuneIn_TextView),
					ChannelNameTextView = view.FindViewById<TextView> (Resource.Id.Schedule_ChannelName_TextView),
					ShowArtImageView = view.FindViewById<ImageView> (Resource.Id.Schedule_ShowArt_ImageView)
				};

				// Handlers are attached once per inflated row and read subViews.UpcomingEvent when
				// clicked, so a recycled row reports the event it currently shows rather than the
				// one it was created for.
				view.Click += (sender, args) => {
					EventClicked?.Invoke (this, new UpcomingEventClickEventArgs (subViews.UpcomingEvent));
				};

				if (subViews.TuneInIconLayout != null) {
					subViews.TuneInIconLayout.Click += (sender, args) => {
						TuneInClicked?.Invoke (this, new UpcomingEventClickEventArgs (subViews.UpcomingEvent));
					};
				}

				ViewGroup reminderView = subViews.ReminderIconGonnableLayout ??
					subViews.ReminderIconLayout;
				if (reminderView != null) {
					// if no "gonnable" exists, fall back to the "real" version of the ui element
					reminderView.Click += (sender, args) => {
						// Icon and label are chosen from the state before the toggle, so they show
						// the new state: an enabled reminder gets the icon and label that GetView
						// uses for a disabled one. The flag is then flipped, and the event carries
						// the updated value.
						subViews.ReminderIconImageView.SetImageResource (
							subViews.UpcomingEvent.ReminderEnabled ?
								Resource.Drawable.reminder_icon_typeface :
								Resource.Drawable.reminder_icon
						);
						subViews.ReminderLabelTextView?.SetText (
							subViews.UpcomingEvent.ReminderEnabled ?
								Resource.String.remind :
								Resource.String.remind_me
						);
						subViews.UpcomingEvent.ReminderEnabled = !subViews.UpcomingEvent.ReminderEnabled;
						RemindMeClicked?.Invoke (this, new UpcomingEventClickEventArgs (subViews.UpcomingEvent));
					};
				}

				view.Tag = subViews;
			}

			// Set the data
			subViews.ShowTitleTextView.Text = upcomingEvent.Event.Show.Name;
			subViews.TagLineTextView.Text = upcomingEvent.Event.Show.ArtistsTagline;
			subViews.ShowTimeTextView.Text = upcomingEvent.TimeRange;
			// Enabled reminders show reminder_icon and disabled ones reminder_icon_typeface,
			// matching what the click handler sets after a toggle.
			subViews.ReminderIconImageView.SetImageResource (
				upcomingEvent.ReminderEnabled ?
					Resource.Drawable.reminder_icon :
					Resource.Drawable.reminder_icon_typeface
			);

			if (upcomingEvent.ReminderEnabled) {
				subViews.ReminderIconImageView.SetImageResource (Resource.Drawable.reminder_icon);
			}

			if (subViews.ShowRecurrenceTextView != null) {
				subViews.ShowRecurrenceTextView.Text = upcomingEvent.Periodicity;
			}

			// Only layouts with a tune-in text view replace the time with the tune-in text while
			// the event is airing now.
			if (subViews.TuneInTextView != null) {
				subViews.TuneInTextView.SetText (TuneInSpannable, TextView.BufferType.Spannable);
				subViews.ShowTimeTextView.Visibility = upcomingEvent.AiringNow ? ViewStates.Gone : ViewStates.Visible;
				subViews.TuneInTextView.Visibility = upcomingEvent.AiringNow ? ViewStates.Visible : ViewStates.Gone;
			}

			IxsaZoAPI.Show show = upcomingEvent.Event.Show;
			if (subViews.ChannelNameTextView != null) {
				// With no channels the warning is logged and the channel text view is not written.
				if (show.Channels == null || show.Channels.Count == 0) {
					logger.Warn ("Show \"{0}\" (id {1}) has no channels", show.Name, show.Id);
				}
				else {
					subViews.ChannelNameTextView.Text = show.Channels.First ().Name;
				}
			}

			subViews.ReminderLabelTextView?.SetText (
				upcomingEvent.ReminderEnabled
					? Resource.String.remind_me
					: Resource.String.remind
			);

			// While the event is airing, the tune-in area is shown and both reminder areas are
			// hidden; otherwise the reverse.
			if (subViews.TuneInIconLayout != null) {
				subViews.TuneInIconLayout.Visibility = upcomingEvent.AiringNow ? ViewStates.Visible : ViewStates.Gone;
			}

			if (subViews.ReminderIconLayout != null) {
				subViews.ReminderIconLayout.Visibility = upcomingEvent.AiringNow ? ViewStates.Gone : ViewStates.Visible;
			}

			if (subViews.ReminderIconGonnableLayout != null) {
				subViews.ReminderIconGonnableLayout.Visibility = upcomingEvent.AiringNow ? ViewStates.Gone : ViewStates.Visible;
			}

			if (subViews.ShowArtImageView != null) {
				// The banner URL is scaled to the cached pixel width of the image view.
				Uri uri = IxsaZoAPI.GetProportionallyScaledImageUri (upcomingEvent.PreferredBannerImageUrlTemplate, GetBannerWidth (subViews.ShowArtImageView));
				UrlImageViewHelper.SetUrlDrawable (subViews.ShowArtImageView, uri.AbsoluteUri);
			}

			// Set last so the click handlers wired above see this row's current event.
			subViews.UpcomingEvent = upcomingEvent;

			return view;
		}

		/// <summary>
		/// Multiplies the image view's layout width by the display density and caches the result;
		/// for example, width 160 at density 2.0 gives 320. A result of 0 is not cached, so it is
		/// recomputed on each call.
		/// </summary>
		int GetBannerWidth (View imageView)
		{
			if (bannerWidth != 0) {
				return bannerWidth;
			}
			ViewGroup.LayoutParams layoutParams = imageView.LayoutParameters;
			var scale = context.Resources.DisplayMetrics.Density;
			bannerWidth = (int)(layoutParams.Width * scale);
			return bannerWidth;
		}

		public class UpcomingEventClickEventArgs : EventArgs
		{
			public UpcomingEventClickEventArgs (UpcomingEvent upcomingEvent)
			{
				UpcomingEvent = upcomingEvent;
			}

			public UpcomingEvent UpcomingEvent { get; private set; }
		}

		/// <summary>
		/// Derives from Java.Lang.Object so it can be stored in View.Tag and travel with the
		/// recycled row.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{
			public TextView ShowTitleTextView { get; set; }
			public TextView TagLineTextView { get; set; }
			public TextView ShowRecurrenceTextView { get; set; }
			public TextView ShowTimeTextView { get; set; }
			public TextView TuneInTextView { get; set; }
			public ViewGroup ReminderIconLayout { get; set; }
			public ViewGroup ReminderIconGonnableLayout { get; set; }
			public ImageView ReminderIconImageView { get; set; }
			public TextView ReminderLabelTextView { get; set; }
			public ViewGroup TuneInIconLayout { get; set; }
			public TextView ChannelNameTextView { get; set; }
			public ImageView ShowArtImageView { get; set; }
			public UpcomingEvent UpcomingEvent { get; set; }
		}
	}
}
