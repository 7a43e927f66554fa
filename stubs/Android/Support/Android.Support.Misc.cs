// Stand-in for the smaller Android Support libraries the app imports: Android.Support.Graphics.Drawable
// (vector drawables), Android.Support.V8.Renderscript and Android.Support.Annotation. Plain bodies.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Support.Graphics.Drawable
{
    public class VectorDrawableCompat : Android.Graphics.Drawables.Drawable
    {
        public static VectorDrawableCompat Create(Resources res, int resId, Resources.Theme theme) => new VectorDrawableCompat();
    }
}

namespace Android.Support.V8.Renderscript
{
    public class RenderScript : Java.Lang.Object
    {
        public static RenderScript Create(Context ctx) => new RenderScript();
    }

    public class Allocation : Java.Lang.Object
    {
        public const int UsageScript = 1;

        public static Allocation CreateFromBitmap(RenderScript rs, Android.Graphics.Bitmap b, MipmapControl mips, int usage) => new Allocation();
        public static Allocation CreateTyped(RenderScript rs, Type type) => new Allocation();
        public Type Type => null;
        public void CopyTo(Android.Graphics.Bitmap b) { }
        public void Destroy() { }

        public sealed class MipmapControl : Java.Lang.Object
        {
            public static MipmapControl MipmapFull { get; } = new MipmapControl();
        }
    }

    public class Type : Java.Lang.Object
    {
    }

    public class Element : Java.Lang.Object
    {
        public static Element U8_4(RenderScript rs) => new Element();
    }

    public sealed class ScriptIntrinsicBlur : Java.Lang.Object
    {
        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();
        public void SetInput(Allocation ain) { }
        public void SetRadius(float radius) { }
        /// <summary>
        /// No pixels are written here and Allocation.CopyTo copies nothing, so a bitmap sent
        /// through the blur comes back unchanged; on Android the intrinsic blurs the input into
        /// aout, and SetRadius throws outside 0 &lt; radius &lt;= 25.
        /// </summary>
        public void ForEach(Allocation aout) { }
    }
}

namespace Android.Support.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NullableAttribute : Attribute
    {
    }
}
