/*
 * A RecyclerView adapter for the recently played tracks list, where each row shows artwork, title,
 * artist and playback length. Each row also has a menu button that raises OnTrackInfoClick with
 * that row's track. Artwork comes from the track's own URL scaled to the row height, or else from
 * DefaultTrackImageUrl. That default image is fetched into Picasso on a background task as soon as
 * it is set. A null Tracks list means zero rows, and the divider is hidden on the last row.
 */
using System;
using System.Collections.Generic;

using IxsaZo.Api;
using IxsaZo.Support;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Square.Picasso;

namespace IxsaZo.Android.Adapters
{
    public class RecentlyPlayedListAdapter : RecyclerView.Adapter
    {
        private string    defaultTrackImageUrl;
        private Context context;

        public RecentlyPlayedListAdapter(Context context)
        {
            // Holds the application context, which outlives any single activity and is the one
            // used by the background prefetch.
            this.context = context.ApplicationContext;
        }

        public List<IxsaZoAPI.TrackMetadata> Tracks { get; set; }

        public string DefaultTrackImageUrl {
            private get => defaultTrackImageUrl;
            set {
                if (defaultTrackImageUrl == value) { return; }
                defaultTrackImageUrl = value;
                if (defaultTrackImageUrl != null) {
                    // Picasso's synchronous Get must not run on the main thread, so it runs on a
                    // task; the bitmap is discarded and the call only loads the image ahead of
                    // use.
                    System.Threading.Tasks.Task.Run(() => {
                        var _ = Picasso.With(context).Load(defaultTrackImageUrl).Get();
                    });
                }
            }
        }

        public bool EveryTrackDisplayed { get; set; }

        public event Action<IxsaZoAPI.TrackMetadata> OnTrackInfoClick;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) 
        {
            return new ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recently_played_track_row, parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder)holder;
            // Rows map one to one onto Tracks, with no header offset.
            var item = Tracks[position];
            var context = viewHolder.ItemView.Context;

            // Bind row click for track info
            viewHolder.TrackMenuImageButton.SetOnClickListener(new MoreIconClickListener(item, this));

            var artUrl = item.DefaultImageUrlString;
            if (artUrl != null)
            {
                var itemHeight = viewHolder.ItemView.Resources.GetDimensionPixelSize(Resource.Dimension.recently_played_track_height);
                // The row height in pixels is the target size, so the requested image is scaled to
                // fit the row.
                var scaledUrl = IxsaZoAPI.GetProportionallyScaledImageUri(artUrl, itemHeight).ToString();
                Picasso.With(context).Load(scaledUrl).Into(viewHolder.TrackArtImageView);
            }
            else if (DefaultTrackImageUrl != null)
            {
                Picasso.With(context).Load(DefaultTrackImageUrl).Into(viewHolder.TrackArtImageView);
            }

            // Primary text
            viewHolder.TrackTitleLabel.Text = item.DisplayTitle;

            // Secondary text
            viewHolder.TrackArtistLabel.Text = context.GetString(Resource.String.artist, item.DisplayArtist);

            // Duration text
            viewHolder.TrackTimeTextView.Text = item.Length?.FormatAsPlaybackTime();

            // Example: with 5 tracks only position 4 hides its divider, so no line is drawn below
            // the final row.
            viewHolder.Divider.Visibility = position == ItemCount-1 ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Null Tracks yields 0, so the list shows nothing until Tracks is set.
        /// </summary>
        public override int ItemCount => Tracks?.Count ?? 0;
        
        
        class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageView TrackArtImageView { get; }
            public TextView  TrackTitleLabel   { get; }
            public TextView  TrackArtistLabel  { get; }
            public TextView  TrackTimeTextView { get; }
            public View TrackMenuImageButton  { get; }
            public View Divider;

            public ViewHolder(View itemView) : base(itemView)
            {
                TrackArtImageView   = itemView.FindViewById<ImageView>(Resource.Id.recently_played_artwork_image_view);
                TrackTitleLabel   = itemView.FindViewById<TextView>(Resource.Id.prev_track_name);
                TrackArtistLabel  = itemView.FindViewById<TextView>(Resource.Id.prev_track_artist_name);
                TrackTimeTextView = itemView.FindViewById<TextView>(Resource.Id.prev_track_time);
                Divider =  itemView.FindViewById(Resource.Id.cr_divider);
                TrackMenuImageButton = itemView.FindViewById<View>(Resource.Id.recently_played_track_menu_button);
            }
        }

        
        /// <summary>
        /// Captures one track per bind so the menu button reports the correct track even after its
        /// row is recycled.
        /// </summary>
        private class MoreIconClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly IxsaZoAPI.TrackMetadata trackMetadata;
            private readonly RecentlyPlayedListAdapter adapter;

            public MoreIconClickListener(IxsaZoAPI.TrackMetadata trackMetadata,
                RecentlyPlayedListAdapter adapter)
            {
                this.trackMetadata = trackMetadata;
                this.adapter = adapter;
            }

            public void OnClick(View v)
            {
                adapter.OnTrackInfoClick?.Invoke(trackMetadata);
            }
        }
    }
}
