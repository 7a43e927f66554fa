/*
 * Adds a fixed amount of extra space below every line this span covers by enlarging the line's
 * bottom and descent font metrics while Android lays out the text.
 */
using Android.Graphics;
using Android.Text.Style;
using Java.Lang;

namespace IxsaZo.Android.UI
{
    public class AppendLineHeightSpan : Java.Lang.Object, global::Android.Text.Style.ILineHeightSpan
    {
        private readonly int height;

        public AppendLineHeightSpan(int height)
        {
            this.height = height;
        }

        public void ChooseHeight(ICharSequence text, int start, int end, int spanStarTv, int v, Paint.FontMetricsInt fm)
        {
            fm.Bottom += height;
            fm.Descent += height;
        }
    }

}
