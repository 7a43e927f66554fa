/*
 * Scales the image so it fills the padded view area, then moves the cropped window across the
 * excess with two fractions. SetOffset only stores the fractions, and they take effect on the next
 * SetFrame, which rebuilds ImageMatrix before the base frame update runs. Setup switches the view
 * to matrix scaling so the base class draws with that matrix.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using IxsaZo.Annotations;

namespace IxsaZo.Android.Views
{
    /// <summary>
    /// ImageView that crops images
    /// </summary>
    [Register("ixsazo.CropImageView"), UsedImplicitly]
    public class CropImageView : ImageView
    {
        /// <summary>
        /// Offset fractions along each axis; 0 keeps the left or top edge of the image and 1 keeps
        /// the right or bottom edge.
        /// </summary>
        private float mWidthPercent;
        private float mHeightPercent;

        public CropImageView(Context context) : base(context) => Setup();

        public CropImageView(Context context, IAttributeSet attrs) : base(context, attrs) => Setup();

        public CropImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Setup();


        public void SetOffset(float widthPercent, float heightPercent)
        {
            mWidthPercent = widthPercent;
            mHeightPercent = heightPercent;
        }

        /// <summary>
        /// For example, a 200x100 image in a 100x100 area gives scale 1 and 100 extra pixels of
        /// width, so a width fraction of 0.5 starts the crop at x = 50.
        /// </summary>
        protected override bool SetFrame(int l, int t, int r, int b)
        {
            var matrix = ImageMatrix;
            float scaleFactor;

            var height = MeasuredHeight - PaddingTop - PaddingBottom;
            var width = MeasuredWidth - PaddingLeft - PaddingRight;

            var intrinsicWidth = 0;
            var intrinsicHeight = 0;

            if (Drawable != null)
            {
                intrinsicWidth = Drawable.IntrinsicWidth;
                intrinsicHeight = Drawable.IntrinsicHeight;
            }

            // Compares aspect ratios without dividing: the image is wider than the area, so height
            // sets the scale and width overflows, or the other way round.
            if (intrinsicWidth * height > intrinsicHeight * width)
                scaleFactor = (float)height / (float)intrinsicHeight;
            else
                scaleFactor = (float)width / (float)intrinsicWidth;

            // The size of the visible area measured in image pixels.
            var dx = width / scaleFactor;
            var dy = height / scaleFactor;

            var x = mWidthPercent * (intrinsicWidth - dx);
            var y = mHeightPercent * (intrinsicHeight - dy);

            RectF drawableRect = new RectF(x, y, x + dx, y + dy);
            RectF viewRect = new RectF(0, 0, width, height);
            // Fill maps the crop rectangle exactly onto the view; both have the same aspect ratio,
            // so nothing is distorted.
            matrix.SetRectToRect(drawableRect, viewRect, global::Android.Graphics.Matrix.ScaleToFit.Fill);
            ImageMatrix = matrix;

            return base.SetFrame(l, t, r, b);
        }
        
        private void Setup() => SetScaleType(ScaleType.Matrix);
    }
}
