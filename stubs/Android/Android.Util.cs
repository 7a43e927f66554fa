// Stand-in for Mono.Android's Android.Util namespace: the system log writes to the console.
using System;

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
}
