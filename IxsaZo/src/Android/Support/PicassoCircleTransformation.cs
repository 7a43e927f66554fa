/*
 * A Picasso transformation that crops a bitmap to a centered square and draws it through a
 * circular, anti-aliased mask, returning a new bitmap. A single shared instance is exposed, and
 * its fixed Key is what Picasso uses to tell this transformation apart from others when caching
 * results.
 */
using System;
using Android.Graphics;
using Java.Lang;
using Square.Picasso;
using Math = System.Math;

namespace IxsaZo.Android.Support
{
    public class PicassoCircleTransformation : Java.Lang.Object, ITransformation
    {
        private PicassoCircleTransformation()
        {
        }

        public static PicassoCircleTransformation Instance { get; } = new PicassoCircleTransformation();

        #region Implementation of ITransformation

        public string Key => "PicassoCircleTransformation";

        public Bitmap Transform(Bitmap sourceBitmap)
        {
            // Example: a 300x200 source gives edgeSize 200, x 50, y 0, so the middle 200x200
            // square is kept.
            var edgeSize = Math.Min(sourceBitmap.Width, sourceBitmap.Height);
            
            var x = (sourceBitmap.Width - edgeSize) / 2;
            var y = (sourceBitmap.Height - edgeSize) / 2;

            var scaledBitmap = Bitmap.CreateBitmap(sourceBitmap, x, y, edgeSize, edgeSize);
            if (scaledBitmap != sourceBitmap)
                sourceBitmap.Recycle();

            // The config is read from scaledBitmap, which is still valid here.
            var buffer = Bitmap.CreateBitmap(edgeSize, edgeSize, scaledBitmap.GetConfig());
            var canvas = new Canvas(buffer);

            var paint = new Paint();
            var shader = new BitmapShader(scaledBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            paint.SetShader(shader);
            paint.AntiAlias = true;

            // For edgeSize 200 the circle is centered at (100,100) with radius 100 and touches all
            // four edges.
            var r = edgeSize/2f;
            canvas.DrawCircle(r, r, r, paint);

            sourceBitmap.Recycle();
            scaledBitmap.Recycle();

            return buffer;
        }

        #endregion
    }
}
