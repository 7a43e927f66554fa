/*
 * An ImageView that scales its drawable to cover the whole view while keeping the aspect ratio. It
 * centers the drawable horizontally and aligns it vertically at the top, center or bottom, as
 * chosen by an XML attribute. The matrix is rebuilt in SetFrame whenever layout assigns the view's
 * bounds, so it follows size changes.
 */
using IxsaZo.Annotations;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.HorizontalCenterImageView")]
    [UsedImplicitly]
    public sealed class HorizontalCenterImageView : ImageView
    {
        /// <summary>
        /// Read from the first styleable attribute and defaults to Center (1) when absent. The
        /// context-only constructor leaves it at Top (0).
        /// </summary>
        private readonly VerticalPosition verticalPosition;

        public HorizontalCenterImageView(Context context) : base(context)
        {
            // The Matrix scale type makes the ImageView draw through ImageMatrix, which SetFrame
            // fills in.
            SetScaleType(ScaleType.Matrix);
        }

        public HorizontalCenterImageView(Context context, IAttributeSet attrs) : base (context, attrs)
        {
            SetScaleType(ScaleType.Matrix);
            var ta = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.HorizontalCenterImageView, 0, 0);
            verticalPosition = (VerticalPosition)ta.GetInt(0, 1);
        }

        public HorizontalCenterImageView(Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
            SetScaleType(ScaleType.Matrix);
            var ta = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.HorizontalCenterImageView, 0, 0);
            verticalPosition = (VerticalPosition)ta.GetInt(0,1);
        }

        protected override bool SetFrame(int frameLeft, int frameTop, int frameRight, int frameBottom)
        {
            int viewWidth = frameRight - frameLeft;
            int viewHeight = frameBottom - frameTop;

            if (Drawable == null)
            {
                return base.SetFrame(frameLeft, frameTop, frameRight, frameBottom);
            }

            float drawableWidth = Drawable.IntrinsicWidth;
            float drawableHeight = Drawable.IntrinsicHeight;

            float horizontalScaleFactor = viewWidth / drawableWidth;
            float verticalScaleFactor = viewHeight / drawableHeight;

            // Taking the larger factor makes the image cover both dimensions and crops the
            // overflow. A 200x200 drawable in a 400x300 view gives max(2, 1.5) = 2, so it is drawn
            // at 400x400.
            float finalScaleFactor = System.Math.Max(horizontalScaleFactor, verticalScaleFactor);

            float viewScaledWidth = drawableWidth * finalScaleFactor;
            float viewScaledHeight = drawableHeight * finalScaleFactor;

            var scaledImageMatrix = ImageMatrix;
            scaledImageMatrix.SetScale(finalScaleFactor, finalScaleFactor, 0, 0);

            float vertical;
            switch (verticalPosition)
            {
                case VerticalPosition.Top:
                    vertical = 0;
                    break;
                case VerticalPosition.Bottom:
                    // A negative offset shifts the image up. For the 400x400 image in a 300 high
                    // view, Bottom moves it by -100 and Center by -50.
                    vertical = viewHeight - viewScaledHeight;
                    break;
                default:
                    vertical = (viewHeight - viewScaledHeight) / 2;
                    break;
            }

            // The horizontal offset splits any overflow evenly between the sides; in the example
            // it is (400 - 400) / 2 = 0.
            scaledImageMatrix.PostTranslate((viewWidth - viewScaledWidth) / 2, vertical);
            ImageMatrix = scaledImageMatrix;

            return base.SetFrame(frameLeft, frameTop, frameRight, frameBottom);
        }

        enum VerticalPosition
        {
            Top = 0,
            Center = 1,
            Bottom = 2
        }
    }
}
