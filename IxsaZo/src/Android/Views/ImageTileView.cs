/*
 * Draws an optional caption over the bottom of the view on a dark gradient band. OnSizeChanged
 * derives all geometry from the new size: the band rectangle, its gradient paint, the text
 * position and a text size that fits the band. OnDraw only paints with those values. Setting
 * OverlayText does not itself request a redraw.
 */
using IxsaZo.Annotations;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Util;
using Android.Views;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ImageTileView")]
    [UsedImplicitly]
    public class ImageTileView : View
    {
        /// <summary>
        /// These offsets are in dp and are multiplied by the display density in OnSizeChanged.
        /// </summary>
        private const int TextLeftOffset = 7;
        private const int TextBottomOffset = 7;
        private const float MaxTextSizeDp = 16f;
        /// <summary>
        /// The text height is the band height divided by this ratio, capped at MaxTextSizeDp.
        /// </summary>
        private const float TextSizeRatio = 1.75f;

        public ImageTileView(Context context) : base(context)
        {
            textPaint = CreateTextPaint(context);
        }

        public ImageTileView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            textPaint = CreateTextPaint(context);
        }

        public ImageTileView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            textPaint = CreateTextPaint(context);
        }

        public ImageTileView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            textPaint = CreateTextPaint(context);
        }

        public string OverlayText { get; set; }

        private readonly Paint textPaint;
        private Paint gradientPaint;

        private float textX;
        private float textY;

        private Rect targetRect = new Rect();
        private Rect gradientTargetRect = new Rect();

        public Rect TargetRect => targetRect;

        private Paint CreateTextPaint(Context context)
        {
            var paint = new Paint();
            paint.SetARGB(0xFF, 0xFF, 0xFF, 0xFF);

            var typeface = ResourcesCompat.GetFont(context, Resource.Font.roboto_light);
            paint.SetTypeface(typeface);
            paint.AntiAlias = true;

            return paint;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            targetRect = new Rect(LeftPaddingOffset, TopPaddingOffset, w - RightPaddingOffset, h - BottomPaddingOffset);
            // The band covers the bottom fifth of the padded area, computed with integer math. For
            // a height of 500 with no offsets it spans 400 to 500.
            gradientTargetRect = new Rect(LeftPaddingOffset,
                                          TopPaddingOffset + (h - TopPaddingOffset - BottomPaddingOffset) * 4 / 5,
                                          w - RightPaddingOffset, h - BottomPaddingOffset);

            // The gradient runs from transparent at the band's top to black three quarters of the
            // way down, 475 in that example. Clamp keeps the rest solid black.
            var gradient = new LinearGradient(0, gradientTargetRect.Top,
                                              0, gradientTargetRect.Bottom - gradientTargetRect.Height() / 4,
                                              Color.Transparent, Color.Black, Shader.TileMode.Clamp);
            gradientPaint = new Paint();
            gradientPaint.SetShader(gradient);

            float density = Resources.DisplayMetrics.Density;
            textX  = gradientTargetRect.Left + TextLeftOffset * density;
            // The text starts 7 dp in from the band's left edge, and its baseline sits 7 dp above
            // the band's bottom.
            textY = gradientTargetRect.Bottom - TextBottomOffset * density;
            // For a 100 px band at density 2, the size is min(100 / 1.75, 16 * 2) = min(57.1, 32)
            // = 32 px.
            textPaint.TextSize = System.Math.Min(gradientTargetRect.Height() / TextSizeRatio, MaxTextSizeDp * density);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // With no text the band is also skipped, leaving only the base view's drawing.
            if (OverlayText == null)
            {
                return;
            }

            canvas.DrawRect(new RectF(gradientTargetRect), gradientPaint);
            canvas.DrawText(OverlayText, textX, textY, textPaint);
        }
    }
}
