/*
 * Shows a list of shows in a RecyclerView and turns taps into .NET events. The adapter keeps no
 * per-show state. On every bind it asks the IShowInfoProxy whether the show is live, playing,
 * followed or has a reminder, and which action button to show. Each ViewHolder sends clicks from
 * its row and its buttons to the adapter's OnClick along with its last bound position. OnClick
 * picks the event from the tapped view's ID, and for the action button also from the proxy's
 * current ShownAction. Subclasses can change the layout, the lookup from position to show, and the
 * click arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Views;
using IxsaZo.Api;
using IxsaZo.Support;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace IxsaZo.Android.Adapters
{
    /// <summary>
    /// Rows of shows with a play or pause button while the show is live, and one action button
    /// picked by the proxy's ShownAction: a follow toggle, a reminder toggle or delete.
    /// </summary>
    public class ShowsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Queried again on every bind and click, so changes in the answers show up the next time
        /// rows are rebound.
        /// </summary>
        public interface IShowInfoProxy
        {
            ItemAction ShownAction { get; }
            bool IsLive(IxsaZoAPI.Show show);
            bool IsPlaying(IxsaZoAPI.Show show);
            bool IsEventReminderEnabled(IxsaZoAPI.Show show);
            bool IsFollowed(IxsaZoAPI.Show show);
        }

        /// <summary>
        /// Follow uses the dedicated follow button; Delete and ReminderToggle share ActionButton
        /// and differ only in icon and click event.
        /// </summary>
        public enum ItemAction
        {
            Follow,
            Delete,
            ReminderToggle
        }

        public class ShowClickEventArgs : EventArgs
        {
            public ShowClickEventArgs(IxsaZoAPI.Show show, int position, UpcomingEvent upcomingEvent = null)
            {
                Show = show;
                Position = position;
                UpcomingEvent = upcomingEvent;
            }

            public IxsaZoAPI.Show Show { get; }
            public int Position { get; }
            public UpcomingEvent UpcomingEvent { get; }
        }

        private readonly Context context;
        private readonly IShowInfoProxy infoProxy;
        private readonly bool showChannelNames;
        private readonly bool useLargeImage;

        public ShowsAdapter(Context context, IShowInfoProxy infoProxy, bool showChannelNames = true, bool useLargeImage = false)
        {
            this.context = context;
            this.infoProxy = infoProxy;
            this.showChannelNames = showChannelNames;
            this.useLargeImage = useLargeImage;
        }

        public event EventHandler<ShowClickEventArgs> ItemClick;
        public event EventHandler<ShowClickEventArgs> PlayClick;
        public event EventHandler<ShowClickEventArgs> PauseClick;
        public event EventHandler<ShowClickEventArgs> ReminderToggleClick;
        public event EventHandler<ShowClickEventArgs> DeleteClick;
        public event EventHandler<ShowClickEventArgs> FollowToggleClick;

        /// <summary>
        /// A null list is treated as empty: ItemCount is 0 and every position yields no show.
        /// </summary>
        public List<IxsaZoAPI.Show> Shows { get; set; }

        /// <summary>
        /// While false, taps on a row raise no ItemClick; the buttons still work.
        /// </summary>
        public bool Clickable { get; set; } = true;

        /// <summary>
        /// The inflated layout must contain every view ID that ViewHolder looks up.
        /// </summary>
        protected virtual int CellLayout => Resource.Layout.listitem_upcoming_event;

        public override int ItemCount => Shows?.Count ?? 0;

        /// <summary>
        /// Returns -1 when no show exists at the position.
        /// </summary>
        public override long GetItemId(int position) => GetShowAtPosition(position)?.Id ?? -1;

        /// <summary>
        /// The base arguments carry no UpcomingEvent; an override can supply one.
        /// </summary>
        protected virtual ShowClickEventArgs GetClickArgs(int position) => new ShowClickEventArgs(GetShowAtPosition(position), position);

        /// <summary>
        /// ElementAtOrDefault returns null for an out-of-range position instead of throwing.
        /// </summary>
        protected virtual IxsaZoAPI.Show GetShowAtPosition(int position) => Shows?.ElementAtOrDefault(position);

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView attaches the row itself.
            return new ViewHolder(this, LayoutInflater.From(context).Inflate(CellLayout, parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder)holder;
            var show = GetShowAtPosition(position);
            // Position is set before the null check, so a recycled holder never keeps a stale
            // position, even for a row with no show.
            viewHolder.Position = position;
            if (show == null) return;

            viewHolder.ShowTitle.Text = show.Name;
            viewHolder.ChannelName.Text = show.Channel?.Name;
            viewHolder.ChannelName.Visibility = showChannelNames ? ViewStates.Visible : ViewStates.Gone;

            var imageTemplate = useLargeImage ? show.PreferredBannerImageUrlTemplate : show.PreferredSquareImageUrlTemplate;
            if (imageTemplate != null)
            {
                // The size comes from the banner max-width dimension for both square and banner
                // templates, and the URI is scaled proportionally to it.
                var size = context.Resources.GetDimensionPixelSize(Resource.Dimension.show_banner_max_width);
                ProgressiveImageDownloader.Instance.QueueImageLoading(IxsaZoAPI.GetProportionallyScaledImageUri(imageTemplate, size).AbsoluteUri,
                    Com.Facebook.Imagepipeline.Common.Priority.Medium, viewHolder.ShowArt);
            }

            // Only a live show can be played; while it plays, pause replaces play.
            var live = infoProxy.IsLive(show);
            // Example: live and playing gives no play and a visible pause; live and not playing
            // gives the reverse; not live hides both, and IsPlaying is not even asked.
            var playing = live && infoProxy.IsPlaying(show);
            viewHolder.PlayButton.Visibility = live && !playing ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.PauseButton.Visibility = playing ? ViewStates.Visible : ViewStates.Gone;

            var action = infoProxy.ShownAction;
            viewHolder.FollowButton.Visibility = action == ItemAction.Follow ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.FollowButton.Checked = infoProxy.IsFollowed(show);
            // Example: with Delete, the follow button is hidden and ActionButton shows the delete
            // icon, unselected; with ReminderToggle it shows the reminder icon, selected when a
            // reminder is on.
            viewHolder.ActionButton.Visibility = action == ItemAction.Follow ? ViewStates.Gone : ViewStates.Visible;
            viewHolder.ActionButton.SetImageResource(action == ItemAction.Delete ? Resource.Drawable.Icon_Delete : Resource.Drawable.reminder_icon);
            viewHolder.ActionButton.Selected = action == ItemAction.ReminderToggle && infoProxy.IsEventReminderEnabled(show);
        }

        private void OnClick(View view, int position)
        {
            EventHandler<ShowClickEventArgs> handler;
            switch (view.Id)
            {
                case Resource.Id.playButton:
                    handler = PlayClick;
                    break;
                case Resource.Id.pauseButton:
                    handler = PauseClick;
                    break;
                case Resource.Id.followShowButton:
                    handler = FollowToggleClick;
                    break;
                case Resource.Id.showActionButton:
                    // ShownAction is read at click time, not when the row was bound.
                    handler = infoProxy.ShownAction == ItemAction.Delete ? DeleteClick : ReminderToggleClick;
                    break;
                default:
                    // Any other ID is the row itself; with Clickable false, no event is chosen.
                    handler = Clickable ? ItemClick : null;
                    break;
            }

            // Nothing is raised when the chosen event has no subscribers.
            handler?.Invoke(this, GetClickArgs(position));
        }

        /// <summary>
        /// One listener instance serves the row and all four buttons; the view ID tells OnClick
        /// which one was tapped.
        /// </summary>
        private class ViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
        {
            private readonly ShowsAdapter adapter;

            public ViewHolder(ShowsAdapter adapter, View itemView) : base(itemView)
            {
                this.adapter = adapter;
                ShowArt = itemView.FindViewById<FrescoProgressiveView>(Resource.Id.showArtImageView);
                ShowTitle = itemView.FindViewById<TextView>(Resource.Id.showTitleLabel);
                ChannelName = itemView.FindViewById<TextView>(Resource.Id.channelLabel);
                PlayButton = itemView.FindViewById<ImageButton>(Resource.Id.playButton);
                PauseButton = itemView.FindViewById<ImageButton>(Resource.Id.pauseButton);
                FollowButton = itemView.FindViewById<SmallFollowButton>(Resource.Id.followShowButton);
                ActionButton = itemView.FindViewById<ImageButton>(Resource.Id.showActionButton);

                foreach (var view in new[] { itemView, PlayButton, PauseButton, FollowButton, ActionButton })
                {
                    view.SetOnClickListener(this);
                }
            }

            /// <summary>
            /// Holders are recycled, so OnBindViewHolder rewrites this on every bind and clicks
            /// report the current row.
            /// </summary>
            public int Position { get; set; }
            public FrescoProgressiveView ShowArt { get; }
            public TextView ShowTitle { get; }
            public TextView ChannelName { get; }
            public ImageButton PlayButton { get; }
            public ImageButton PauseButton { get; }
            public SmallFollowButton FollowButton { get; }
            public ImageButton ActionButton { get; }

            public void OnClick(View v) => adapter.OnClick(v, Position);
        }
    }
}
