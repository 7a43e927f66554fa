/*
 * A RecyclerView adapter that shows playlists as grid cards below a variable stack of header rows:
 * a tag filter bar, a premium header, a custom header and a top loading spinner. An optional
 * loading spinner can also follow the cards. HeaderTypes is rebuilt on every access from
 * HasFilter, ShowPremium, CustomHeaderView and LoadingPrepend. ItemCount, GetItemViewType,
 * GetItemForPosition and SpanSizeLookup all derive positions from it, so adapter position minus
 * HeaderCount is the index into Items. Toggling HasFilter, LoadingPrepend or LoadingAppend sends
 * an insert or remove notice for that one row, while changing ShowPremium or CustomHeaderView
 * sends none. View holders pass clicks back to the adapter, which raises ItemClick, ItemLongClick,
 * FilterTagChangeClick or FilterTagRemoveClick.
 */
using System;
using System.Collections.Generic;

using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Java.Lang;
using Square.Picasso;

using TextView = Android.Widget.TextView;

namespace IxsaZo.Android.Adapters
{
    public class PlaylistGridAdapter : RecyclerView.Adapter, IInfiniteAdapter
    {
        /// <summary>
        /// View type ids; ItemViewTypeLoading serves both the top spinner among the headers and the
        /// trailing spinner after the cards.
        /// </summary>
        private const int ItemViewTypeFilterBar   = 0;
        private const int ItemViewTypePremiumHeader = 1;
        private const int ItemViewTypeCustom = 2;
        private const int ItemViewTypeItem = 3;
        private const int ItemViewTypeLoading = 4;

        private readonly Context                context;
        private readonly Logger                 logger = LogManager.GetLogger(nameof(PlaylistGridAdapter));

        /// <summary>
        /// Inflated once on the first filter-bar request and then reused by every FilterViewHolder
        /// created afterwards.
        /// </summary>
        private View filterBarView;
        private string selectedTag;
        private bool loadingPrepend;
        private bool loadingAppend;
        private bool hasFilter;

		public bool Clickable { get; set; } = true;
		
		public PlaylistGridAdapter(Context context, List<IxsaZoAPI.Playlist> items,
                                   string selectedTag = null)
        {
            this.context = context;
            Items = items;
            SelectedTag = selectedTag;
        }

        public event EventHandler FilterTagRemoveClick;
        public event EventHandler FilterTagChangeClick;
        public event EventHandler<PlaylistClickEventArgs> ItemClick;
        public event EventHandler<PlaylistClickEventArgs> ItemLongClick;

        public View PremiumHeaderView { get; set;  }
        public View CustomHeaderView { get; set; }

        public bool HasFilter {
            get => hasFilter;
            set {
                // Returning on an unchanged value keeps the adapter from sending a notice for a
                // row that did not appear or vanish.
                if (value == hasFilter) { return; }
                hasFilter = value;
                if (hasFilter) {
                    // The filter bar is always first in HeaderTypes, so insertion is at position 0.
                    NotifyItemInserted(0);
                } else {
                    // Removal is also at position 0 because the filter bar leads the header list
                    // whenever it is present.
                    NotifyItemRemoved(0);
                }
            }
        }

        public bool ShowPremium { get; set; }

        public bool LoadingPrepend {
            // The getter is private; outside this class the value only shows through HeaderTypes
            // and the row it adds.
            private get => loadingPrepend;
            set {
                if (loadingPrepend == value) { return; }
                if (value) {
                    loadingPrepend = true;
                    // The flag is set first so that IndexOf finds the spinner: with a filter bar
                    // and a custom header it sits at index 2.
                    NotifyItemInserted(HeaderTypes.IndexOf(ItemViewTypeLoading));
                } else {
                    // The position is taken before clearing the flag, because afterwards the
                    // spinner is gone from HeaderTypes and IndexOf would return -1.
                    var position = HeaderTypes.IndexOf(ItemViewTypeLoading);
                    loadingPrepend = false;
                    NotifyItemRemoved(position);
                }
            }
        }

