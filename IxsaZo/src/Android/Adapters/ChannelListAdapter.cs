/*
 * Binds a list of channels to RecyclerView cells. When ShowPremium is set, a single header row
 * sits at position 0, and every later adapter position maps to Items[position - 1].
 * OnBindViewHolder fills each cell's artwork, favorite star, on-air label and now-playing text
 * from the channel and from an optional map of events airing per channel id. It also attaches
 * per-cell listeners that raise ChannelClicked and ChannelLongClicked. Grid sizing (ImageSize,
 * ImagePadding, SpanCount) and the info offset are read on each bind, and the ExpandNowPlayingInfo
 * setter forces a rebind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Fragments;
using IxsaZo.Api;
using IxsaZo.Support;
using Square.Picasso;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Android.Adapters
{
	public class ChannelListAdapter : RecyclerView.Adapter
	{
		public class ChannelClickEventArgs : EventArgs
		{
			public ChannelClickEventArgs(Channel channel, bool info)
			{
				Channel = channel;
				Info = info;
			}

			public Channel Channel { get; private set; }

			public bool Info { get; private set; }
		}

		/// <summary>
		/// Raised when a cell is tapped, carrying the channel captured at bind time; Info carries
		/// the listener's forInfo flag.
		/// </summary>
		public event EventHandler<ChannelClickEventArgs> ChannelClicked;

		public class ChannelLongClickEventArgs : EventArgs
		{
			public ChannelLongClickEventArgs(Channel channel, bool isLive)
			{
				Channel = channel;
				IsLive = isLive;
			}

			public Channel Channel { get; }

			/// <summary>
			/// True when the currently-airing map had an entry for the channel at the time the cell
			/// was bound.
			/// </summary>
			public bool IsLive { get; }

			/// <summary>
			/// The channel's index in the adapter's items.
			/// </summary>
			public int Position { get; set; }
		}

		/// <summary>
		/// Raised on long press. Position is filled with the channel's index in Items at press
		/// time, not the adapter position. It is therefore one lower than the adapter position
		/// while ShowPremium adds the header row, and -1 if the channel is no longer in Items.
		/// </summary>
		public event EventHandler<ChannelLongClickEventArgs> ChannelLongClicked;

		/// <summary>
		/// Holds the channel from the bind that created it, so a tap reports the channel the cell
		/// showed when it was last bound.
		/// </summary>
		private class ChannelClickListener : Java.Lang.Object, View.IOnClickListener
		{
			public ChannelClickListener(ChannelListAdapter adapter, Channel channel, bool forInfo=false)
			{
				this.channel = channel;
				this.adapter = adapter;
				this.forInfo = forInfo;
			}

			public void OnClick(View v)
			{
				adapter.OnChannelClick(new ChannelClickEventArgs(channel, forInfo));
			}

			private readonly Channel channel;
			private readonly ChannelListAdapter adapter;
			private readonly bool forInfo;
		}

		/// <summary>
		/// Caches the cell's child views once per inflated view so later binds reuse them; the
		/// IntPtr constructor lets the Xamarin runtime wrap an existing Java instance.
		/// </summary>
		private class ViewHolder : RecyclerView.ViewHolder
		{
			public ViewHolder(View itemView) : base(itemView)
			{
				// Locate and cache view references:
				ChannelCell = itemView.FindViewById(Resource.Id.channelCell)!;
				ChannelArtImageView = itemView.FindViewById<ImageView>(Resource.Id.channelCellImageView)!;
				FavoriteStarImageView = itemView.FindViewById<ImageView>(Resource.Id.favoriteStarImageView)!;
				ChannelCellImageOverlay = itemView.FindViewById(Resource.Id.channelCellImageOverlay)!;
				ChannelName = itemView.FindViewById<TextView>(Resource.Id.channelCellName)!;
				ChannelInfoHolder = itemView.FindViewById(Resource.Id.channelInfoHolder)!;
				TrackInfoHolder = itemView.FindViewById(Resource.Id.trackInfoHolder)!;
				ChannelCellGradient = itemView.FindViewById(Resource.Id.channelCellGradient)!;
				TrackAuthor = itemView.FindViewById<TextView>(Resource.Id.channelCellTrackArtist);
				TrackAuthorOverlay = itemView.FindViewById(Resource.Id.channelCellTrackArtistOverlay);
				TrackTitle = itemView.FindViewById<TextView>(Resource.Id.channelCellTrackTitle);
				TrackTitleOverlay = itemView.FindViewById(Resource.Id.channelCellTrackTitleOverlay);
				OnAirLabel = itemView.FindViewById<TextView>(Resource.Id.onAirLabel);
			}

			public ViewHolder(IntPtr a, JniHandleOwnership b) : base(a, b)
			{
			}

			public View ChannelCell { get; }
			public ImageView ChannelArtImageView { get; }
			public ImageView FavoriteStarImageView { get; }
			public View ChannelCellImageOverlay { get; }
			public TextView ChannelName { get; }
			public View ChannelInfoHolder { get; }
			public View TrackInfoHolder { get; }
			public View ChannelCellGradient { get; }
			public TextView TrackAuthor { get; }
			public View TrackAuthorOverlay { get; }
			public TextView TrackTitle { get; }
			public View TrackTitleOverlay { get; }
			public TextView OnAirLabel { get;  }
		}

		private class CellOnLongClickListener : Java.Lang.Object, View.IOnLongClickListener
		{
			public CellOnLongClickListener(ChannelListAdapter adapter, Channel channel, bool isLive)
			{
				this.adapter = adapter;
				this.channel = channel;
				this.isLive = isLive;
			}

			public bool OnLongClick(View v)
			{
				// Returning true consumes the long press, so Android does not also treat it as a
				// click.
				adapter.OnChannelLongClick(new ChannelLongClickEventArgs(channel, isLive) { Position = adapter.Items.IndexOf(channel) });
				return true;
			}

			private readonly ChannelListAdapter adapter;
			private readonly Channel channel;
			private readonly bool isLive;
		}

		private const int ItemViewTypeHeader = 0;
		private const int ItemViewTypeItem = 1;

		/// <summary>
		/// Fraction of the channel-info offset applied to the track-info block, e.g. an offset of
		/// 40 px moves the track info by 12 px.
		/// </summary>
		private const float TrackInfoTranslationAdditionalCoefficient = 0.3f;

		private readonly Application app;
		private readonly ContentFragment context;
		private readonly bool respondToClick;
		private readonly bool indicateFavorites;
		private readonly Dictionary<long, UpcomingEvent> currentlyAiringOnChannels;

		private readonly int targetTrackInfoTranslationY;
		/// <summary>
		/// Offset applied to both info blocks on every bind. It starts at 0 (expanded) until
		/// ExpandNowPlayingInfo is set, and after that it is either 0 or
		/// targetTrackInfoTranslationY.
		/// </summary>
		private int trackInfoTranslationY;

		private readonly Logging.Logger logger = Logging.LogManager.GetLogger("ChannelListAdapter");

		/// <summary>
		/// headerView is used only for the header view type, which appears only while ShowPremium
		/// is true; a null airing map means no channel is shown as live.
		/// </summary>
		public ChannelListAdapter(ContentFragment context, List<Channel> items, View? headerView = null, Dictionary<long, UpcomingEvent>? currentlyAiringOnChannels = null, bool indicateFavorites = true, bool respondToClick = true)
		{
			this.context = context;
			Items = items;
			this.currentlyAiringOnChannels = currentlyAiringOnChannels;
			this.indicateFavorites = indicateFavorites;
			HeaderView = headerView;
			this.respondToClick = respondToClick;
			app = (Application)context.Activity.Application;
			ImageSize = -1; // None

			targetTrackInfoTranslationY = context.Resources.GetDimensionPixelSize(Resource.Dimen.channelCellInfoTranslationY);
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java instance; fields set by the other
		/// constructor keep their defaults here.
		/// </summary>
		public ChannelListAdapter(IntPtr a, JniHandleOwnership b) : base(a, b)
		{
			ImageSize = -1;
		}

		public List<Channel> Items { get; set; }

		public View HeaderView { get; set; }

		public int ImageSize { get; set; }

		public int ImagePadding { get; set; }

		public bool ShowPremium { get; set; }

		public int SpanCount { get; set; }

		/// <summary>
		/// true removes the info offset and false restores the offset from the dimension resource;
		/// NotifyDataSetChanged rebinds the cells so the new offset is applied.
		/// </summary>
		public bool ExpandNowPlayingInfo
		{
			set
			{
				trackInfoTranslationY = value ? 0 : targetTrackInfoTranslationY;
				NotifyDataSetChanged();
			}
		}

		public override int ItemCount
		{
			get
			{
				// Adds one slot for the header row when ShowPremium is set; a null Items counts as
				// zero channels.
				return (Items?.Count() ?? 0) + (ShowPremium ? 1 : 0);
			}
		}

		public bool GetShowFavorites()
		{
			return indicateFavorites;
		}

		public bool IsHeader(int position)
		{
			// Only position 0 can be the header, and only while ShowPremium is true; whether
			// HeaderView is set does not matter here.
			return ShowPremium && position == 0;
		}

		public bool ListIsEmpty()
		{
			if (Items == null)
				return true;

			return Items.Count == 0;
		}

		public override long GetItemId(int position)
		{
			// The header row gets the fixed id 0.
			if (IsHeader(position))
				return 0;

			// Shifts past the header slot, e.g. with ShowPremium adapter position 3 reads
			// Items[2].
			var p = position;
			if (ShowPremium)
				--p;

			return Items[p].Id;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// A header view type with no HeaderView falls through and gets a normal channel cell.
			if (viewType == ItemViewTypeHeader && HeaderView != null)
				return new ViewHolder(HeaderView);

			var itemView = LayoutInflater.From(context.Activity).Inflate(Resource.Layout.channelCell, parent, false)!;
			return new ViewHolder(itemView);
		}

		/// <summary>
		/// Holders currently attached to the window, added in OnViewAttachedToWindow and removed in
		/// OnViewDetachedFromWindow.
		/// </summary>
		private readonly IList<ViewHolder> visibleViews = new List<ViewHolder>();

		/// <summary>
		/// Populate an existing ViewHolder instance with data. This method
		/// is invoked by the layout manager.
		/// </summary>
		/// <param name="holder">An existing ViewHolder instance.</param>
		/// <param name="position">The data position to bind to the view holder.</param>
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (IsHeader(position))
			{
				// Swaps in the current HeaderView if the holder was created around a different
				// view.
				if(holder.ItemView != HeaderView)
				{
					holder.ItemView = HeaderView;
				}

				return;
			}

			var viewHolder = holder as ViewHolder;
			// Holders of any other type are left untouched.
			if (viewHolder == null) return;

			var p = position;
			if (ShowPremium)
				--p;

			var channel = Items[p];

			// With ImageSize at -1, the layout's own image sizes and cell margins are kept.
			if (ImageSize != -1)
			{
                viewHolder.ChannelArtImageView.LayoutParameters.Width = ImageSize;
                viewHolder.ChannelArtImageView.LayoutParameters.Height = ImageSize;
                // Reassigning the same LayoutParams object makes the view request a new layout, so
                // the changed size takes effect.
                viewHolder.ChannelArtImageView.LayoutParameters = viewHolder.ChannelArtImageView.LayoutParameters;


                viewHolder.ChannelCellImageOverlay.LayoutParameters.Width = ImageSize;
                viewHolder.ChannelCellImageOverlay.LayoutParameters.Height = ImageSize;
                viewHolder.ChannelCellImageOverlay.LayoutParameters = viewHolder.ChannelCellImageOverlay.LayoutParameters;

				// SpanCount must be positive here or the modulo throws. spanIndex is the grid
				// column, counting Items indices row by row.
				var spanIndex = p % SpanCount;

                logger.Debug($"Name: {channel.Name}. Span Index: {spanIndex}. Image Padding: {ImagePadding}.");

				if (viewHolder.ChannelCell.LayoutParameters is ViewGroup.MarginLayoutParams marginLayoutParams)
				{
					// Outer edges get double padding so that gutters between cells match edge
					// spacing. With SpanCount 3 and ImagePadding 4, Items[0] gets top 8, left 8
					// and right 4. Items[5] (column 2, second row) gets top 4, left 4 and right 8.
					marginLayoutParams.TopMargin = ImagePadding * (p < SpanCount ? 2 : 1);
					marginLayoutParams.LeftMargin = ImagePadding * (spanIndex == 0 ? 2 : 1);
					marginLayoutParams.RightMargin = ImagePadding * (spanIndex == SpanCount - 1? 2 : 1);
					viewHolder.ChannelCell.LayoutParameters = marginLayoutParams;
				}
			}

            // Width comes from the layout parameters, which equals ImageSize when one was set, and
            // is passed to GetProportionallyScaledImageUri for the artwork request.
            int artSize = viewHolder.ChannelArtImageView.LayoutParameters.Width;

            // Label-less artwork takes precedence over default artwork; if the channel has
            // neither, no image load is started.
            if (channel.HasLabelLessArtwork || channel.HasDefaultArtwork)
            {
                var uri = (channel.HasLabelLessArtwork ? channel.LabelLessImageUrlString : channel.DefaultImageUrlString)
                    .GetProportionallyScaledImageUri(artSize)
                    .ToString();

                Picasso.With(viewHolder.ChannelArtImageView.Context)
                    .Load(uri)
                    .Into(viewHolder.ChannelArtImageView);
            }

			viewHolder.FavoriteStarImageView.Visibility = indicateFavorites && app.App.ChannelIsFavorite(channel)
				? ViewStates.Visible
				: ViewStates.Gone;

			// Non-null only when the airing map has an entry for this channel id. It drives the
			// on-air label, the now-playing text and the long-press IsLive flag.
			var currentUpcomingEvent = GetEventLiveOnChannel(channel.Id);
			viewHolder.OnAirLabel.Visibility = currentUpcomingEvent == null ? ViewStates.Gone : ViewStates.Visible;

			viewHolder.ChannelName.Text = channel.Name;
			viewHolder.ChannelName.SetTextColor(ContextCompat.GetColorStateList(viewHolder.ItemView.Context, Resource.Color.channels_text_color_enabled));

			// Reset first because holders are recycled and may still show another channel's track
			// text or overlays.
			viewHolder.TrackAuthorOverlay.Visibility = ViewStates.Gone;
			viewHolder.TrackTitleOverlay.Visibility = ViewStates.Gone;
			viewHolder.TrackAuthor.Text = null;
			viewHolder.TrackTitle.Text = null;

			// Priority order: a live event with a now-playing label shows its artists and show
			// name. Otherwise the channel's current track is shown. Otherwise the placeholder
			// overlays are shown with empty text.
			if(currentUpcomingEvent?.NowPlayingLabel != null)
			{
				viewHolder.TrackAuthor.Text = currentUpcomingEvent.Artists;
				viewHolder.TrackTitle.Text = currentUpcomingEvent.Event.Show?.Name;
			}
			else if (channel.CurrentTrack?.Track?.TrackTitle != null)
			{
				viewHolder.TrackAuthor.Text = channel.CurrentTrack.Track.DisplayArtist;
				viewHolder.TrackTitle.Text = channel.CurrentTrack.Track.DisplayTitle;
			}
			else
			{
				viewHolder.TrackAuthorOverlay.Visibility = ViewStates.Visible;
				viewHolder.TrackTitleOverlay.Visibility = ViewStates.Visible;
			}

			viewHolder.ChannelInfoHolder.TranslationY = trackInfoTranslationY;
			viewHolder.TrackInfoHolder.TranslationY = trackInfoTranslationY * TrackInfoTranslationAdditionalCoefficient;
			
			// With click response disabled, no listeners are attached during this bind.
			if(!respondToClick)
				return;

			// New listeners replace those from the recycled view's previous bind, so they hold the
			// channel that was just bound.
			viewHolder.ItemView.SetOnClickListener(new ChannelClickListener(this, channel));
			viewHolder.ItemView.SetOnLongClickListener(new CellOnLongClickListener(this, channel, isLive: currentUpcomingEvent != null));
		}

		public override void OnViewAttachedToWindow(Java.Lang.Object holder)
		{
			base.OnViewAttachedToWindow(holder);

			var viewHolder = holder as ViewHolder;
			// Header holders are also of type ViewHolder, so they are tracked here too.
			visibleViews.Add(viewHolder);
		}
		public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
		{
			base.OnViewDetachedFromWindow(holder);

			var viewHolder = holder as ViewHolder;
			visibleViews.Remove(viewHolder);
		}

		public override int GetItemViewType(int position)
		{
			return IsHeader(position) ? ItemViewTypeHeader : ItemViewTypeItem;
		}

		/// <summary>
		/// Returns null when no map was given or the channel id has no entry in it.
		/// </summary>
		private UpcomingEvent GetEventLiveOnChannel(long channelId)
		{
			UpcomingEvent eventCurrentlyAiring = null;
			if(currentlyAiringOnChannels?.TryGetValue(channelId, out eventCurrentlyAiring) == true)
			{
				return eventCurrentlyAiring;
			}

			return null;
		}

		private void OnChannelClick(ChannelClickEventArgs e)
		{
			ChannelClicked?.Invoke(this, e);
		}

		private void OnChannelLongClick(ChannelLongClickEventArgs e)
		{
			ChannelLongClicked?.Invoke(this, e);
		}
	}
}
