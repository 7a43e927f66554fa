/*
 * Compound view that shows tracks as a horizontally swiped stack of square artwork tiles. It adds
 * a separate floating tile for the last track and a placeholder image that is shown when there are
 * no tiles. Setup inflates the layout, finds the floating tile, the placeholder image and the
 * ArtworkStackViewPager, and attaches an ArtworkStackPagerAdapter; SetTiles later replaces that
 * adapter and carries its size, placeholder and playback settings over. While scrolling, the view
 * scales pages near the centre and shows or hides the floating tile, and selecting a page raises
 * TrackSelected. OnLayout pads the pager so the centred page is as wide as the view is tall.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content.Res;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using Java.Interop;
using Square.Picasso;
using Object = Java.Lang.Object;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ArtworkStackView"), UsedImplicitly]
    public sealed class ArtworkStackView : FrameLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Gap between pages, converted to pixels by DpToPx for PageMargin.
        /// </summary>
        private const int CenterTileHorizontalMarginDp = 13;
        private readonly Logger logger = LogManager.GetLogger("ArtworkStackView");

        /// <summary>
        /// Floating tile for the last entry of Tiles. OnLayout places it beside the pager, and it
        /// is shown or hidden while scrolling.
        /// </summary>
        private ArtworkTileView currentTileView;
        private ImageView placeholderView;
        private ArtworkStackViewPager pager;
        private ArtworkStackPagerAdapter adapter;
        /// <summary>
        /// Drawable the floating tile's loading target shows when its artwork fails to load.
        /// </summary>
        private Drawable placeholder;

        /// <summary>
        /// Used when the runtime wraps an existing Java object. Setup is not called here, so this
        /// constructor creates no child views and no adapter.
        /// </summary>
        public ArtworkStackView(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }

        public ArtworkStackView(Context context)
            : base(context)
        {
            Setup(context);
        }

        public ArtworkStackView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Setup(context);
        }

        public ArtworkStackView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Setup(context);
        }

        public ArtworkStackView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Setup(context);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<IxsaZoAPI.Track> TrackSelected;

        #region Public Properties

        /// <summary>
        /// Writes through to the adapter and refreshes the last page if it is on screen. The
        /// floating tile is not a pager page, so it is updated separately from the last tile.
        /// </summary>
        public bool IsPlaybackInProgress
        {
            get => adapter.IsPlaybackInProgress;
            set
            {
                adapter.IsPlaybackInProgress = value;
                adapter.UpdateNowPlaying(pager);
                currentTileView.IsNowPlaying = Tiles.LastOrDefault()?.IsNowPlaying == true && adapter.IsPlaybackInProgress;
            }
        }

        /// <summary>
        /// Null when the pager index is past the end of the list, for example with no tiles and
        /// CurrentItem 0.
        /// </summary>
        [CanBeNull]
        public Tile CurrentTile => adapter.Tiles.Count <= CurrentIndex ? null : adapter.Tiles[CurrentIndex];

        public int CurrentIndex => pager.CurrentItem;

        [NotNull]
        public IReadOnlyList<Tile> Tiles => adapter.Tiles;

        /// <summary>
        /// Write-only; forwards to the adapter and affects pages created afterwards.
        /// </summary>
        public int ArtSize
        {
            set => adapter.ArtSize = value;
        }

        /// <summary>
        /// Saved state that adds only the playback flag to the base view state; the Parcel
        /// constructor reads fields in the same order that WriteToParcel writes them.
        /// </summary>
        public class ArtworkStackViewSavedState : BaseSavedState
        {
            public ArtworkStackViewSavedState(IParcelable superState) : base(superState)
            {
            }

            private ArtworkStackViewSavedState(Parcel parcel) : base(parcel)
            {
                IsPlaybackInProgress = parcel.ReadInt() == 1;
            }

            public bool IsPlaybackInProgress { get; set; }

            public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                // Stored as 1 or 0; any other value read back counts as false.
                dest.WriteInt(IsPlaybackInProgress ? 1 : 0);
            }

            /// <summary>
            /// Exposed as the static CREATOR field that Android looks up to rebuild this state from
            /// a Parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static ArtworkStateViewSavedStateCreator InitializeCreator()
            {
                return new ArtworkStateViewSavedStateCreator();
            }

            public class ArtworkStateViewSavedStateCreator : Object, IParcelableCreator
            {
                public Object CreateFromParcel(Parcel source)
                {
                    return new ArtworkStackViewSavedState(source);
                }

                public Object[] NewArray(int size)
                {
                    var iNewArray = new ArtworkStackViewSavedState[size];
                    return iNewArray;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a new adapter instead of updating the old one. Inside the initializer the field
        /// still refers to the old adapter, so ArtSize, Placeholder and IsPlaybackInProgress are
        /// copied from it before the assignment completes. The click handler must be attached again
        /// because the old one belongs to the previous adapter.
        /// </summary>
        public void SetTiles(List<Tile> tiles)
        {
            placeholderView.Visibility = tiles.Count > 0 ? ViewStates.Gone : ViewStates.Visible;

            adapter = new ArtworkStackPagerAdapter(Context)
            {
                Tiles = tiles,
                ArtSize = adapter.ArtSize,
                Placeholder = adapter.Placeholder,
                IsPlaybackInProgress = adapter.IsPlaybackInProgress
            };

            adapter.ItemClicked += index => SetCurrentIndex(index, true);

            pager.Adapter = adapter;

            SetupCurrentPlayingTile(tiles);
        }

        /// <summary>
        /// A null resource clears the placeholder; otherwise the resource is decoded through
        /// BitmapUtil and passed to SetPlaceholderBitmap.
        /// </summary>
        public void SetPlaceholderResource(int? imageResource)
        {
            if (!imageResource.HasValue)
            {
                SetPlaceholderBitmap(null);
                return;
            }

            var bitmap = BitmapUtil.MemorySafeBitmapDecode(this.Resources,
                imageResource.Value);

            SetPlaceholderBitmap(bitmap);
        }

        /// <summary>
        /// Pushes one bitmap to the empty-state image, the adapter (which notifies the pager), the
        /// visible pages still without artwork, and the floating tile if its own artwork has not
        /// loaded.
        /// </summary>
        public void SetPlaceholderBitmap(Bitmap bitmap, bool discardPlaceholderResource = true)
        {
            placeholderView.SetImageBitmap(bitmap);

            adapter.Placeholder = bitmap;
            adapter.UpdateVisiblePlaceholder(pager);
            SetCurrentPlayingPlaceholder(bitmap);
        }

        /// <summary>
        /// Empties the adapter's current list and shows the empty-state image again.
        /// </summary>
        public void Clear()
        {
            adapter.Clear();
            placeholderView.Visibility = ViewStates.Visible;
        }

        public void Refresh()
        {
            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Taps on a page or on the floating tile pass animated as true; other callers default to a
        /// jump.
        /// </summary>
        public void SetCurrentIndex(int index, bool animated = false)
        {
            logger.Debug($"Current index set to: {index}");
            pager.SetCurrentItem(index, animated);
        }

        #endregion

        #region Activity Overrides

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            // Base state is restored first. The playback flag then goes through the
            // IsPlaybackInProgress setter, so pages and the floating tile are refreshed too.
            if (state is ArtworkStackViewSavedState savedState)
            {
                base.OnRestoreInstanceState(savedState.SuperState);
                IsPlaybackInProgress = savedState.IsPlaybackInProgress;
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            var width = right - left;
            var height = bottom - top;

            logger.Trace("Performing layout, {0}. {1} {2} {3} {4} ({5} x {6})",
                changed ? "bounds changed" : "bounds did not change",
                left, top, right, bottom,
                width, height);

            if (Tiles.Count == 0 && CurrentTile == null)
            {
                // Can't do any size calculations without any actual tiles.
                return;
            }

            // Side padding leaves a centre strip as wide as the view is tall, so the selected page
            // is square. For a 1080 x 400 view, the padding is 540 - 200 = 340 and the strip is
            // 1080 - 680 = 400 pixels.
            var padding = width / 2 - height / 2;
            pager.SetPadding(padding, 0, padding, 0);

            // Skipped while the floating tile has no FrameLayout parameters.
            if (!(this.currentTileView.LayoutParameters is LayoutParams layoutParams))
            {
                return;
            }

            // The floating tile gets the same square size as the centre page. With left 0, right
            // 1080 and padding 340, LeftMargin is 766, which is 26 pixels past the right edge of
            // the centre strip (340 to 740).
            layoutParams.Height = height;
            layoutParams.Width = height;
            layoutParams.LeftMargin = right - padding + 26;
            this.currentTileView.LayoutParameters = layoutParams;
        }

        protected override IParcelable OnSaveInstanceState()
        {
            // Only the playback flag is added to the base state.
            return new ArtworkStackViewSavedState(base.OnSaveInstanceState())
            {
                IsPlaybackInProgress = adapter.IsPlaybackInProgress
            };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The floating tile always shows the last tile and loads it with NoFade, using the
        /// infobox_background drawable as its failure fallback. It starts hidden, and the
        /// PageScrolled handler decides when it becomes visible.
        /// </summary>
        private void SetupCurrentPlayingTile(List<Tile> tiles)
        {
            var track = tiles.LastOrDefault();
            var url = track?.Track?.GetSizedImageUri(adapter.ArtSize)?.AbsoluteUri;

            logger.Debug("Loading image for tile: " + url);
            Picasso.With(this.Context)
                .Load(url)
                .NoFade()
                .Into(new ImageLoadingTarget(currentTileView, placeholder));

            currentTileView.ImageTileView.OverlayText = track?.Time.FormatTimeAgo();
            currentTileView.IsNowPlaying = track?.IsNowPlaying == true && IsPlaybackInProgress;
            currentTileView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Leaves loaded artwork in place and replaces only an image that has not loaded.
        /// </summary>
        private void SetCurrentPlayingPlaceholder(Bitmap bitmap)
        {
            if (!currentTileView.IsImageLoaded)
            {
                currentTileView.ArtworkView.SetImageBitmap(bitmap);
            }
        }

        /// <summary>
        /// Truncates toward zero: for example, 13 dp at density 2.75 gives 35 px.
        /// </summary>
        private int DpToPx(int dp)
        {
            return (int)(dp * Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Shared by every constructor that takes a Context. The order matters: the child lookups
        /// must follow inflation, and SetupViewPager needs the pager that was found.
        /// </summary>
        private void Setup(Context viewContext)
        {
            LayoutInflater.From(viewContext).Inflate(Resource.Layout.layout_artwork_stack_view, this);
            this.currentTileView = FindViewById<ArtworkTileView>(Resource.Id.current_playing_tile);
            this.placeholderView = FindViewById<ImageView>(Resource.Id.placeholder);
            this.pager = FindViewById<ArtworkStackViewPager>(Resource.Id.view_pager);

            SetupViewPager(viewContext, this.pager);

            // Tapping the floating tile scrolls the pager to the last tile, when there is one.
            this.currentTileView.Click += (sender, args) =>
            {
                if (adapter.Tiles.Count > 0)
                {
                    SetCurrentIndex(adapter.Tiles.Count - 1, true);
                }
            };

            this.placeholder = ResourcesCompat.GetDrawable(this.Resources, Resource.Drawable.infobox_background, Context.Theme);
        }

        private void SetupViewPager(Context viewContext, ViewPager pager)
        {
            // The handler attached here is tied to this adapter; SetTiles attaches its own handler
            // to each replacement.
            adapter = new ArtworkStackPagerAdapter(viewContext);

            adapter.ItemClicked += index => SetCurrentIndex(index, true);

            pager.Adapter = adapter;
            // With clipping off, neighbouring pages show inside the side padding set in OnLayout.
            pager.SetClipToPadding(false);
            pager.PageMargin = DpToPx(CenterTileHorizontalMarginDp);

            pager.PageScrolled += (sender, args) =>
            {
                logger.Debug($"Scrolled {args.Position} {args.PositionOffset}");

                /* Keep the now playing tile hidden when we're swiping! */
                var slideOut = args.Position < Tiles.Count - 2;
                // With 5 tiles, positions 0 to 2 show the floating tile and positions 3 and 4 hide
                // it.
                currentTileView.Visibility = slideOut ? ViewStates.Visible : ViewStates.Gone;

                // The page on the left shrinks as the offset grows, the next page is set to full
                // size and the previous one is set to the smallest size.
                ScaleItem(args.Position, args.PositionOffset);
                ScaleItem(args.Position + 1, 0f);
                ScaleItem(args.Position - 1, 1f);
            };

            pager.PageSelected += (sender, args) =>
            {
                // Raises TrackSelected with the track of the newly selected tile.
                this.TrackSelected?.Invoke(Tiles[args.Position].Track);
            };
        }

        /// <summary>
        /// Maps a distance from centre between 0 and 1 to a view scale between 0.9 and 1 using (1 -
        /// scale) / 10 + 0.9, so 0 gives 1.0, 0.5 gives 0.95 and 1 gives 0.9. Pages that are not
        /// currently instantiated are skipped.
        /// </summary>
        private void ScaleItem(int centerPosition, float scale)
        {
            var tileView = this.adapter.GetCurrentView(this.pager, centerPosition);

            if (tileView == null)
            {
                return;
            }

            var newScale = (float)((1 - scale) / 10 + 0.9).Clamp(0.9, 1);
            tileView.ScaleX = newScale;
            tileView.ScaleY = newScale;
        }

        #endregion
    }
}
