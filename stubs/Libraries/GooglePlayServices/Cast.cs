// Stand-in for Google Play services' Cast Xamarin bindings (Android.Gms.Cast, Android.Gms.Cast.Framework):
// no cast device is ever found; CastContext.GetSharedInstance gives none, which the app reads as
// casting unavailable. Builders return themselves.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Gms.Common.Apis;

namespace Android.Gms.Cast
{
    public sealed class CastDevice : Java.Lang.Object
    {
        /// <summary>
        /// GetFromBundle always gives null in this stub, where Play services reads the device from
        /// the bundle.
        /// </summary>
        public static CastDevice GetFromBundle(Bundle extras) => null;
        public string FriendlyName => null;
    }

    public sealed class CastMediaControlIntent : Java.Lang.Object
    {
        public static string CategoryForCast(string applicationId) => "com.google.android.gms.cast.CATEGORY_CAST/" + applicationId;
    }

    public sealed class LaunchOptions : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetRelaunchIfRunning(bool relaunchIfRunning) => this;
            public LaunchOptions Build() => new LaunchOptions();
        }
    }

    public sealed class CastClass : Java.Lang.Object
    {
        public static Api API { get; } = new Api();
        public static ICastApi CastApi { get; } = new PlainCastApi();

        public interface ICastApi : IJavaObject
        {
            double GetVolume(GoogleApiClient client);
            void SetVolume(GoogleApiClient client, double volume);
            PendingResult LaunchApplication(GoogleApiClient client, string applicationId, LaunchOptions launchOptions);
            PendingResult JoinApplication(GoogleApiClient client, string applicationId, string sessionId);
            PendingResult LeaveApplication(GoogleApiClient client);
            PendingResult StopApplication(GoogleApiClient client, string sessionId);
            PendingResult SendMessage(GoogleApiClient client, string @namespace, string message);
            void SetMessageReceivedCallbacks(GoogleApiClient client, string @namespace, IMessageReceivedCallback callbacks);
            void RemoveMessageReceivedCallbacks(GoogleApiClient client, string @namespace);
        }

        private sealed class PlainCastApi : Java.Lang.Object, ICastApi
        {
            /// <summary>
            /// Volume reads as 0 and SetVolume changes nothing.
            /// </summary>
            public double GetVolume(GoogleApiClient client) => 0;
            public void SetVolume(GoogleApiClient client, double volume) { }
            /// <summary>
            /// Each call that returns a PendingResult gives null here, so calling SetResultCallback
            /// on it throws NullReferenceException; Play services returns a pending result that
            /// later calls back.
            /// </summary>
            public PendingResult LaunchApplication(GoogleApiClient client, string applicationId, LaunchOptions launchOptions) => null;
            public PendingResult JoinApplication(GoogleApiClient client, string applicationId, string sessionId) => null;
            public PendingResult LeaveApplication(GoogleApiClient client) => null;
            public PendingResult StopApplication(GoogleApiClient client, string sessionId) => null;
            public PendingResult SendMessage(GoogleApiClient client, string @namespace, string message) => null;
            public void SetMessageReceivedCallbacks(GoogleApiClient client, string @namespace, IMessageReceivedCallback callbacks) { }
            public void RemoveMessageReceivedCallbacks(GoogleApiClient client, string @namespace) { }
        }

        public interface IMessageReceivedCallback : IJavaObject
        {
            void OnMessageReceived(CastDevice castDevice, string @namespace, string message);
        }

        public interface IApplicationConnectionResult : IResult
        {
            string SessionId { get; }
        }

        public class Listener : Java.Lang.Object
        {
            public virtual void OnApplicationDisconnected(int statusCode) { }
        }

        public sealed class CastOptions : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public Builder(CastDevice castDevice, Listener castListener) { }
                public CastOptions Build() => new CastOptions();
            }
        }
    }

    public class RemoteMediaPlayer : Java.Lang.Object, CastClass.IMessageReceivedCallback
    {
        public string Namespace => "urn:x-cast:com.google.cast.media";
        public MediaStatus MediaStatus => null;
        public MediaInfo MediaInfo => null;

        public PendingResult RequestStatus(GoogleApiClient apiClient) => null;
        /// <summary>
        /// Listeners are not stored and are never called, and MediaStatus and MediaInfo stay null,
        /// unlike the Cast SDK, which reports updates from the receiver.
        /// </summary>
        public void SetOnStatusUpdatedListener(IOnStatusUpdatedListener listener) { }
        public void SetOnMetadataUpdatedListener(IOnMetadataUpdatedListener listener) { }
        public void OnMessageReceived(CastDevice castDevice, string @namespace, string message) { }

        public interface IOnStatusUpdatedListener : IJavaObject
        {
            void OnStatusUpdated();
        }

        public interface IOnMetadataUpdatedListener : IJavaObject
        {
            void OnMetadataUpdated();
        }

        public interface IMediaChannelResult : IResult
        {
        }
    }

    public class MediaStatus : Java.Lang.Object
    {
    }

    public sealed class MediaInfo : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Cast.Framework
{
    public static class CastState
    {
        public const int NoDevicesAvailable = 1;
    }

    public interface ICastStateListener : IJavaObject
    {
        void OnCastStateChanged(int newState);
    }

    public interface IOptionsProvider : IJavaObject
    {
        IList<SessionProvider> GetAdditionalSessionProviders(Context appContext);
        CastOptions GetCastOptions(Context appContext);
    }

    public abstract class SessionProvider : Java.Lang.Object
    {
    }

    public class CastContext : Java.Lang.Object
    {
        /// <summary>
        /// GetSharedInstance always gives null in this stub, whereas the Cast framework returns its
        /// shared context.
        /// </summary>
        public static CastContext GetSharedInstance(Context context) => null;
        public void AddCastStateListener(ICastStateListener listener) { }
    }

    public class CastOptions : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetReceiverApplicationId(string receiverApplicationId) => this;
            public CastOptions Build() => new CastOptions();
        }
    }
}
