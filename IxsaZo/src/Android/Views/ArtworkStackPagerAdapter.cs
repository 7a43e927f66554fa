/*
 * Pager adapter that turns a list of Tile items into ArtworkTileView pages, each showing track
 * artwork, a time-ago overlay and a now-playing indicator. InstantiateItem builds and adds a page,
 * shows a placeholder, then starts a Picasso load through ImageLoadingTarget, which swaps in the
 * artwork or puts the placeholder back on failure. Each page carries its position in Tag, and
 * GetCurrentView uses that to find the on-screen view for a position. Setting Tiles or
 * Placeholder, or calling Clear, makes the pager rebuild its pages, while UpdateVisiblePlaceholder
 * and UpdateNowPlaying patch pages already on screen.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content.Res;
using Android.Support.V4.View;
using Android.Views;
using IxsaZo.Android.Support;
using IxsaZo.Logging;
using Square.Picasso;

namespace IxsaZo.Android.Views
{
    public class ArtworkStackPagerAdapter : PagerAdapter
    {
        private readonly Context context;
        /// <summary>
        /// Optional bitmap shown while artwork loads; when null, pages fall back to the
        /// infobox_background drawable.
        /// </summary>
        private Bitmap placeholder;
        private readonly Logger logger = LogManager.GetLogger("ArtworkStackPagerAdapter");
        /// <summary>
        /// The Tiles setter replaces this reference rather than copying the list, so Clear empties
        /// whatever list is currently held, including one passed in by a caller.
        /// </summary>
        private List<Tile> tiles = new List<Tile>();

        public ArtworkStackPagerAdapter(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Raised with the page position when a page is tapped.
        /// </summary>
        public event Action<int> ItemClicked;

        public override int Count => tiles.Count;

        public List<Tile> Tiles
        {
            get => tiles;
            set
            {
                tiles = value;
                NotifyDataSetChanged();
            }
        }

        public Bitmap Placeholder
        {
            get => placeholder;
            set
            {
                placeholder = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Requested artwork size passed to GetSizedImageUri for each page.
        /// </summary>
        public int ArtSize { get; set; }

        /// <summary>
        /// Combined with each tile's own IsNowPlaying: a page shows as now playing only when both
        /// are true.
        /// </summary>
        public bool IsPlaybackInProgress { get; set; }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // InstantiateItem returns the page view itself as the key, so a view matches only its
            // own key.
            return view.Equals(@object);
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var item = tiles[position];

            logger.Debug($"Instantiate item for tile: {item.Track.TrackTitle}");

            // Tag holds the position so GetCurrentView and UpdateNowPlaying can map a child view
            // back to its tile.
            var view = new ArtworkTileView(container.Context)
            {
                Tag = position
            };

            // The lambda captures this page's position, so a tap reports the index the page was
            // created for.
            view.Click += (sender, args) => ItemClicked?.Invoke(position);

            view.IsNowPlaying = item.IsNowPlaying && IsPlaybackInProgress;
            view.ImageTileView.OverlayText = item.Time.FormatTimeAgo();

            container.AddView(view);

            // The same drawable is shown now and handed to the loading target, which puts it back
            // if the load fails.
            var placeholderToBitmap = placeholder != null
                ? new BitmapDrawable(container.Resources, placeholder)
                : ResourcesCompat.GetDrawable(container.Resources, Resource.Drawable.infobox_background, container.Context.Theme);

            view.ArtworkView.SetImageDrawable(placeholderToBitmap);
            view.IsImageLoaded = false;

            // When GetSizedImageUri returns null, no load is started and the page keeps its
            // placeholder.
            var url = item.Track.GetSizedImageUri(ArtSize)?.AbsoluteUri;

            if (url != null)
            {
                logger.Debug($"Loading image for tile: {url}");

                Picasso.With(container.Context)
                    .Load(url)
                    .Into(new ImageLoadingTarget(view, placeholderToBitmap));
            }
            else
            {
                view.IsImageLoaded = false;
            }

            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // The key is the view itself, so it is removed from the container directly.
            container.RemoveView((ArtworkTileView)@object);
        }

        public void Clear()
        {
            tiles.Clear();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Scans the pager's current children, skipping decor views, and returns the one whose Tag
        /// equals the position. It returns null when that page is not instantiated.
        /// </summary>
        public View GetCurrentView(ViewPager viewPager, int itemPosition)
        {
            for (var i = 0; i < viewPager.ChildCount; i++)
            {
                var child = viewPager.GetChildAt(i);

                if (!((ViewPager.LayoutParams)child.LayoutParameters).IsDecor && (int)child.Tag == itemPosition)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Only pages whose artwork has not loaded get the new placeholder, so pages already
        /// showing artwork keep it.
        /// </summary>
        public void UpdateVisiblePlaceholder(ViewPager viewPager)
        {
            for (var i = 0; i < viewPager.ChildCount; i++)
            {
                if (viewPager.GetChildAt(i) is ArtworkTileView item 
                    && !item.IsImageLoaded 
                    && !((ViewPager.LayoutParams)item.LayoutParameters).IsDecor)
                {
                    item.ArtworkView.SetImageBitmap(Placeholder);
                    item.ArtworkView.Invalidate();
                    item.ArtworkView.RequestLayout();
                }
            }
        }

        /// <summary>
        /// Only the last tile's page is refreshed, and only if it is currently a child of the
        /// pager.
        /// </summary>
        public void UpdateNowPlaying(ViewPager viewPager)
        {
            if (GetCurrentView(viewPager, Tiles.Count - 1) is ArtworkTileView view)
            {
                view.IsNowPlaying = Tiles[(int) view.Tag].IsNowPlaying && IsPlaybackInProgress;
            }
        }
    }
}