        public bool LoadingAppend {
            private get => loadingAppend;
            set {
                if (loadingAppend == value) { return; }
                if (value) {
                    loadingAppend = true;
                    // With the flag already set, ItemCount includes the spinner, so ItemCount - 1
                    // is the new last row.
                    NotifyItemInserted(ItemCount - 1);
                } else {
                    // Taken before clearing, since ItemCount drops by one once loadingAppend is
                    // false.
                    var position = ItemCount - 1;
                    loadingAppend = false;
                    NotifyItemRemoved(position);
                }
            }
        }

        public List<IxsaZoAPI.Playlist> Items { get; set; }

        public string SelectedTag {
            get => selectedTag;
            set {
                if (selectedTag == value) { return; }
                selectedTag = value;
                // Only the filter bar shows the tag, so a rebind is needed just when it is
                // present; the rebind pushes the new tag into FilterViewHolder.
                if (HasFilter) {
                    NotifyDataSetChanged();
                }
            }
        }

        /// <summary>
        /// Example: 10 playlists, a filter bar and a top spinner give 2 headers, and with a
        /// trailing spinner the count is 10 + 2 + 1 = 13.
        /// </summary>
        public override int ItemCount => Items.Count + HeaderCount + (LoadingAppend ? 1 : 0);

        public int HeaderCount => HeaderTypes.Count;

        /// <summary>
        /// The order is fixed as filter bar, premium, custom, then loading, so the filter bar is at
        /// 0 whenever it is shown.
        /// </summary>
        List<int> HeaderTypes {
            get {
                var ret = new List<int>();
                if (HasFilter) {
                    ret.Add(ItemViewTypeFilterBar);
                }
                if (ShowPremium) {
                    ret.Add(ItemViewTypePremiumHeader);
                }
                if (CustomHeaderView != null) {
                    ret.Add(ItemViewTypeCustom);
                }
                if (LoadingPrepend) {
                    ret.Add(ItemViewTypeLoading);
                }
                return ret;
            }
        }
        
        public int ArtWidth { get; set; }

		/// <summary>
		/// Example: headers [filter, custom] with 5 items map position 1 to custom, positions 2 to
		/// 6 to items, and position 7 to the loading row when appending.
		/// </summary>
		public override int GetItemViewType(int position)
		{
            var headerTypes = HeaderTypes;
	        if (position < headerTypes.Count) {
		        return headerTypes[position];
	        }
	        if (position - headerTypes.Count < Items.Count) {
		        return ItemViewTypeItem;
	        }
	        if (LoadingAppend) {
		        return ItemViewTypeLoading;
	        }
            // A position past every row is logged and treated as a card instead of throwing.
            logger.Error("Requesting item view type that is out of range.");
            return ItemViewTypeItem;
        }

