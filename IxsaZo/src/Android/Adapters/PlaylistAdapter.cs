/*
 * Feeds a RecyclerView a list of playlists, with optional header rows placed before them and an
 * optional loading row after them. Every adapter position is derived from HeaderTypes: the enabled
 * headers come first, in a fixed order, then one row per entry in Items, then the trailing loading
 * row. Clicks on the filter bar and on playlist cells go from the nested view holders back into
 * the adapter, which raises its public events. Callers toggle HasFilter, LoadingPrepend and
 * LoadingAppend through their setters, which notify the RecyclerView of single-row inserts and
 * removals. SpanSizeLookup and GridDecoration read the same header count so that grid layouts line
 * up with the adapter's positions.
 */
namespace IxsaZo.Android.Adapters
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.Runtime;
    using global::Android.Support.V7.Widget;
    using global::Android.Support.V7.Widget.Helper;
    using global::Android.Views;
    using global::Android.Widget;

    using IxsaZo.Android.ProgressiveImage;
    using IxsaZo.Android.Support;
    using IxsaZo.Android.Views;
    using IxsaZo.Annotations;
    using IxsaZo.Api;
    using IxsaZo.Logging;
    using IxsaZo.Support;

    using Com.Facebook.Imagepipeline.Common;

    using JavaObject = Java.Lang.Object;

    #endregion

    public class PlaylistAdapter : RecyclerView.Adapter, IInfiniteAdapter
    {
		/// <summary>
		/// When false, both view holder types ignore every click before it reaches any event.
		/// </summary>
		public bool Clickable { get; set; } = true;

        public event EventHandler FilterTagRemoveClick;
        public event EventHandler FilterTagChangeClick;
        public event EventHandler<PlaylistClickEventArgs> ItemClick;
        public event EventHandler<PlaylistClickEventArgs> PlayPauseClick;
        public event EventHandler<PlaylistClickEventArgs> DeleteClick;

		readonly IPlaylistInfoProxy infoProxy;
		/// <summary>
		/// Inflated once and reused, so every FilterViewHolder created later wraps this same View
		/// instance.
		/// </summary>
		View filterBarView;

        public View PremiumHeaderView { get; set; }
	    public View CustomHeaderView { get; set; }
        
        private string selectedTag;

	    private bool loadingPrepend;
	    private bool loadingAppend;

		private bool hasFilter;
        public bool HasFilter
        {
            get { return hasFilter; }
            set
            {
                if (value == hasFilter)
                    return;
                
                hasFilter = value;
                if (hasFilter)
                {
                    // The filter bar is always the first entry in HeaderTypes, so the insert goes
                    // to position 0, which is where GetItemViewType places the bar.
                    int position = 0;
                    NotifyItemInserted(position);
                }
                else
                {
                    NotifyItemRemoved(0);
                }
            }
        }
	    /// <summary>
	    /// Read on each HeaderTypes call, but changing it raises no notification, so the caller
	    /// must refresh the list itself.
	    /// </summary>
	    public bool ShowPremium { get; set; }
	    public bool IsGrid { get; set; }

	    public bool LoadingPrepend
	    {
	        private get { return loadingPrepend; }
	        set
	        {
	            if (loadingPrepend == value)
	                return;

	            if (value)
	            {
	                // The flag is set before the lookup so that HeaderTypes already contains the
	                // loading type and IndexOf returns its new slot. For example, with filter and
	                // premium headers it returns 2.
	                loadingPrepend = true;
	                var position = HeaderTypes.IndexOf(ItemViewTypeLoading);
	                NotifyItemInserted(position);
	            }
	            else
	            {
	                // The index is read before clearing the flag, because once the flag is cleared
	                // the loading type leaves HeaderTypes and IndexOf would return -1.
	                var position = HeaderTypes.IndexOf(ItemViewTypeLoading);
	                loadingPrepend = false;
                    NotifyItemRemoved(position);
	            }
	        }
	    }

        public bool LoadingAppend
        {
            private get { return loadingAppend; }
            set
            {
                if (loadingAppend == value)
                    return;
                
                if (value)
                {
                    // Setting the flag first makes ItemCount include the new row, so ItemCount - 1
                    // is its position. With 10 items and 2 headers, ItemCount becomes 13 and the
                    // insert goes to 12.
                    loadingAppend = true;
                    var position = ItemCount - 1;
                    NotifyItemInserted(position);
                }
                else
                {
                    // The position is taken while the row is still counted; after the flag is
                    // cleared, ItemCount - 1 would point at the last playlist instead.
                    var position = ItemCount - 1;
                    loadingAppend = false;
                    NotifyItemRemoved(position);
                }
            }
        }

        /// <summary>
        /// Must not be null, because ItemCount and GetItemForPosition index into it directly.
        /// </summary>
        public List<IxsaZoAPI.Playlist> Items { get; set; }

        public string SelectedTag
        {
            get { return this.selectedTag; }
            set
            {
                if (this.selectedTag == value)
                    return;

                this.selectedTag = value;

                // Only the filter bar shows the tag, so the list is rebound only when that bar is
                // present.
                if (HasFilter)
                    NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Counts headers, then playlists, then one extra row while LoadingAppend is true.
        /// </summary>
        public override int ItemCount => this.Items.Count + this.HeaderCount + (LoadingAppend ? 1 : 0);

        public int HeaderCount => HeaderTypes.Count;

        /// <summary>
        /// Builds a new list on each access, so header positions always follow the current flags.
        /// The order of the checks below is the order of the header rows on screen.
        /// </summary>
        private List<int> HeaderTypes
        {
            get
            {
                List<int> headerTypes = new List<int>();
                if (HasFilter)
                    headerTypes.Add(ItemViewTypeFilterBar);
                if (ShowPremium)
                    headerTypes.Add(ItemViewTypePremiumHeader);
                if (CustomHeaderView != null)
                    headerTypes.Add(ItemViewTypeCustom);
                if (LoadingPrepend)
                    headerTypes.Add(ItemViewTypeLoading);
                return headerTypes;
            }
        }

        public PlaylistAdapter(Context context, IPlaylistInfoProxy infoProxy, List<IxsaZoAPI.Playlist> items, string selectedTag = null)
        {
            this.context = context;
	        this.infoProxy = infoProxy;
            this.Items = items;
            // Goes through the property setter; with the default null it returns at once, because
            // the field already holds null.
            this.SelectedTag = selectedTag;
        }

        /// <summary>
        /// With a filter bar, a premium header, 5 playlists and LoadingAppend set, position 0 is
        /// the filter bar, 1 is the premium header, 2 to 6 are playlists and 7 is the loading row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var headerTypes = this.HeaderTypes;
            if (position < headerTypes.Count)
                return headerTypes[position];

            var itemsIndex = position - headerTypes.Count;
            if (itemsIndex < this.Items.Count)
                return ItemViewTypeItem;

            if (LoadingAppend)
                return ItemViewTypeLoading;

            // A position past every row is logged and then treated as a playlist row, not thrown.
            this.logger.Error("Requesting item view type that is out of range.");
            return ItemViewTypeItem;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
			var inflater = LayoutInflater.From(context);

			if (viewType == ItemViewTypeFilterBar)
			{
			    // Inflated only on first request; later requests wrap the cached view again.
			    if (filterBarView == null)
					filterBarView = inflater.Inflate(Resource.Layout.filterbar, parent, false);
				
			    // In a plain list with the premium header below it, the bar's bottom margin is
			    // removed. This relies on the inflated view having margin layout parameters.
			    if (ShowPremium && !IsGrid)
			    {
			        var lp = (ViewGroup.MarginLayoutParams)filterBarView.LayoutParameters;
			        lp.BottomMargin = 0;
			        filterBarView.LayoutParameters = lp;
			    }
                return new FilterViewHolder(this, filterBarView);
			}

	        // When the matching header view is null, this check fails and the request goes on to
	        // the later branches, ending with a playlist cell.
	        if ((viewType == ItemViewTypePremiumHeader && PremiumHeaderView != null)
	            || (viewType == ItemViewTypeCustom && CustomHeaderView != null))
	        {
	            var v = viewType == ItemViewTypePremiumHeader ? PremiumHeaderView : CustomHeaderView;
	            if (IsGrid)
	            {
	                var mlp = v.LayoutParameters as ViewGroup.MarginLayoutParams;
	                // Only the premium header gets the grid's horizontal margin on both sides; the
	                // custom header keeps its own layout parameters.
	                if (viewType == ItemViewTypePremiumHeader)
	                {
	                    var leftMargin = context.Resources.GetDimensionPixelSize(Resource.Dimension.gridlayout_horizontalMargin);
	                    mlp.LeftMargin = mlp.RightMargin = leftMargin;
	                    v.LayoutParameters = mlp;
	                }

	                return new CustomHeaderViewHolder(v);
	            }
	            return new CustomHeaderViewHolder(v);
	        }

	        if (viewType == ItemViewTypeLoading)
	        {
	            // Loading rows use a fresh view each time, unlike the filter bar.
	            var loadingView = inflater.Inflate(Resource.Layout.cell_loading, parent, false);
                loadingView.Visibility = ViewStates.Visible;
	            return new CustomHeaderViewHolder(loadingView);
	        }

            var itemView = LayoutInflater.From(context).Inflate(Resource.Layout.cell_playlist, parent, false);
            return new ItemViewHolder(this.context, this, itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The type is derived again from the position rather than from the holder, so the
            // checks below follow the current header flags.
            var itemViewType = GetItemViewType(position);
	        if (itemViewType == ItemViewTypeFilterBar)
	        {
	            var filterViewHolder = holder as FilterViewHolder;
                if (filterViewHolder == null)
                    return;

                filterViewHolder.SelectedTag = SelectedTag;
	            return;
	        }
            
            // Header and loading rows carry caller-supplied or static views, so there is nothing
            // to bind.
            if (itemViewType == ItemViewTypePremiumHeader || itemViewType == ItemViewTypeCustom || itemViewType == ItemViewTypeLoading)
			{
				return;
			}

			var playlist = GetItemForPosition(position);

			var itemViewHolder = holder as ItemViewHolder;
			if (itemViewHolder == null || playlist == null)
				return;

			itemViewHolder.Title = playlist.Name;
            // A playlist without a curator is shown with this fixed placeholder text in place of a
            // name.
            itemViewHolder.Curator = playlist.Curator?.Name ?? "[no curator]";
			itemViewHolder.Listens = playlist.PlayCount;
			itemViewHolder.SetLength(playlist.TrackCount, playlist.Duration);
            itemViewHolder.Tags = playlist.Tags?.Select(t => t.Name).ToArray();
            // Read from the proxy on every bind, so a change in the proxy appears as rows are
            // rebound.
            itemViewHolder.ShowDeleteAction = this.infoProxy.ShowDeleteAction;

            var artSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.playlist_artsize);
            // Requests art sized to the cell's dimension resource. A null URI leaves ArtUrl null.
            var artUrl = playlist.GetSizedImageUri(artSize, "default");
            itemViewHolder.ArtUrl = artUrl?.AbsoluteUri;
        }

        /// <summary>
        /// Converts an adapter position to a list index by removing the header rows. The position
        /// must fall within the playlist rows, or the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        IxsaZoAPI.Playlist GetItemForPosition(int position)
        {
            return Items[position - HeaderCount];
        }

        /// <summary>
        /// Maps a filter bar target to its event; both events are raised with null event arguments.
        /// </summary>
        void FilterBarClicked(FilterViewHolder.ClickTargets clickTarget)
        {
	        switch (clickTarget)
	        {
                case FilterViewHolder.ClickTargets.ChangeTag:
		            FilterTagChangeClick?.Invoke(this, null);
                    break;
                case FilterViewHolder.ClickTargets.RemoveTag:
		            FilterTagRemoveClick?.Invoke(this, null);
                    break;
	        }
        }

        /// <summary>
        /// Receives the holder's layout position, which includes header rows. The same adapter
        /// position, not the list index, is passed on in PlaylistClickEventArgs.
        /// </summary>
        void ItemClicked(int position, ItemViewHolder.ClickTargets target)
	    {
		    var playlist = GetItemForPosition(position);
		    if (playlist == null)
			    return;

		    // Any target without a case leaves the handler null, so nothing is raised.
		    EventHandler<PlaylistClickEventArgs> handler = null;
		    switch (target)
		    {
                case ItemViewHolder.ClickTargets.Item:
				    handler = ItemClick;
				    break;
                case ItemViewHolder.ClickTargets.PlayPauseButton:
			        handler = PlayPauseClick;
			        break;
                case ItemViewHolder.ClickTargets.DeleteButton:
                    handler = DeleteClick;
                    break;
            }
            handler?.Invoke(this, new PlaylistClickEventArgs(playlist, position));
	    }

        /// <summary>
        /// Holds the filter bar, which shows either the prompt to filter by tag or the selected tag
        /// with change and remove buttons.
        /// </summary>
        public class FilterViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
        {
            public enum ClickTargets
            {
                ChangeTag,
                RemoveTag
            }

            private readonly ViewGroup filterByTagContainer;
            private readonly ViewGroup selectedTagContainer;
	        private readonly TextView selectedTagLabel;
			private readonly ImageButton removeTagButton;
            private readonly Button changeTagButton;

            [CanBeNull]
            public string SelectedTag
            {
                set
                {
                    // A null tag shows the filter prompt and hides the selected tag row; any other
                    // value, including an empty string, shows that row with the value as its
                    // label.
                    var hasTag = value != null;
                    filterByTagContainer.Visibility = hasTag ? ViewStates.Gone : ViewStates.Visible;
                    selectedTagContainer.Visibility = hasTag ? ViewStates.Visible : ViewStates.Gone;
					selectedTagLabel.Text = hasTag ? value : string.Empty;
                }
            }

            readonly PlaylistAdapter adapter;

            public FilterViewHolder(PlaylistAdapter adapter, View itemView)
            : base(itemView)
            {
                this.adapter = adapter;
                filterByTagContainer = ItemView.FindViewById<ViewGroup>(Resource.Id.filterbar_filterbytag_container);
                selectedTagContainer = ItemView.FindViewById<ViewGroup>(Resource.Id.filterbar_selectedtag_container);
                selectedTagLabel = ItemView.FindViewById<TextView>(Resource.Id.filterbar_selectedtag_label);
                removeTagButton = ItemView.FindViewById<ImageButton>(Resource.Id.filterbar_selectedtag_removetag_button);
                changeTagButton = ItemView.FindViewById<Button>(Resource.Id.filterbar_selectedtag_changetag_button);

                filterByTagContainer.SetOnClickListener(this);
                changeTagButton.SetOnClickListener(this);
                removeTagButton.SetOnClickListener(this);
            }

            public void OnClick(View v)
            {
				if (!adapter.Clickable)
					return;
				
                // Tapping the prompt container or the change button has the same effect: both
                // request a tag change.
                if (v.Equals(filterByTagContainer) || v.Equals(changeTagButton))
                {
                    adapter.FilterBarClicked(ClickTargets.ChangeTag);
                    return;
                }
                if (v.Equals(removeTagButton))
                {
                    adapter.FilterBarClicked(ClickTargets.RemoveTag);
                }
            }
        }

        /// <summary>
        /// Wraps header and loading views that need no binding.
        /// </summary>
        public class CustomHeaderViewHolder : RecyclerView.ViewHolder
        {
            public CustomHeaderViewHolder(View itemView)
            : base(itemView)
            {
            }
        }

        /// <summary>
        /// Carries the clicked playlist and its adapter position, counted with header rows.
        /// </summary>
        public class PlaylistClickEventArgs : EventArgs
        {
            public PlaylistClickEventArgs(IxsaZoAPI.Playlist playlist, int position)
            {
                Playlist = playlist;
	            Position = position;
            }

	        public int Position { get; }
            public IxsaZoAPI.Playlist Playlist { get; }
        }

	    /// <summary>
	    /// Binds one playlist cell and reports taps on the cell, its art and its delete button back
	    /// to the adapter.
	    /// </summary>
	    public class ItemViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
        {
            public enum ClickTargets
            {
                Item,
                PlayPauseButton,
                DeleteButton
            }

            private readonly Context context;
            private readonly IxsaZo.Android.Views.FrescoProgressiveView artImageView;
            private readonly TextView titleLabel;
            private readonly TextView curatorLabel;
            private readonly TextView listenCountLabel;
            private readonly TextView lengthLabel;
            private readonly TextView tagsLabel;
			private readonly ImageView arrowImageView;
			private readonly ImageButton deleteButton;

			readonly PlaylistAdapter adapter;

            /// <summary>
            /// Routes a click to its target by the View instance that was tapped.
            /// </summary>
            readonly Dictionary<View, ClickTargets> clickTargetMap = new Dictionary<View, ClickTargets>();

			public ItemViewHolder(Context context, PlaylistAdapter adapter, View itemView)
			: base(itemView)
			{
			    this.context = context;
				this.adapter = adapter;
                artImageView = itemView.FindViewById<FrescoProgressiveView>(Resource.Id.cell_progressive_image_art);
				titleLabel = itemView.FindViewById<TextView>(Resource.Id.cell_playlist_title);
				curatorLabel = itemView.FindViewById<TextView>(Resource.Id.cell_playlist_curator);
				listenCountLabel = itemView.FindViewById<TextView>(Resource.Id.cell_playlist_listencount);
				lengthLabel = itemView.FindViewById<TextView>(Resource.Id.cell_playlist_duration);
				tagsLabel = itemView.FindViewById<TextView>(Resource.Id.cell_playlist_tags);
			    arrowImageView = itemView.FindViewById<ImageView>(Resource.Id.cell_playlist_arrow);
			    deleteButton = itemView.FindViewById<ImageButton>(Resource.Id.cell_playlist_delete_btn);

                clickTargetMap.Add(itemView, ClickTargets.Item);
                itemView.SetOnClickListener(this);

                clickTargetMap.Add(artImageView, ClickTargets.PlayPauseButton);
                artImageView.SetOnClickListener(this);

                // The delete button is looked up but may be absent from the layout, so it is
                // registered only when found.
                if (deleteButton != null)
                {
                    clickTargetMap.Add(deleteButton, ClickTargets.DeleteButton);
                    deleteButton.SetOnClickListener(this);
                }
            }

			public string ArtUrl
			{
				set
				{
					// The URL is handed to the shared progressive image downloader at medium
					// priority for this holder's art view.
					ProgressiveImageDownloader.Instance.LoadImage(value, Priority.Medium, this.artImageView, null, null);
				}
			}

            public string Title { set { this.titleLabel.Text = value; } }
			
            public string Curator
            {
                // The name is inserted into the author string resource rather than shown bare.
                set { this.curatorLabel.Text = this.context.Resources.GetString(Resource.String.author, value); }
            }

			public long Listens
            {
                // Formatted with the default Java number format, so digit grouping follows the
                // device locale.
                set { this.listenCountLabel.Text = Java.Text.NumberFormat.Instance.Format(value); }
            }

			public string[] Tags
            {
                set { this.tagsLabel.SetText(value.AsDotSeparatedSpannable(this.context, Resource.Color.AA_txtInactive), TextView.BufferType.Spannable); }
            }

            public bool ShowDeleteAction
            {
                set
                {
                    if (this.arrowImageView != null)
                        arrowImageView.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
                    if (this.deleteButton != null)
                        this.deleteButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                }
            }

            public void SetLength(int trackCount, TimeSpan duration)
			{
                var formattedTrackCount = Java.Text.NumberFormat.Instance.Format(trackCount);
				var formattedDuration   = duration.FormatAsLongDuration();
				// Track count and duration are inserted, in that order, into the playlist_duration
				// string resource.
				this.lengthLabel.Text   = this.context.Resources.GetString(Resource.String.playlist_duration, formattedTrackCount, formattedDuration);
			}

            public void OnClick(View v)
			{
				if (!adapter.Clickable)
					return;
				
                if (this.clickTargetMap.ContainsKey(v))
                {
                    // LayoutPosition counts header rows; the adapter removes them before it looks
                    // up the playlist.
                    this.adapter.ItemClicked(LayoutPosition, this.clickTargetMap[v]);
                }
			}
        }

        /// <summary>
        /// Makes headers and the trailing loading row span the whole grid width while each playlist
        /// takes one column.
        /// </summary>
        public class SpanSizeLookup : GridLayoutManager.SpanSizeLookup
        {
            readonly PlaylistAdapter adapter;

            public SpanSizeLookup(PlaylistAdapter adapter)
            {
                this.adapter = adapter;
            }

            public override int GetSpanSize(int position)
            {
                if (position < adapter.HeaderCount)
                    return NumColumns;

                // Reads the field directly; the trailing loading row exists only while that flag
                // is set, and it always sits at the last position.
                if (position == adapter.ItemCount - 1 && adapter.loadingAppend)
                    return NumColumns;
                    
                return 1;
            }
        }

        /// <summary>
        /// Adds a side margin to the outer edge of each playlist cell in the two-column grid.
        /// </summary>
        public class GridDecoration : RecyclerView.ItemDecoration
        {
            readonly int sideMargin = 0;

            public GridDecoration(int sideMargin)
            {
                this.sideMargin = sideMargin;
            }

            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent,
                                                RecyclerView.State state)
            {
                // A zero margin leaves the offsets untouched, so no decoration is applied.
                if (sideMargin == 0)
                    return;

                // Assumes that the RecyclerView's adapter is a PlaylistAdapter.
                var adapter = (PlaylistAdapter)parent.GetAdapter();

                var position = parent.GetChildAdapterPosition(view);

                outRect.Left = outRect.Right = outRect.Top = outRect.Bottom = 0;

                // Header rows get no offset. For later rows, an even playlist index gets a left
                // margin and an odd one a right margin: with one header, position 1 is index 0
                // (left) and position 2 is index 1 (right). The trailing loading row is also past
                // the headers, so it gets a margin by the same parity.
                if (position >= adapter.HeaderCount)
                {
                    var itemPosition = position - adapter.HeaderCount;
                    if (itemPosition % 2 == 0)
                        outRect.Left = sideMargin;
                    else if (itemPosition % 2 == 1)
                        outRect.Right = sideMargin;
                }
            }
        }

        /// <summary>
        /// Supplies per-list display settings that the adapter reads while binding cells.
        /// </summary>
        public interface IPlaylistInfoProxy
        {
            bool ShowDeleteAction { get; }

            bool IsPlaying(IxsaZoAPI.Playlist playlist);
        }

        /// <summary>
        /// The full span that SpanSizeLookup gives to header and loading rows; GridDecoration's
        /// even and odd split assumes the same two columns.
        /// </summary>
        public const int NumColumns = 2;
        /// <summary>
        /// View type ids returned by GetItemViewType and compared in OnCreateViewHolder and
        /// OnBindViewHolder; each must stay distinct.
        /// </summary>
        const int ItemViewTypeFilterBar = 0;
        const int ItemViewTypePremiumHeader = 1;
        const int ItemViewTypeCustom = 2;
        const int ItemViewTypeItem = 3;
        const int ItemViewTypeLoading = 4;

        readonly Logger logger = LogManager.GetLogger(nameof(PlaylistAdapter));
		readonly Context context;
	    
	}
}
