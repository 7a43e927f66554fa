// Stand-in for Mono.Android's smaller Android namespaces: Android.Animation, Android.Appwidget,
// Android.Bluetooth, Android.Preferences, Android.Provider, Android.Webkit, Android.Text.Method,
// Android.Text.Format, the framework's Android.Resource ids, and Xamarin.Android.Net. Plain bodies: no
// Bluetooth adapter, but a Bluetooth device that the host makes has a name, an address and a class;
// the host can place widgets, whose RemoteViews UpdateAppWidget keeps, and tap their buttons; a
// WebView loads nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject
    {
    }

    public class ValueAnimator : Java.Lang.Object
    {
    }

    public class ArgbEvaluator : Java.Lang.Object
    {
        /// <summary>
        /// Returns startValue whatever the fraction; Android's ArgbEvaluator blends each colour
        /// channel between the two values.
        /// </summary>
        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue) => startValue;
    }
}

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";

        private static readonly List<(int Id, string Provider)> placed = new List<(int, string)>();
        private static readonly Dictionary<int, Android.Widget.RemoteViews> views = new Dictionary<int, Android.Widget.RemoteViews>();

        public static AppWidgetManager GetInstance(Context context) => new AppWidgetManager();

        /// <summary>
        /// The views each placed widget shows, by widget id: the last that UpdateAppWidget was given (host side).
        /// </summary>
        public static IReadOnlyDictionary<int, Android.Widget.RemoteViews> Views { get { lock (views) return new Dictionary<int, Android.Widget.RemoteViews>(views); } }

        /// <summary>
        /// The user places a widget of the app's provider on the home screen (host side): it gets
        /// the next id, and the provider is sent its update broadcast.
        /// </summary>
        public static int Place(Context context, Type provider)
        {
            int id;
            lock (placed)
            {
                id = placed.Count + 1;
                placed.Add((id, provider.FullName));
            }
            context.SendBroadcast(new Intent(context, provider).SetAction(ActionAppwidgetUpdate));
            return id;
        }

        /// <summary>
        /// The user taps a view of a placed widget (host side): the click intent set on it is sent.
        /// </summary>
        public static void Click(int appWidgetId, int viewId) => Views[appWidgetId].ClickIntents[viewId].Send();

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (placed) return placed.FindAll(widget => widget.Provider == provider.ClassName).ConvertAll(widget => widget.Id).ToArray();
        }

        public void UpdateAppWidget(int appWidgetId, Android.Widget.RemoteViews views)
        {
            lock (AppWidgetManager.views) AppWidgetManager.views[appWidgetId] = views;
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>
        /// Does nothing with the broadcast; Android's AppWidgetProvider turns the update broadcast
        /// into an OnUpdate call with the widget ids.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>
        /// Always null, which Android reports only on a device without Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter => null;
        public bool GetProfileProxy(Context context, IBluetoothProfileServiceListener listener, [GeneratedEnum] ProfileType profile) => false;
        public void CloseProfileProxy([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy) { }
    }

    public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionAclDisconnectRequested = "android.bluetooth.device.action.ACL_DISCONNECT_REQUESTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        /// <summary>
        /// A device as the host makes it, with its name, address and class.
        /// </summary>
        public BluetoothDevice(string name, string address, BluetoothClass bluetoothClass)
        {
            Name = name;
            Address = address;
            BluetoothClass = bluetoothClass;
        }

        public string Address { get; }
        public string Name { get; }
        public BluetoothClass BluetoothClass { get; }
        public int DescribeContents() => 0;
        public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags) { }
    }

    public sealed class BluetoothClass : Java.Lang.Object
    {
        public BluetoothClass(MajorDeviceClass majorDeviceClass) { MajorDeviceClass = majorDeviceClass; }
        public MajorDeviceClass MajorDeviceClass { get; }
    }

    public sealed class BluetoothHeadset : Java.Lang.Object, IBluetoothProfile
    {
        public IList<BluetoothDevice> ConnectedDevices => new List<BluetoothDevice>();
        /// <summary>
        /// Always false, and ConnectedDevices is always empty whatever devices the host makes;
        /// Android reports the headsets actually connected.
        /// </summary>
        public bool IsAudioConnected(BluetoothDevice device) => false;
    }

    public interface IBluetoothProfile : IJavaObject
    {
    }

    public interface IBluetoothProfileServiceListener : IJavaObject
    {
        void OnServiceConnected([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected([GeneratedEnum] ProfileType profile);
    }

    public enum ProfileType
    {
        Headset = 1,
        A2dp = 2
    }

    public enum MajorDeviceClass
    {
        AudioVideo = 1024
    }
}

namespace Android.Preferences
{
    public sealed class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public sealed class Images : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
                /// <summary>
                /// Always null; Android decodes the image at the URI or throws when it cannot be
                /// opened.
                /// </summary>
                public static Android.Graphics.Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url) => null;
            }
        }
    }
}

namespace Android.Webkit
{
    public abstract class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual string UserAgentString { get; set; }
    }

    public class WebView : Android.Widget.AbsoluteLayout
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new PlainSettings();

        /// <summary>
        /// Nothing is ever loaded, so there is no history and CanGoBack stays false, unlike a real
        /// WebView after navigation.
        /// </summary>
        public bool CanGoBack() => false;
        public void GoBack() { }
        public void LoadData(string data, string mimeType, string encoding) { }
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { }
        public void LoadUrl(string url) { }
        public void SetWebViewClient(WebViewClient client) { }

        private sealed class PlainSettings : WebSettings
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public interface ITransformationMethod : IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class SingleLineTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        public static Java.Text.DateFormat GetTimeFormat(Context context) => new Java.Text.DateFormat();
    }

    public class DateUtils : Java.Lang.Object
    {
        public const long SecondInMillis = 1000;
        /// <summary>
        /// Always empty; Android returns a readable span such as a count of minutes ago.
        /// </summary>
        public static string GetRelativeTimeSpanString(long time, long now, long minResolution) => string.Empty;
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateChecked = 16842912;
            public const int TextAllCaps = 16843660;
            public const int TextColor = 16842904;
            public const int TextSize = 16842901;
        }

        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Text1 = 16908308;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