		/// <summary>
		/// Premium and custom headers wrap the views supplied by the caller rather than inflating
		/// new ones.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
            var inflater = LayoutInflater.From(context);
            if (viewType == ItemViewTypeFilterBar) {
                if (filterBarView == null) {
                    filterBarView = inflater.Inflate(Resource.Layout.filter_by_tag_view, parent, false);
                }
                return new FilterViewHolder(this, filterBarView);
            }
		    // If a premium or custom type is requested while its view is null, the check fails and
		    // the code falls through to creating a plain card holder.
		    if ((viewType == ItemViewTypePremiumHeader && PremiumHeaderView != null) ||
                (viewType == ItemViewTypeCustom && CustomHeaderView != null)) {
		        return new CustomHeaderViewHolder(viewType == ItemViewTypePremiumHeader ?
                                                      PremiumHeaderView : CustomHeaderView);
		    }
		    if (viewType == ItemViewTypeLoading) {
		        var lpView = inflater.Inflate(Resource.Layout.circular_progress, parent, false);
		        // The spinner layout is forced visible here, whatever visibility the layout
		        // declares.
		        lpView.Visibility = ViewStates.Visible;
		        return new CustomHeaderViewHolder(lpView);
		    }
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.channel_card, parent, false);
            return new ItemViewHolder(context, this, view);
        }

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) 
        {
            var viewType = GetItemViewType(position);
	        if (viewType == ItemViewTypeFilterBar) {
                var filterVh = holder as FilterViewHolder;
                if (filterVh == null) { return; }
                filterVh.SelectedTag = SelectedTag;
                return;
            }
	        // Header and spinner rows carry no per-position data, so there is nothing to bind.
	        if (viewType == ItemViewTypePremiumHeader || viewType == ItemViewTypeCustom || viewType == ItemViewTypeLoading) {
		        return;
	        }
	        var playlist = GetItemForPosition(position);
	        if (!(holder is ItemViewHolder itemVh) || playlist == null) {
	            return;
	        }
	        itemVh.Title = playlist.Name;
	        // Requests artwork sized to ArtWidth; a null URI leaves ArtUrl null.
	        var imageUri = playlist.GetSizedImageUri(ArtWidth, "default");
	        itemVh.ArtUrl = imageUri?.AbsoluteUri;
	    }

	    /// <summary>
	    /// Precondition: the position must be a card row, because a header position gives a
	    /// negative index and List indexing throws.
	    /// </summary>
	    IxsaZoAPI.Playlist GetItemForPosition(int position)
	    {
	        return Items[position - HeaderCount];
	    }

		/// <summary>
		/// Maps a filter-bar tap to its event; the event args are passed as null.
		/// </summary>
		void FilterBarClicked(FilterViewHolder.ClickTargets clickTarget)
		{
			switch (clickTarget) {
				case FilterViewHolder.ClickTargets.ChangeTag:
					FilterTagChangeClick?.Invoke(this, null);
					break;
				case FilterViewHolder.ClickTargets.RemoveTag:
					FilterTagRemoveClick?.Invoke(this, null);
					break;
			}
		}
        /// <summary>
        /// The position is the holder's LayoutPosition, so it already counts the header rows that
        /// GetItemForPosition subtracts.
        /// </summary>
        void ItemClicked(int position)
        {
            var playlist = GetItemForPosition(position);
            if (playlist == null) { return; }
            ItemClick?.Invoke(this, new PlaylistClickEventArgs(playlist, position));
        }

        void ItemLongClicked(int position)
        {
            var playlist = GetItemForPosition(position);
            if (playlist == null) { return; }
            ItemLongClick?.Invoke(this, new PlaylistClickEventArgs(playlist, position));
        }

        /// <summary>
        /// Shows either a "filter by tag" prompt or the chosen tag with remove and change buttons,
        /// and forwards taps to the adapter.
        /// </summary>
        public class FilterViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
        {
            readonly ViewGroup filterByTagContainer;
            readonly ViewGroup selectedTagContainer;

            readonly TextView            selectedTagLabel;
            readonly ImageButton         removeTagButton;
            readonly Button              changeTagButton;

            readonly PlaylistGridAdapter adapter;
            
            public FilterViewHolder(PlaylistGridAdapter adapter, View itemView): base(itemView)
            {
                this.adapter = adapter;

                filterByTagContainer  = ItemView.FindViewById<ViewGroup>(Resource.Id.filter_by_tag_container);
                selectedTagContainer  = ItemView.FindViewById<ViewGroup>(Resource.Id.selected_tag_container);
                selectedTagLabel      = ItemView.FindViewById<TextView>(Resource.Id.selected_tag_text);
                removeTagButton       = ItemView.FindViewById<ImageButton>(Resource.Id.remove_tag_button);
                changeTagButton       = ItemView.FindViewById<Button>(Resource.Id.change_tag_button);

                filterByTagContainer.SetOnClickListener(this);
                changeTagButton.SetOnClickListener(this);
                removeTagButton.SetOnClickListener(this);
            }
            
            [CanBeNull]
            public string SelectedTag {
                // Write-only: null shows the prompt container and hides the tag container, and a
                // non-null tag does the opposite and fills the label.
                set {
                    var tagValue = value;
                    var hasTag              = tagValue != null;
                    filterByTagContainer.Visibility = hasTag ? ViewStates.Gone : ViewStates.Visible;
                    selectedTagContainer.Visibility = hasTag ? ViewStates.Visible : ViewStates.Gone;
                    selectedTagLabel.Text           = hasTag ? tagValue : string.Empty;
                }
            }

		    public void OnClick(View v)
		    {
		        // Filter-bar taps are ignored while the adapter's Clickable is false.
		        if (!adapter.Clickable) { return; }
                // The prompt container and the change button both map to ChangeTag, so either one
                // opens tag selection.
                if (v.Equals(filterByTagContainer) || v.Equals(changeTagButton)) {
					adapter.FilterBarClicked(ClickTargets.ChangeTag);
				} else if (v.Equals(removeTagButton)) {
					adapter.FilterBarClicked(ClickTargets.RemoveTag);
				}
            }

			public enum ClickTargets
			{
				ChangeTag,
				RemoveTag,
			}
        }

        public class CustomHeaderViewHolder : RecyclerView.ViewHolder
        {
            public CustomHeaderViewHolder(View itemView): base(itemView) {
            }
        }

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

        public class ItemViewHolder : RecyclerView.ViewHolder, View.IOnClickListener, View.IOnLongClickListener
        {
            readonly PlaylistGridAdapter adapter;

            readonly ImageView artImageView;
            readonly TextView  titleLabel;

            public ItemViewHolder(Context context, PlaylistGridAdapter adapter, View itemView) : base(itemView)
            {
                this.adapter = adapter;

                artImageView = itemView.FindViewById<ImageView>(Resource.Id.channel_art_image_view);
                titleLabel   = itemView.FindViewById<TextView>(Resource.Id.channel_name_label);
                
                itemView.SetOnClickListener(this);
                itemView.SetOnLongClickListener(this);
            }

            /// <summary>
            /// Write-only; Picasso shows the placeholder drawable until the image at the URL loads
            /// into the card.
            /// </summary>
            public string ArtUrl {
                set {
                    Picasso.With(artImageView.Context).Load(value)
                           .Placeholder(Resource.Drawable.playlist_art_placeholder).Into(artImageView);
                }
            }

            public string Title {
                set => titleLabel.Text = value;
            }

            public void OnClick(View v)
            {
                if (!adapter.Clickable) { return; }
                // Short taps respect Clickable; the position is resolved to a playlist by the
                // adapter.
                adapter.ItemClicked(LayoutPosition);
            }
            
			public bool OnLongClick(View v)
			{
                adapter.ItemLongClicked(LayoutPosition);
                // Returning true marks the long press as consumed by this listener.
                return true;
			}
		}

        /// <summary>
        /// Makes header rows and the trailing spinner span the full grid width, while each card
        /// takes one column.
        /// </summary>
        public class SpanSizeLookup : GridLayoutManager.SpanSizeLookup
        {
            readonly PlaylistGridAdapter adapter;
            readonly int spanSize;

            public SpanSizeLookup(PlaylistGridAdapter adapter, int spanSize) {
                this.adapter = adapter;
                this.spanSize = spanSize;
            }

            public override int GetSpanSize(int position)
            {
                // Example with spanSize 3: every header position returns 3.
                if (position < adapter.HeaderCount) { return spanSize; }
                // The last row spans the width only while the trailing spinner is showing;
                // otherwise the last row is a card of width 1.
                if (position == adapter.ItemCount - 1 && adapter.loadingAppend) { return spanSize; }
                return 1;
            }
        }
    }
}
