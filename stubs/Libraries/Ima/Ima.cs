// Stand-in for the Google IMA SDK's Xamarin binding (Com.Google.Ads.Interactivemedia.V3.Api and .Player):
// the types the app's own VAST ad classes implement or use. Java enum values are distinct plain objects.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;

namespace Com.Google.Ads.Interactivemedia.V3.Api
{
    /// <summary>
    /// Only some of the SDK's event types are defined; each is a distinct object, so values compare
    /// by reference like Java enum constants.
    /// </summary>
    public sealed class AdEventAdEventType : Java.Lang.Object
    {
        public static AdEventAdEventType AdBreakEnded { get; } = new AdEventAdEventType("AD_BREAK_ENDED");
        public static AdEventAdEventType AdBreakStarted { get; } = new AdEventAdEventType("AD_BREAK_STARTED");
        public static AdEventAdEventType AdProgress { get; } = new AdEventAdEventType("AD_PROGRESS");
        public static AdEventAdEventType AllAdsCompleted { get; } = new AdEventAdEventType("ALL_ADS_COMPLETED");
        public static AdEventAdEventType Clicked { get; } = new AdEventAdEventType("CLICKED");
        public static AdEventAdEventType Completed { get; } = new AdEventAdEventType("COMPLETED");
        public static AdEventAdEventType ContentPauseRequested { get; } = new AdEventAdEventType("CONTENT_PAUSE_REQUESTED");
        public static AdEventAdEventType ContentResumeRequested { get; } = new AdEventAdEventType("CONTENT_RESUME_REQUESTED");
        public static AdEventAdEventType FirstQuartile { get; } = new AdEventAdEventType("FIRST_QUARTILE");
        public static AdEventAdEventType Loaded { get; } = new AdEventAdEventType("LOADED");
        public static AdEventAdEventType Log { get; } = new AdEventAdEventType("LOG");
        public static AdEventAdEventType Midpoint { get; } = new AdEventAdEventType("MIDPOINT");
        public static AdEventAdEventType Paused { get; } = new AdEventAdEventType("PAUSED");
        public static AdEventAdEventType Resumed { get; } = new AdEventAdEventType("RESUMED");
        public static AdEventAdEventType Skipped { get; } = new AdEventAdEventType("SKIPPED");
        public static AdEventAdEventType Started { get; } = new AdEventAdEventType("STARTED");
        public static AdEventAdEventType ThirdQuartile { get; } = new AdEventAdEventType("THIRD_QUARTILE");

        private readonly string name;
        private AdEventAdEventType(string name) { this.name = name; }
        public string Name() => name;
        public override string ToString() => name;
    }

    public sealed class AdError : Java.Lang.Exception
    {
        public AdError(AdErrorType errorType, AdErrorCode errorCode, string message) : base(message)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
        }

        public AdErrorType ErrorType { get; }
        public AdErrorCode ErrorCode { get; }

        public sealed class AdErrorType : Java.Lang.Object
        {
            /// <summary>
            /// Only Load is defined, where the SDK has several error types.
            /// </summary>
            public static AdErrorType Load { get; } = new AdErrorType("LOAD");

            private readonly string name;
            private AdErrorType(string name) { this.name = name; }
            public override string ToString() => name;
        }

        public sealed class AdErrorCode : Java.Lang.Object
        {
            /// <summary>
            /// Only FailedToRequestAds is defined, where the SDK has many error codes.
            /// </summary>
            public static AdErrorCode FailedToRequestAds { get; } = new AdErrorCode("FAILED_TO_REQUEST_ADS");

            private readonly string name;
            private AdErrorCode(string name) { this.name = name; }
            public override string ToString() => name;
        }
    }

    public interface IAd : IJavaObject
    {
        string AdId { get; }
    }

    public interface IAdPodInfo : IJavaObject
    {
    }

    public interface IUiElement : IJavaObject
    {
    }

    public interface IAdEvent : IJavaObject
    {
        IAd Ad { get; }
        IDictionary<string, string> AdData { get; }
        AdEventAdEventType Type { get; }
    }

    public interface IAdEventAdEventListener : IJavaObject
    {
        void OnAdEvent(IAdEvent adEvent);
    }

    public interface IAdErrorEvent : IJavaObject
    {
        AdError Error { get; }
    }

    public interface IAdErrorEventAdErrorListener : IJavaObject
    {
        void OnAdError(IAdErrorEvent adErrorEvent);
    }

    public interface IAdDisplayContainer : IJavaObject
    {
        global::Android.Views.ViewGroup AdContainer { get; set; }
    }

    public interface ICompanionAdSlot : IJavaObject
    {
    }

    public interface IAdsRequest : IJavaObject
    {
        IAdDisplayContainer AdDisplayContainer { get; set; }
        string AdTagUrl { get; set; }
        string AdsResponse { get; set; }
        Java.Lang.Object UserRequestContext { get; set; }
        string GetExtraParameter(string key);
        void SetExtraParameter(string key, string value);
    }

    public interface IAdsRenderingSettings : IJavaObject
    {
    }

    public interface IStreamRequest : IJavaObject
    {
    }

    public interface IStreamManager : IJavaObject
    {
    }

    public interface IAdsManager : IJavaObject
    {
        VideoProgressUpdate AdProgress { get; }
        void AddAdErrorListener(IAdErrorEventAdErrorListener listener);
        void AddAdEventListener(IAdEventAdEventListener listener);
        void Destroy();
        void DiscardAdBreak();
        void Init();
        void Pause();
        void Resume();
        void Start();
    }

    public interface IAdsManagerLoadedEvent : IJavaObject
    {
        IAdsManager AdsManager { get; }
    }

    public interface IAdsLoaderAdsLoadedListener : IJavaObject
    {
        void OnAdsManagerLoaded(IAdsManagerLoadedEvent adsManagerLoadedEvent);
    }

    public interface IAdsLoader : IJavaObject
    {
        void AddAdErrorListener(IAdErrorEventAdErrorListener listener);
        void AddAdsLoadedListener(IAdsLoaderAdsLoadedListener listener);
        void RequestAds(IAdsRequest request);
    }

    public sealed class ImaSdkSettings : Java.Lang.Object
    {
    }
}

namespace Com.Google.Ads.Interactivemedia.V3.Api.Player
{
    public class VideoProgressUpdate : Java.Lang.Object
    {
        public static VideoProgressUpdate VideoTimeNotReady { get; } = new VideoProgressUpdate(-1, -1);

        public VideoProgressUpdate(long currentTimeMs, long durationMs)
        {
            CurrentTime = currentTimeMs / 1000f;
            Duration = durationMs / 1000f;
        }

        public float CurrentTime { get; }
        public float Duration { get; }
    }

    /// <summary>
    /// This interface has no members here, unlike the SDK's interface, which declares methods to
    /// load, play, pause, resume and stop ads and to add and remove callbacks.
    /// </summary>
    public interface IVideoAdPlayer : IJavaObject
    {
    }

    public interface IContentProgressProvider : IJavaObject
    {
    }
}
