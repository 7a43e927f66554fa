// Stand-in for Mono.Android's Android.Net namespaces (Android.Net, Android.Net.Wifi), plain bodies. A
// Uri holds its text and reads its parts from it; the active network is a connected wired one until
// the host sets another (none, Wi-Fi, cellular), which broadcasts CONNECTIVITY_ACTION.
using System;
using Android.Runtime;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public int DescribeContents() => 0;
        public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags) { }

        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Path { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);

        public sealed class Builder : Java.Lang.Object
        {
            public Uri Build() => new StringUri(string.Empty);
        }
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file?.AbsolutePath);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new StringUri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly System.Uri parsed;
            public StringUri(string text) { this.text = text; System.Uri.TryCreate(text, UriKind.Absolute, out parsed); }
            public override string Scheme => parsed?.Scheme;
            public override string Authority => parsed?.Authority;
            public override string Path => parsed?.AbsolutePath;
            public override string ToString() => text;
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        private static NetworkInfo activeNetwork = new NetworkInfo(ConnectivityType.Ethernet);

        /// <summary>
        /// The device's network: a connected wired one unless the host sets another.
        /// </summary>
        public virtual NetworkInfo ActiveNetworkInfo => activeNetwork;

        /// <summary>
        /// The device changes its network (host side): null for none; the change is broadcast.
        /// </summary>
        public static void SetActiveNetwork(ConnectivityType? type)
        {
            activeNetwork = type == null ? null : new NetworkInfo(type.Value);
            Android.Content.Context.DeliverBroadcast(new Android.Content.Intent(ConnectivityAction));
        }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1,
        ScanOnly = 2,
        FullHighPerf = 3
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();

        public sealed class WifiLock : Java.Lang.Object
        {
            public bool IsHeld => false;
            public void Acquire() { }
            public void Release() { }
        }
    }
}
