// Stand-in for the Android Support media library (Android.Support.V4.Media, .Session, .App), plain
// bodies; builders return themselves.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V4.Media
{
    public class MediaBrowserCompat : Java.Lang.Object
    {
        public class MediaItem : Java.Lang.Object
        {
            public const int FlagBrowsable = 1;
            public const int FlagPlayable = 2;
            public MediaItem(MediaDescriptionCompat description, int flags) { Description = description; Flags = flags; }
            public MediaDescriptionCompat Description { get; }
            public int Flags { get; }
        }
    }

    public sealed class MediaDescriptionCompat : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetTitle(string title) => this;
            public Builder SetDescription(string description) => this;
            public Builder SetMediaId(string mediaId) => this;
            public Builder SetIconUri(Android.Net.Uri iconUri) => this;
            public Builder SetExtras(Bundle extras) => this;
            public MediaDescriptionCompat Build() => new MediaDescriptionCompat();
        }
    }

    public sealed class MediaMetadataCompat : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder PutString(string key, string value) => this;
            public Builder PutLong(string key, long value) => this;
            public Builder PutBitmap(string key, Bitmap value) => this;
            public MediaMetadataCompat Build() => new MediaMetadataCompat();
        }
    }

    public abstract class MediaBrowserServiceCompat : Service
    {
        public Android.Support.V4.Media.Session.MediaSessionCompat.Token SessionToken { get; set; }

        public override IBinder OnBind(Intent intent) => null;
        public abstract BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints);
        public abstract void OnLoadChildren(string parentId, Result result);
        public void NotifyChildrenChanged(string parentId) { }

        public sealed class BrowserRoot : Java.Lang.Object
        {
            public BrowserRoot(string rootId, Bundle extras) { RootId = rootId; }
            public string RootId { get; }
        }

        public class Result : Java.Lang.Object
        {
            public void SendResult(Java.Lang.Object result) { }
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        public MediaSessionCompat(Context context, string tag) { }

        public bool Active { get; set; }
        public Token SessionToken { get; } = new Token();

        public void SetCallback(Callback callback) { }
        public void SetFlags(int flags) { }
        public void SetMediaButtonReceiver(PendingIntent mbr) { }
        public void SetMetadata(MediaMetadataCompat metadata) { }
        public void SetPlaybackState(PlaybackStateCompat state) { }
        public void Release() { }

        public sealed class Token : Java.Lang.Object
        {
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnFastForward() { }
            public virtual bool OnMediaButtonEvent(Intent mediaButtonEvent) => false;
            public virtual void OnPause() { }
            public virtual void OnPlay() { }
            public virtual void OnPlayFromMediaId(string mediaId, Bundle extras) { }
            public virtual void OnPlayFromSearch(string query, Bundle extras) { }
            public virtual void OnPlayFromUri(Android.Net.Uri uri, Bundle extras) { }
            public virtual void OnRewind() { }
            public virtual void OnSkipToNext() { }
            public virtual void OnSkipToPrevious() { }
            public virtual void OnStop() { }
        }
    }

    public sealed class PlaybackStateCompat : Java.Lang.Object
    {
        public const long ActionStop = 1;
        public const long ActionPause = 2;
        public const long ActionPlay = 4;
        public const long ActionSkipToPrevious = 16;
        public const long ActionSkipToNext = 32;
        public const long ActionPlayPause = 512;
        public const long ActionPlayFromSearch = 2048;
        public const int StateStopped = 1;
        public const int StatePlaying = 3;
        public const int StateBuffering = 6;
        public const int StateError = 7;
        public const int ErrorCodeAuthenticationExpired = 3;

        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetActions(long capabilities) => this;
            public Builder SetState(int state, long position, float playbackSpeed) => this;
            public Builder SetErrorMessage(int errorCode, string errorMessage) => this;
            public PlaybackStateCompat Build() => new PlaybackStateCompat();
        }
    }

    public class MediaButtonReceiver : Android.Content.BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent) { }
        public static PendingIntent BuildMediaButtonPendingIntent(Context context, long action) => new PendingIntent();
    }
}

namespace Android.Support.V4.Media.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class MediaStyle : Android.Support.V4.App.NotificationCompat.Style
        {
            public MediaStyle() { }
            public MediaStyle(Android.Support.V4.App.NotificationCompat.Builder builder) { }
            public MediaStyle SetMediaSession(Android.Support.V4.Media.Session.MediaSessionCompat.Token token) => this;
            public MediaStyle SetShowActionsInCompactView(params int[] actions) => this;
        }
    }
}
