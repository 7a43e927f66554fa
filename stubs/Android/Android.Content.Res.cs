// Stand-in for Mono.Android's Android.Content.Res namespace, plain bodies: resources hold no values
// (strings come back empty, sizes as zero).
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public virtual Configuration Configuration { get; } = new Configuration();

        public virtual string GetString(int id) => string.Empty;
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => string.Empty;
        public virtual int GetDimensionPixelSize(int id) => 0;
        public virtual int GetDimensionPixelOffset(int id) => 0;
        public virtual float GetDimension(int id) => 0;
        public virtual int GetInteger(int id) => 0;
        public virtual bool GetBoolean(int id) => false;
        public virtual Android.Graphics.Color GetColor(int id) => default;
        public virtual Android.Graphics.Color GetColor(int id, Theme theme) => default;
        public virtual Drawable GetDrawable(int id) => null;
        public virtual Drawable GetDrawable(int id, Theme theme) => null;
        public virtual int GetIdentifier(string name, string defType, string defPackage) => 0;
        public virtual string GetResourceEntryName(int resid) => null;
        public virtual string GetResourcePackageName(int resid) => null;
        public virtual string GetResourceTypeName(int resid) => null;
        public virtual void GetValue(int id, TypedValue outValue, bool resolveRefs) { }

        public sealed class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class TypedArray : Java.Lang.Object
    {
        public virtual bool GetBoolean(int index, bool defValue) => defValue;
        public virtual Android.Graphics.Color GetColor(int index, int defValue) => new Android.Graphics.Color(defValue);
        public virtual int GetDimensionPixelSize(int index, int defValue) => defValue;
        public virtual Drawable GetDrawable(int index) => null;
        public virtual int GetResourceId(int index, int defValue) => defValue;
        public virtual int GetInt(int index, int defValue) => defValue;
        public virtual string GetString(int index) => null;
        public virtual bool HasValue(int index) => false;
        public virtual void Recycle() { }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        public string[] List(string path) => new string[0];
        public System.IO.Stream Open(string fileName) => throw new Java.IO.IOException(fileName);
    }
}
