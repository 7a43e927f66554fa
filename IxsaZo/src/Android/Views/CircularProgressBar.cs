/*
 * Draws progress as a clockwise arc that starts at the top of the view, stroked with the color and
 * width read from its XML attributes. Setting Progress converts the value to a sweep angle
 * relative to Max and redraws. OnSizeChanged fits the arc's rectangle inside the view, inset by
 * half the stroke so the stroke isn't clipped at the edges.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using IxsaZo.Annotations;
using IxsaZo.Logging;

namespace IxsaZo.Android.Views {
    [Register("ixsazo.CircularProgressBar"), UsedImplicitly]
    public sealed class CircularProgressBar : View {
        readonly Paint paint;
        readonly float offset;
        float progressAngle;
        private RectF rect;
        private int progress;
        private readonly Logger logger = LogManager.GetLogger("CircularProgressBar");

        public CircularProgressBar(Context context, IAttributeSet attributes) : base(context, attributes) {
            var ta = context.Theme.ObtainStyledAttributes(attributes, Resource.Styleable.CircularProgressBar, 0, 0);
            Color progressPrimaryColor;
            int strokeWidth;
            try {
                // Missing attributes fall back to color 0 and a stroke width of 0.
                progressPrimaryColor = ta.GetColor(Resource.Styleable.CircularProgressBar_progressPrimaryColor, 0);
                strokeWidth = ta.GetDimensionPixelSize(Resource.Styleable.CircularProgressBar_strokeWidth, 0);
            }
            finally {
                ta.Recycle();
            }

            this.paint = new Paint { 
                Color = progressPrimaryColor,
                StrokeWidth = strokeWidth,
                AntiAlias = true };
            this.paint.SetStyle(Paint.Style.Stroke);
            // For example, an 8 px stroke gives a 4 px inset on every side.
            this.offset = strokeWidth / 2.0f;
        }

        public int Max { get; set; }
        
        public int Progress {
            get { return progress; }
            set {
                if (value == this.progress) {
                    return;
                }

                this.progress = value;
                // With Max 200 and progress 50, the sweep is 90 degrees. The angle is only
                // recomputed here, so Max must be set before Progress, and changing Max alone
                // leaves the arc as it was.
                this.progressAngle = (float)this.progress / (float)this.Max * 360;
                Invalidate();
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldW, int oldH) {
            base.OnSizeChanged(w, h, oldW, oldH);
            this.rect = new RectF(this.offset, this.offset, w - this.offset, h - this.offset);
        }

        protected override void OnDraw(Canvas canvas) {
            canvas.Save();

            canvas.DrawArc(this.rect, -90, this.progressAngle, false, this.paint);

            // Errors from restoring the canvas are logged rather than allowed to propagate out of
            // drawing.
            try { canvas.Restore(); }
            catch (Java.Lang.IllegalStateException e) { logger.ErrorException("IllegalStateException when restoring canvas", e); }
        }
    }
}
