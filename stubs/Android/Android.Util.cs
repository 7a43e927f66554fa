// Stand-in for Mono.Android's Android.Util namespace: the system log writes to the console; the rest
// has plain bodies (one 1080x1920 display at density 1).
using System;
using Android.Runtime;

namespace Android.Util
{
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Wtf(string tag, string msg) => Write("F", tag, msg);

        private static int Write(string priority, string tag, string msg)
        {
            var line = priority + "/" + tag + ": " + msg;
            Console.WriteLine(line);
            return line.Length;
        }
    }

    public interface IAttributeSet : IJavaObject
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1f;
        public int DensityDpi { get; set; } = 160;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public float Float { get; set; }

        /// <summary>
        /// The value comes back as given for every unit and any metrics; Android scales it by the
        /// unit and the display's density, so only Px always agrees.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value;
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => 0;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }
}
