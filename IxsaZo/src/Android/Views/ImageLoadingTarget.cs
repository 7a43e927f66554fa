/*
 * Picasso target for one ArtworkTileView. On success it writes the bitmap into the tile, passes
 * its width and height to ImageRect and marks the tile loaded; on failure it marks the tile not
 * loaded and shows the placeholder drawable it was given. OnPrepareLoad does nothing, so the tile
 * keeps its current image until the load finishes.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using IxsaZo.Logging;
using Java.Lang;
using Square.Picasso;

namespace IxsaZo.Android.Views
{
    public class ImageLoadingTarget : Object, ITarget
    {
        private readonly ArtworkTileView imageTarget;
        private readonly Drawable placeholderDrawable;
        private readonly Logger logger = LogManager.GetLogger("ImageLoadingTarget");

        public ImageLoadingTarget(ArtworkTileView imageTarget, Drawable placeholderDrawable)
        {
            this.imageTarget = imageTarget;
            this.placeholderDrawable = placeholderDrawable;
        }

        public void OnBitmapLoaded(Bitmap bitmap, Picasso.LoadedFrom loadedFrom)
        {
            logger.Debug($"Image loading succeeded {loadedFrom.Name()}.");
            imageTarget.ArtworkView.SetImageBitmap(bitmap);
            // ImageRect takes width first, then height.
            imageTarget.ImageRect = new System.Tuple<int, int>(bitmap.Width, bitmap.Height);
            imageTarget.IsImageLoaded = true;
        }

        public void OnBitmapFailed(Drawable p0)
        {
            logger.Debug("Loading failed.");
            imageTarget.IsImageLoaded = false;
            imageTarget.ArtworkView.SetImageDrawable(placeholderDrawable);
        }

        public void OnPrepareLoad(Drawable p0)
        {
        }
    }
}
