/*
 * Span that sets its typeface on the paint for both measuring and drawing, so text is laid out
 * with the same font it is drawn in. Bold or italic that the paint's previous typeface had but the
 * new one lacks is simulated.
 */
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace IxsaZo.Android.Views
{
    public class CustomTypefaceSpan : MetricAffectingSpan
    {
        private readonly Typeface typeface;

        public CustomTypefaceSpan(Typeface typeface)
        {
            this.typeface = typeface;
        }

        public override void UpdateDrawState(TextPaint drawState)
        {
            Apply(drawState);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            Apply(paint);
        }

        private void Apply(Paint paint)
        {
            var old = paint.Typeface;
            // A null previous typeface counts as no style.
            var oldStyle = old?.Style ?? 0;

            // Fake bold or skew is applied only for styles the current typeface asks for
            // but the new typeface lacks.
            var fake = oldStyle & ~typeface.Style;
            // Example: previous style Bold (1) and new typeface Normal (0) give fake = 1 & ~0 = 1,
            // so fake bold is set. If the new typeface is already Bold, fake is 0 and nothing is
            // faked.
            if ((fake & TypefaceStyle.Bold) != 0)
            {
                paint.FakeBoldText = true;
            }

            if ((fake & TypefaceStyle.Italic) != 0)
            {
                // A skew of -0.25 slants the glyphs to simulate italic.
                paint.TextSkewX = -0.25f;
            }

            paint.SetTypeface(typeface);
        }
    }
}
