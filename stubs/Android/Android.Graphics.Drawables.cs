// Stand-in for Mono.Android's Android.Graphics.Drawables namespaces (Android.Graphics.Drawables,
// .Shapes), plain bodies.
using System;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        protected Drawable() { }
        protected Drawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Always 0 here, even for a BitmapDrawable, which on Android reports its bitmap's size.
        /// </summary>
        public virtual int IntrinsicWidth => 0;
        public virtual int IntrinsicHeight => 0;
        public void SetBounds(int left, int top, int right, int bottom) { }
        public virtual void SetAlpha(int alpha) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape s) { }
        public Paint Paint { get; } = new Paint();
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public interface IAnimatable : IJavaObject
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public abstract class RectShape : Shape
    {
    }

    public class RoundRectShape : RectShape
    {
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii) { }
    }
}
