/*
 * Single artwork tile that inflates a layout holding an ImageView for the artwork, an
 * ImageTileView for overlay text and a ProgressBar used as the now-playing indicator. Image
 * loaders set the bitmap through ArtworkView and report its size through ImageRect, which moves
 * the indicator and fits the overlay to landscape images. IsImageLoaded is a flag that callers set
 * and read to decide whether a placeholder may replace the current image. IsNowPlaying survives
 * save and restore through ArtworkTileViewSavedState.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Annotations;
using Java.Interop;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ArtworkTileView"), UsedImplicitly]
    public sealed class ArtworkTileView : FrameLayout
    {
        /// <summary>
        /// Backing field for IsNowPlaying; the setter also controls the indicator's visibility.
        /// </summary>
        private bool isNowPlaying;

        /// <summary>
        /// Every constructor inflates the same child layout through Init, so the three child
        /// properties are set whichever path creates the view.
        /// </summary>
        public ArtworkTileView(Context context)
            : base(context)
        {
            Init(context);
        }

        public ArtworkTileView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        public ArtworkTileView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init(context);
        }

        public ArtworkTileView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context);
        }

        public ImageView ArtworkView { get; private set; }

        public ImageTileView ImageTileView { get; private set; }

        public ProgressBar NowPlayingProgress { get; private set; }

        /// <summary>
        /// This view never sets it itself: ImageLoadingTarget sets it true on success and false on
        /// failure, and the adapter resets it when it creates a page.
        /// </summary>
        public bool IsImageLoaded { get; set; }

        public bool IsNowPlaying
        {
            get { return isNowPlaying; }
            // Showing the indicator also clears the overlay text; turning the indicator off does
            // not restore that text.
            set
            {
                NowPlayingProgress.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                isNowPlaying = value;
                if (IsNowPlaying)
                {
                    this.ImageTileView.OverlayText = null;
                }
            }
        }

        /// <summary>
        /// Write-only; takes the loaded bitmap's width and height. Portrait and square images
        /// return early and change nothing.
        /// </summary>
        public Tuple<int, int> ImageRect
        {
            set
            {
                var imageWidth = value.Item1;
                var imageHeight = value.Item2;
                if (imageHeight >= imageWidth)
                {
                    return;
                }

                var borderHeight = this.Resources.GetDimensionPixelSize(Resource.Dimension.widget_border_height);
                var paddingBottom = this.Resources.GetDimensionPixelSize(Resource.Dimension.widget_eq_padding_bottom);
                // NOTE: LayoutParameters is null until after the first layout pass has been completed
                if (!(NowPlayingProgress.LayoutParameters is LayoutParams equalizerViewLayoutParamsByChildLayout))
                {
                    return;
                }

                // Measured from the tile's bottom, the margin adds half the tile height, half the
                // image height, half the border and the padding. For Height 400, imageHeight 200,
                // border 10 and padding 8 px, it is 200 + 100 + 5 + 8 = 313.
                equalizerViewLayoutParamsByChildLayout.BottomMargin = Height / 2 + imageHeight / 2 + borderHeight / 2 + paddingBottom;
                NowPlayingProgress.LayoutParameters = equalizerViewLayoutParamsByChildLayout;

                if (this.ImageTileView.LayoutParameters is LayoutParams view2LayoutParamsLayoutParams)
                {
                    // The overlay's height is matched to the image height.
                    view2LayoutParamsLayoutParams.Height = imageHeight;
                    this.ImageTileView.LayoutParameters = view2LayoutParamsLayoutParams;
                }
            }
        }

        /// <summary>
        /// Inflates into this view, so the children looked up here are its descendants.
        /// </summary>
        private void Init(Context context)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.incl_artwork_view, this);
            ImageTileView = view.FindViewById<ImageTileView>(Resource.Id.imageTileView);
            NowPlayingProgress = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            ArtworkView = view.FindViewById<ImageView>(Resource.Id.image);
        }

        /// <summary>
        /// Adds only the now-playing flag to the base state.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            return new ArtworkTileViewSavedState(base.OnSaveInstanceState())
            {
                IsNowPlaying = this.IsNowPlaying
            };
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is ArtworkTileViewSavedState savedState)
            {
                base.OnRestoreInstanceState(savedState.SuperState);
                // Goes through the setter so the indicator's visibility and the overlay text
                // follow the restored flag.
                IsNowPlaying = savedState.IsNowPlaying;
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }

            // Redraw and relayout so the restored indicator visibility takes effect.
            Invalidate();
            RequestLayout();
        }

        /// <summary>
        /// Stores the flag after the base state as 1 or 0. The Parcel constructor reads it back in
        /// the same order, and any value other than 1 reads as false.
        /// </summary>
        public class ArtworkTileViewSavedState : BaseSavedState
        {
            public ArtworkTileViewSavedState(IParcelable superState) : base(superState)
            {
            }

            private ArtworkTileViewSavedState(Parcel parcel) : base(parcel)
            {
                IsNowPlaying = parcel.ReadInt() == 1;
            }

            public bool IsNowPlaying { get; set; }

            public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteInt(IsNowPlaying ? 1 : 0);
            }

            /// <summary>
            /// Static CREATOR field that Android uses to rebuild this state from a Parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static ArtworkTileViewSavedStateCreator InitializeCreator()
            {
                return new ArtworkTileViewSavedStateCreator();
            }

            public class ArtworkTileViewSavedStateCreator : Java.Lang.Object, IParcelableCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new ArtworkTileViewSavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    var iNewArray = new ArtworkTileViewSavedState[size];
                    return iNewArray;
                }
            }
        }
    }
}
