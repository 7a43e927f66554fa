// Stand-in for the ExoPlayer 2 Xamarin binding (Com.Google.Android.Exoplayer2 and its Source, Upstream,
// Extractor and Trackselection namespaces): nothing plays. What the app queues stays readable:
// ExoPlayerFactory.Players lists the players made, SimpleExoPlayer.MediaSource is the source handed to
// Prepare, SimpleExoPlayer.Listeners the listeners added, DynamicConcatenatingMediaSource.MediaSources
// the queued sources, ExtractorMediaSource.Uri the track's address; each player has an audio session
// of its own (never 0). No event is raised: whoever plays
// the engine's part calls the listeners (and sets CurrentPeriodIndex).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2
{
    public abstract class Player : Java.Lang.Object
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
        public const int DiscontinuityReasonPeriodTransition = 0;
        public const int DiscontinuityReasonSeek = 1;
        public const int TimelineChangeReasonDynamic = 2;
    }

    public interface IPlayerEventListener : IJavaObject
    {
    }

    public abstract class PlayerDefaultEventListener : Java.Lang.Object, IPlayerEventListener
    {
        public virtual void OnPlayerError(ExoPlaybackException error) { }
        public virtual void OnPlayerStateChanged(bool playWhenReady, int playbackState) { }
        public virtual void OnPositionDiscontinuity(int reason) { }
        public virtual void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest, int reason) { }
    }

    public abstract class Timeline : Java.Lang.Object
    {
        /// <summary>
        /// Every timeline reports empty in this stub, unlike ExoPlayer, where IsEmpty is true only
        /// for a timeline with no windows.
        /// </summary>
        public bool IsEmpty => true;
    }

    public sealed class ExoPlaybackException : Java.Lang.Exception
    {
    }

    public sealed class IllegalSeekPositionException : Java.Lang.IllegalStateException
    {
    }

    public interface IRenderersFactory : IJavaObject
    {
    }

    public interface ILoadControl : IJavaObject
    {
    }

    public class DefaultRenderersFactory : Java.Lang.Object, IRenderersFactory
    {
        public DefaultRenderersFactory(Context context) { }
    }

    public class DefaultLoadControl : Java.Lang.Object, ILoadControl
    {
    }

    public sealed class ExoPlayerFactory : Java.Lang.Object
    {
        private static readonly List<SimpleExoPlayer> players = new List<SimpleExoPlayer>();

        /// <summary>
        /// The players made so far, in order.
        /// </summary>
        public static IReadOnlyList<SimpleExoPlayer> Players { get { lock (players) return players.ToArray(); } }

        /// <summary>
        /// The factory's arguments are ignored here, while ExoPlayer builds the player from them.
        /// </summary>
        public static SimpleExoPlayer NewSimpleInstance(IRenderersFactory renderersFactory, ITrackSelector trackSelector, ILoadControl loadControl)
        {
            var player = new SimpleExoPlayer();
            lock (players) players.Add(player);
            return player;
        }
    }

    public class SimpleExoPlayer : Java.Lang.Object
    {
        /// <summary>
        /// The source last handed to Prepare.
        /// </summary>
        public IMediaSource MediaSource { get; private set; }

        private readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();

        /// <summary>
        /// The listeners added and not removed.
        /// </summary>
        public IReadOnlyList<IPlayerEventListener> Listeners { get { lock (listeners) return listeners.ToArray(); } }

        public bool PlayWhenReady { get; set; }
        public float Volume { get; set; }
        private static int audioSessions;

        /// <summary>
        /// Each player's own audio session, never 0.
        /// </summary>
        public int AudioSessionId { get; } = System.Threading.Interlocked.Increment(ref audioSessions);
        /// <summary>
        /// Window index, position and duration are fixed at 0 in this stub, unlike ExoPlayer, where
        /// they follow the prepared media and playback.
        /// </summary>
        public int CurrentWindowIndex => 0;
        public int CurrentPeriodIndex { get; set; }
        public long CurrentPosition => 0;
        public long Duration => 0;

        public void AddListener(IPlayerEventListener listener) { lock (listeners) listeners.Add(listener); }
        public void RemoveListener(IPlayerEventListener listener) { lock (listeners) listeners.Remove(listener); }
        /// <summary>
        /// Prepare only records the source here, while ExoPlayer starts loading it and reports
        /// state changes to the listeners.
        /// </summary>
        public void Prepare(IMediaSource mediaSource) { MediaSource = mediaSource; }
        /// <summary>
        /// Seeking, stopping and releasing do nothing in this stub, while ExoPlayer moves the
        /// position, halts playback and frees its resources.
        /// </summary>
        public void SeekTo(long positionMs) { }
        public void SeekTo(int windowIndex, long positionMs) { }
        public void Stop() { }
        public void Release() { }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource : IJavaObject
    {
    }

    public interface IMediaSourceEventListener : IJavaObject
    {
    }

    public sealed class MediaSourceMediaPeriodId : Java.Lang.Object
    {
    }

    public sealed class MediaSourceEventListenerLoadEventInfo : Java.Lang.Object
    {
    }

    public sealed class MediaSourceEventListenerMediaLoadData : Java.Lang.Object
    {
    }

    public sealed class DynamicConcatenatingMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly List<IMediaSource> mediaSources = new List<IMediaSource>();

        /// <summary>
        /// The queued sources, in play order.
        /// </summary>
        public IReadOnlyList<IMediaSource> MediaSources { get { lock (mediaSources) return mediaSources.ToArray(); } }

        public int Size { get { lock (mediaSources) return mediaSources.Count; } }

        public void AddMediaSource(IMediaSource mediaSource) { lock (mediaSources) mediaSources.Add(mediaSource); }
        public void AddMediaSource(int index, IMediaSource mediaSource) { lock (mediaSources) mediaSources.Insert(index, mediaSource); }
        public void RemoveMediaSource(int index) { lock (mediaSources) mediaSources.RemoveAt(index); }
        public void ReleaseSource(Java.Lang.Object listener) { }
    }

    public sealed class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        /// <summary>
        /// Only the uri is kept, and the other arguments are ignored, while ExoPlayer uses them to
        /// load the media and report on it.
        /// </summary>
        public ExtractorMediaSource(global::Android.Net.Uri uri, IDataSourceFactory dataSourceFactory, Extractor.IExtractorsFactory extractorsFactory,
            int minLoadableRetryCount, Handler eventHandler, Java.Lang.Object eventListener, string customCacheKey, int continueLoadingCheckIntervalBytes)
        {
            Uri = uri;
        }

        /// <summary>
        /// The address of the media this source reads.
        /// </summary>
        public global::Android.Net.Uri Uri { get; }

        public void AddEventListener(Handler handler, IMediaSourceEventListener eventListener) { }
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory : IJavaObject
    {
    }

    public interface ITransferListener : IJavaObject
    {
    }

    public sealed class DefaultBandwidthMeter : Java.Lang.Object, ITransferListener
    {
    }

    public sealed class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultDataSourceFactory(Context context, string userAgent, ITransferListener listener) { }
    }
}

namespace Com.Google.Android.Exoplayer2.Extractor
{
    public interface IExtractorsFactory : IJavaObject
    {
    }

    public sealed class DefaultExtractorsFactory : Java.Lang.Object, IExtractorsFactory
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public interface ITrackSelector : IJavaObject
    {
    }

    public class DefaultTrackSelector : Java.Lang.Object, ITrackSelector
    {
    }
}

// Namespaces BasePlayer imports without using a type from them; a namespace with no type is not written
// to the assembly, so each holds one internal placeholder.
namespace Com.Google.Android.Exoplayer2.Video
{
    internal static class __NamespacePlaceholder
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    internal static class __NamespacePlaceholder
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Text
{
    internal static class __NamespacePlaceholder
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Hls
{
    internal static class __NamespacePlaceholder
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream.Cache
{
    internal static class __NamespacePlaceholder
    {
    }
}
