/*
 * Shows a reorderable list of channels in a RecyclerView and turns row gestures into adapter
 * events instead of acting on them. Each new ViewHolder gets a delete-area click handler and a
 * drag-handle touch handler. OnBindViewHolder fills the row from Items and stores its position in
 * the delete area's tag for OnDeleteClick. It also attaches ChannelClickListener instances that
 * raise ChannelClicked for the row or, with Info set, for its info area. The owner handles
 * ChannelDeleteClicked and ChannelDragStarted and calls MoveItems during drags. ImageSize starts
 * at -1 and is set from a dimension when a holder is created, which turns on artwork loading in
 * binds.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Views.Animations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Android.Fragments;
using IxsaZo.Android.Support;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Views;
using Com.Facebook.Imagepipeline.Common;

namespace IxsaZo.Android.Adapters
{
    public class SortableChannelListAdapter : global::Android.Support.V7.Widget.RecyclerView.Adapter
    {
        public class ChannelClickEventArgs : EventArgs
        {
            public ChannelClickEventArgs(IxsaZoAPI.Channel channel, bool info)
            {
                Channel = channel;
                Info = info;
            }

            public IxsaZoAPI.Channel Channel { get; private set; }

            public bool Info { get; private set; }
        }

        /// <summary>
        /// Created anew for each bound row and target; OnLongClick returns false, so the long press
        /// is not consumed.
        /// </summary>
        private class ChannelClickListener : Java.Lang.Object, View.IOnClickListener, View.IOnLongClickListener
        {
            private readonly IxsaZoAPI.Channel channel;
            private readonly SortableChannelListAdapter adapter;
            private readonly bool forInfo;

            public ChannelClickListener(SortableChannelListAdapter adapter, IxsaZoAPI.Channel channel, bool forInfo = false)
            {
                this.channel = channel;
                this.adapter = adapter;
                this.forInfo = forInfo;
            }

            public void OnClick(View v)
            {
                adapter.OnChannelClick(new ChannelClickEventArgs(channel, forInfo));
            }

            public bool OnLongClick(View v)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the row views once per holder; a custom cell layout passed to the constructor
        /// must contain every id that binding uses, since those views are used without null checks.
        /// </summary>
        public class ViewHolder : global::Android.Support.V7.Widget.RecyclerView.ViewHolder
        {
            public ViewHolder(View itemView) : base(itemView)
            {
                DragHandle = itemView.FindViewById(Resource.Id.dragHandleImageView);
                ChannelArtImageView = itemView.FindViewById<FrescoProgressiveView>(Resource.Id.channelArtImageView);
                FavoriteStarImageView = itemView.FindViewById<ImageView>(Resource.Id.favoriteStarImageView);
                ChannelNameLabel = itemView.FindViewById<TextView>(Resource.Id.channelNameLabel);
                ChannelNowPlayingLabel = itemView.FindViewById<TextView>(Resource.Id.channelNowPlayingLabel);
                ChannelInfoRelativeLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.channelInfoRelativeLayout);
                DeleteAreaRelativeLayout = itemView.FindViewById<ViewGroup>(Resource.Id.deleteAreaRelativeLayout);
            }

            public View DragHandle { get; }

            public FrescoProgressiveView ChannelArtImageView { get; }

            public ImageView FavoriteStarImageView { get; }

            public TextView ChannelNameLabel { get; }

            public TextView ChannelNowPlayingLabel { get; }

            public RelativeLayout ChannelInfoRelativeLayout { get; }

            public ViewGroup DeleteAreaRelativeLayout { get; }
        }

        /// <summary>
        /// Carries the holder whose drag handle was pressed, so the owner can start dragging that
        /// row.
        /// </summary>
        public class ViewDragEventArgs : EventArgs
        {
            public ViewDragEventArgs(ViewHolder viewHolder)
            {
                ViewHolder = viewHolder;
            }

            public ViewHolder ViewHolder { get; }
        }

        /// <summary>
        /// Index is the position recorded when the clicked row was last bound.
        /// </summary>
        public class ItemRemoveEventArgs : EventArgs
        {
            public ItemRemoveEventArgs(int index)
            {
                Index = index;
            }

            public int Index { get; }
        }

        private readonly Application app;
        private readonly ContentFragment context;
        private readonly int cellLayout;
        private readonly bool respondToClick;
        private readonly bool indicateFavorites;

        /// <summary>
        /// Keeps the caller's list instance, so MoveItems reorders the caller's list; the fragment
        /// must already be attached, because its activity's Application is read here.
        /// </summary>
        public SortableChannelListAdapter(ContentFragment context, List<IxsaZoAPI.Channel> items, int cellLayout = Resource.Layout.SortableChannelListItem, bool indicateFavorites = true, bool respondToClick = true)
        {
            this.context = context;
            Items = items;
            this.indicateFavorites = indicateFavorites;
            this.cellLayout = cellLayout;
            this.respondToClick = respondToClick;

            app = (Application)context.Activity.Application;

            // -1 marks the size as unknown; OnBindViewHolder skips artwork, sizing and padding
            // until OnCreateViewHolder sets it.
            ImageSize = -1;
        }

        public event EventHandler<ChannelClickEventArgs> ChannelClicked;

        public event EventHandler<ItemRemoveEventArgs> ChannelDeleteClicked;

        public event EventHandler<ViewDragEventArgs> ChannelDragStarted;

        public int ImageSize { get; set; }

        /// <summary>
        /// Applied to all four sides of a row, and only when ImageSize is known.
        /// </summary>
        public int ImagePadding { get; set; }

        public List<IxsaZoAPI.Channel> Items { get; set; }

        public override int ItemCount { get { return Items.Count; } }

        public override global::Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Overwrites any ImageSize a caller has set, each time a holder is created.
            ImageSize = parent.Resources.GetDimensionPixelSize(Resource.Dimension.sortable_channel_art_size);

            // The cell is inflated with a null parent, so no parent turns its root's layout
            // attributes into layout parameters.
            var viewHolder = new ViewHolder(context.Activity.LayoutInflater.Inflate(cellLayout, null));
            viewHolder.DeleteAreaRelativeLayout.Click += OnDeleteClick;
            // Attached once per holder, at creation, so a recycled holder reports each drag once.
            viewHolder.DragHandle.Touch += (sender, args) =>
            {
                // Only the down event raises ChannelDragStarted, so the owner gets one event per
                // touch rather than one per move.
                if (args.Event.Action == MotionEventActions.Down)
                {
                    ChannelDragStarted?.Invoke(this, new ViewDragEventArgs(viewHolder));
                }
            };
            return viewHolder;
        }

        public override void OnBindViewHolder(global::Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            ViewHolder vh = (ViewHolder)holder;

            IxsaZoAPI.Channel channel = Items[position];

            if (ImageSize != -1)
            {
                // The art view's size is set and the parameters assigned back so the view lays out
                // again; with ImageSize 120 the art is 120 by 120 pixels.
                vh.ChannelArtImageView.LayoutParameters.Width = ImageSize;
                vh.ChannelArtImageView.LayoutParameters.Height = ImageSize;
                vh.ChannelArtImageView.LayoutParameters = vh.ChannelArtImageView.LayoutParameters;
                vh.ItemView.SetPadding(ImagePadding, ImagePadding, ImagePadding, ImagePadding);
                LoadChannelIcon(vh.ChannelArtImageView, channel, ImageSize);
            }

            if (indicateFavorites)
            {
                vh.FavoriteStarImageView.Visibility = app.App.ChannelIsFavorite(channel) ? ViewStates.Visible : ViewStates.Gone;
            }

            // The position lives on the view because OnDeleteClick, shared by every holder, reads
            // it back from the sender; it is rewritten on each bind, so a recycled row reports its
            // new position.
            vh.DeleteAreaRelativeLayout.SetTag(Resource.Id.tag_index, position);
            vh.ChannelNameLabel.Text = channel.Name;

            // respondToClick is fixed per adapter, so when it is false rows never get click
            // listeners.
            if (!respondToClick)
            {
                return;
            }

            // New listeners replace the earlier ones on every bind, so a recycled row reports the
            // channel it now shows.
            var listener = new ChannelClickListener(this, channel);
            vh.ItemView.SetOnClickListener(listener);

            var infoListener = new ChannelClickListener(this, channel, true);
            vh.ChannelInfoRelativeLayout.SetOnClickListener(infoListener);
            vh.ChannelInfoRelativeLayout.AddTouchFeedback(context.Activity);

            vh.ItemView.SetOnLongClickListener(listener);
        }

        /// <summary>
        /// Swaps the two entries rather than shifting the ones between them. It then notifies a
        /// change at both positions, each with the other position as payload, and a move from
        /// source to target. For example, [A,B,C] with 0 and 2 becomes [C,B,A].
        /// </summary>
        public void MoveItems(int sourcePosition, int targetPosition)
        {
            IxsaZoAPI.Channel tmp = Items[sourcePosition];
            Items[sourcePosition] = Items[targetPosition];
            Items[targetPosition] = tmp;

            NotifyItemChanged(sourcePosition, targetPosition);
            NotifyItemChanged(targetPosition, sourcePosition);
            NotifyItemMoved(sourcePosition, targetPosition);
        }

        private void LoadChannelIcon(FrescoProgressiveView view, IxsaZoAPI.Channel channel, int artSize)
        {
            // Prefers the label-less image and falls back to the default one; the URL is scaled to
            // artSize and queued at medium priority for the view.
            string artUrlString = (channel.LabelLessImageUrlString ?? channel.DefaultImageUrlString);
            string url = IxsaZoAPI.GetProportionallyScaledImageUri(artUrlString, artSize).ToString();

            ProgressiveImageDownloader.Instance.QueueImageLoading(url, Priority.Medium, view);
        }

        private void OnChannelClick(ChannelClickEventArgs e)
        {
            ChannelClicked?.Invoke(this, e);
        }

        private void OnDeleteClick(object sender, EventArgs eventArgs)
        {
            // Reads the position that OnBindViewHolder stored in the delete area's tag.
            int position = (int)((View)sender).GetTag(Resource.Id.tag_index);

            ChannelDeleteClicked?.Invoke(this, new ItemRemoveEventArgs(position));
        }
    }
}
