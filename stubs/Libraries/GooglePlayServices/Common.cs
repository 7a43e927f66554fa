// Stand-in for Google Play services' Xamarin bindings, base and common parts (Android.Gms.Common,
// Android.Gms.Common.Apis, Android.Gms.Security, Android.Gms.Ads.Identifier): plain bodies; builders
// return themselves, so chains reach Build().
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// This always gives 0, which equals ConnectionResult.Success, so Play services always read
        /// as available; the library checks the device.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Context context) => 0;
        public virtual bool IsUserResolvableError(int errorCode) => false;
        public virtual string GetErrorString(int errorCode) => null;
        public virtual Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) => null;
    }

    public sealed class GooglePlayServicesNotAvailableException : Java.Lang.Exception
    {
    }
}

namespace Android.Gms.Common.Apis
{
    public interface IResult : IJavaObject
    {
        Statuses Status { get; }
    }

    public interface IResultCallback : IJavaObject
    {
        void OnResult(Java.Lang.Object result);
    }

    public class ResultCallback<TResult> : Java.Lang.Object, IResultCallback where TResult : class, IJavaObject
    {
        private readonly Action<TResult> onResult;
        public ResultCallback(Action<TResult> onResult) { this.onResult = onResult; }
        public void OnResult(Java.Lang.Object result) => onResult?.Invoke(result as TResult);
    }

    public abstract class PendingResult : Java.Lang.Object
    {
        public abstract void SetResultCallback(IResultCallback callback);
    }

    public sealed class Statuses : Java.Lang.Object, IResult
    {
        /// <summary>
        /// IsSuccess is false although StatusCode is 0, whereas in Play services a status code of 0
        /// or below counts as success.
        /// </summary>
        public bool IsSuccess => false;
        public int StatusCode => 0;
        public string StatusMessage => null;
        public Statuses Status => this;
    }

    public sealed class Api : Java.Lang.Object
    {
    }

    public abstract class GoogleApiClient : Java.Lang.Object
    {
        public abstract bool IsConnected { get; }
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void Reconnect();
        public abstract void UnregisterConnectionCallbacks(IConnectionCallbacks listener);
        public abstract void UnregisterConnectionFailedListener(IOnConnectionFailedListener listener);

        public interface IConnectionCallbacks : IJavaObject
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener : IJavaObject
        {
            void OnConnectionFailed(Android.Gms.Common.ConnectionResult result);
        }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public Builder AddApi(Api api) => this;
            public Builder AddApi(Api api, Java.Lang.Object options) => this;
            public Builder AddConnectionCallbacks(IConnectionCallbacks listener) => this;
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) => this;
            public Builder EnableAutoManage(Android.Support.V4.App.FragmentActivity fragmentActivity, IOnConnectionFailedListener unresolvedConnectionFailedListener) => this;
            /// <summary>
            /// The built client never connects: Connect does nothing, IsConnected stays false, and
            /// the registered callbacks are never called.
            /// </summary>
            public GoogleApiClient Build() => new PlainClient();
        }

        private sealed class PlainClient : GoogleApiClient
        {
            public override bool IsConnected => false;
            public override void Connect() { }
            public override void Disconnect() { }
            public override void Reconnect() { }
            public override void UnregisterConnectionCallbacks(IConnectionCallbacks listener) { }
            public override void UnregisterConnectionFailedListener(IOnConnectionFailedListener listener) { }
        }
    }
}

namespace Android.Gms.Security
{
    public class ProviderInstaller : Java.Lang.Object
    {
        public static void InstallIfNeeded(Context context) { }
    }
}

namespace Android.Gms.Ads.Identifier
{
    public class AdvertisingIdClient : Java.Lang.Object
    {
        /// <summary>
        /// This gives null in this stub, where Play services returns the ID info or throws.
        /// </summary>
        public static Info GetAdvertisingIdInfo(Context context) => null;

        public sealed class Info : Java.Lang.Object
        {
            public string Id => null;
            public bool IsLimitAdTrackingEnabled => true;
        }
    }
}
