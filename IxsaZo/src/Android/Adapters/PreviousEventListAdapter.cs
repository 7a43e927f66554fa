/*
 * An ArrayAdapter that lists episodes, showing a play or pause icon, a title, a tagline, the aired
 * date and the duration in each row. Rows are recycled through a ViewHolder kept in the row's Tag,
 * so FindViewById runs only when a row is first inflated. The icon comes from isPlayingChecker at
 * bind time, so it reflects playback state only as of the last time the row was bound. A tap on
 * the row or on its play button raises EventClicked with that row's episode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxsaZo.Android.Fragments;
using IxsaZo.Annotations;
using IxsaZo.ViewModels;

using Android.Views;
using Android.Widget;

using Java.Lang;

namespace IxsaZo.Android.Adapters
{
    public class PreviousEventListAdapter : ArrayAdapter<ShowDetailViewModel.EpisodeInfo>
    {
        /// <summary>
        /// The owning fragment, used both for its Activity when calling the base constructor and
        /// for its Resources when formatting text.
        /// </summary>
        private readonly ContentFragment context;
        private readonly int             layoutId;
        private Func<ShowDetailViewModel.EpisodeInfo, bool> isPlayingChecker;

        /// <summary>
        /// Uses the default row layout; the items are copied into a new list by ToList.
        /// </summary>
        public PreviousEventListAdapter(ContentFragment context, IEnumerable<ShowDetailViewModel.EpisodeInfo> items,
                                        [NotNull] Func<ShowDetailViewModel.EpisodeInfo, bool> isPlayingChecker)
          : base(context.Activity, Resource.Layout.previous_event_list_item, items.ToList())
        {
            this.context = context;
            this.isPlayingChecker = isPlayingChecker;
            layoutId = Resource.Layout.previous_event_list_item;
        }

        /// <summary>
        /// Takes a custom row layout, which must contain the same view ids that GetView looks up.
        /// </summary>
        public PreviousEventListAdapter(ContentFragment context, int layoutId,
                                        IEnumerable<ShowDetailViewModel.EpisodeInfo> items,
                                        [NotNull] Func<ShowDetailViewModel.EpisodeInfo, bool> isPlayingChecker)
          : base(context.Activity, layoutId, items.ToList())
        {
            this.context = context;
            this.isPlayingChecker = isPlayingChecker;
            this.layoutId    = layoutId;
        }

        public event EventHandler<PreviousEventClickEventArgs> EventClicked;

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be stored in a view's Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public ImageButton PlayImageButton  { get; set; }
            public TextView    ShowTitleTextView { get; set; }
            public TextView    TagLineTextView  { get; set; }
            public TextView    AiredOnTextView  { get; set; }
            public TextView    DurationTextView { get; set; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var viewHolder     = (ViewHolder)null;
            var row            = convertView;
            var episodeInfo    = GetItem(position);

            if (row != null) {
                // A recycled row whose Tag is not a ViewHolder leaves the holder null and is
                // replaced by a freshly inflated row.
                viewHolder = row.Tag as ViewHolder;
            }

            // If this is a new row object then initialize the holder.
            if (viewHolder == null) {
                row = LayoutInflater.From(parent.Context).Inflate(layoutId, null);
                viewHolder = new ViewHolder {
                    PlayImageButton   = row.FindViewById<ImageButton>(Resource.Id.play_image_button),
                    ShowTitleTextView = row.FindViewById<TextView>(Resource.Id.show_title_text_view),
                    TagLineTextView   = row.FindViewById<TextView>(Resource.Id.tag_line_text_view),
                    AiredOnTextView   = row.FindViewById<TextView>(Resource.Id.aired_on_text_view),
                    DurationTextView  = row.FindViewById<TextView>(Resource.Id.duration_text_view)
                };
                row.Tag = viewHolder;
            }

            // Icon
            viewHolder.PlayImageButton.SetImageResource(isPlayingChecker(episodeInfo) ?
                                                                Resource.Drawable.ic_pause_button_small :
                                                                Resource.Drawable.ic_play_btn_small);

            // Primary text
            viewHolder.ShowTitleTextView.Text = episodeInfo.Title;

            // Tag line
            viewHolder.TagLineTextView.Text = episodeInfo.ArtistsTagline;

            // Secondary text
            viewHolder.AiredOnTextView.Text = context.Resources.GetString(Resource.String.aired_on,
                                                                          episodeInfo.DateAired);

            // Both strings are formatted even when the value is null; the Visibility lines below
            // hide those views in that case.
            viewHolder.DurationTextView.Text = context.Resources.GetString(Resource.String.duration,
                                                                           episodeInfo.Duration);

            // Example: an episode with no DateAired has its aired line removed from the layout
            // with Gone rather than showing blank text.
            viewHolder.AiredOnTextView.Visibility = episodeInfo.DateAired == null ?
                                                        ViewStates.Gone : ViewStates.Visible;
            viewHolder.DurationTextView.Visibility = episodeInfo.Duration == null ?
                                                         ViewStates.Gone : ViewStates.Visible;

            // Row & play button click handler
            var playClickListener = new PlayClickListener(this, episodeInfo);
            // A new listener is attached on each bind, so a recycled row reports the episode it
            // now shows, not the one it was first built for.
            row.SetOnClickListener(playClickListener);
            viewHolder.PlayImageButton.SetOnClickListener(playClickListener);

            return row;
        }

        public class PreviousEventClickEventArgs : EventArgs
        {
            public PreviousEventClickEventArgs(ShowDetailViewModel.EpisodeInfo episodeInfo)
            {
                EpisodeInfo = episodeInfo;
            }

            public ShowDetailViewModel.EpisodeInfo EpisodeInfo { get; private set; }
        }

        private class PlayClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ShowDetailViewModel.EpisodeInfo episodeInfo;
            private readonly PreviousEventListAdapter        adapter;

            public PlayClickListener(PreviousEventListAdapter adapter, ShowDetailViewModel.EpisodeInfo episodeInfo)
            {
                this.adapter     = adapter;
                this.episodeInfo = episodeInfo;
            }

            public void OnClick(View v)
            {
                // The adapter is passed as the sender, and nothing happens when no handler is
                // attached.
                adapter.EventClicked?.Invoke(adapter, new PreviousEventClickEventArgs(episodeInfo));
            }
        }
    }
}
