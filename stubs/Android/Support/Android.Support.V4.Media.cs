// Stand-in for the Android Support media library (Android.Support.V4.Media, .Session, .App), plain
// bodies; builders return themselves. What the app hands the system is kept: a media session its
// callback, metadata and playback state (reached from its token), a description its title, media id
// and extras, a browser's Result what was sent. A media button's pending intent sends the key of its
// action to the app's media button receiver.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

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
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string MediaId { get; private set; }
        public Bundle Extras { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly MediaDescriptionCompat description = new MediaDescriptionCompat();
            public Builder SetTitle(string title) { description.Title = title; return this; }
            public Builder SetDescription(string description) { this.description.Description = description; return this; }
            public Builder SetMediaId(string mediaId) { description.MediaId = mediaId; return this; }
            /// <summary>
            /// The icon uri is dropped here, so the built description has no icon, whereas the
            /// library keeps it in the description.
            /// </summary>
            public Builder SetIconUri(Android.Net.Uri iconUri) => this;
            public Builder SetExtras(Bundle extras) { description.Extras = extras; return this; }
            public MediaDescriptionCompat Build() => description;
        }
    }

    public sealed class MediaMetadataCompat : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values;

        private MediaMetadataCompat(Dictionary<string, object> values) { this.values = values; }

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
        public long GetLong(string key) => values.TryGetValue(key, out var value) && value is long number ? number : 0;
        public Bitmap GetBitmap(string key) => values.TryGetValue(key, out var value) ? value as Bitmap : null;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public Builder PutString(string key, string value) { values[key] = value; return this; }
            public Builder PutLong(string key, long value) { values[key] = value; return this; }
            public Builder PutBitmap(string key, Bitmap value) { values[key] = value; return this; }
            public MediaMetadataCompat Build() => new MediaMetadataCompat(new Dictionary<string, object>(values));
        }
    }

    public abstract class MediaBrowserServiceCompat : Service
    {
        public Android.Support.V4.Media.Session.MediaSessionCompat.Token SessionToken { get; set; }

        /// <summary>
        /// Gives null for every intent, whereas the library returns its browser binder when bound
        /// with the browser service action.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;
        public abstract BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints);
        public abstract void OnLoadChildren(string parentId, Result result);
        /// <summary>
        /// Does nothing here; the library tells connected browsers that the children of parentId
        /// changed so they load them again.
        /// </summary>
        public void NotifyChildrenChanged(string parentId) { }

        public sealed class BrowserRoot : Java.Lang.Object
        {
            /// <summary>
            /// The extras are dropped in this stub, while the library's BrowserRoot keeps them for
            /// the client.
            /// </summary>
            public BrowserRoot(string rootId, Bundle extras) { RootId = rootId; }
            public string RootId { get; }
        }

        public class Result : Java.Lang.Object
        {
            /// <summary>
            /// What the service sent (host side).
            /// </summary>
            public Java.Lang.Object Sent { get; private set; }
            public void SendResult(Java.Lang.Object result) => Sent = result;
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        public MediaSessionCompat(Context context, string tag) { SessionToken = new Token(this); }

        public bool Active { get; set; }
        public Token SessionToken { get; }

        /// <summary>
        /// What the app set (host side).
        /// </summary>
        public Callback SessionCallback { get; private set; }
        public MediaMetadataCompat Metadata { get; private set; }
        public PlaybackStateCompat PlaybackState { get; private set; }

        public void SetCallback(Callback callback) => SessionCallback = callback;
        public void SetFlags(int flags) { }
        /// <summary>
        /// The receiver intent is ignored here, and Release below frees nothing, so a released
        /// session still keeps its callback, metadata and state.
        /// </summary>
        public void SetMediaButtonReceiver(PendingIntent mbr) { }
        public void SetMetadata(MediaMetadataCompat metadata) => Metadata = metadata;
        public void SetPlaybackState(PlaybackStateCompat state) => PlaybackState = state;
        public void Release() { }

        public sealed class Token : Java.Lang.Object
        {
            internal Token(MediaSessionCompat session) { Session = session; }

            /// <summary>
            /// The session it stands for (host side).
            /// </summary>
            public MediaSessionCompat Session { get; }
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnFastForward() { }
            /// <summary>
            /// Always false here without looking at the key, while the library's default reads the
            /// key event and calls OnPlay, OnPause, OnSkipToNext and the like, returning true when
            /// it handled it.
            /// </summary>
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

        public long Actions { get; private set; }
        public int State { get; private set; }
        public long Position { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private long actions, position;
            private int state, errorCode;
            private string errorMessage;
            public Builder SetActions(long capabilities) { actions = capabilities; return this; }
            /// <summary>
            /// The playback speed is dropped in this stub, while the library's state keeps it along
            /// with its update time.
            /// </summary>
            public Builder SetState(int state, long position, float playbackSpeed) { this.state = state; this.position = position; return this; }
            public Builder SetErrorMessage(int errorCode, string errorMessage) { this.errorCode = errorCode; this.errorMessage = errorMessage; return this; }
            public PlaybackStateCompat Build() => new PlaybackStateCompat { Actions = actions, State = state, Position = position, ErrorCode = errorCode, ErrorMessage = errorMessage };
        }
    }

    public class MediaButtonReceiver : Android.Content.BroadcastReceiver
    {
        /// <summary>
        /// Ignores every broadcast here, whereas the library forwards the media button intent to
        /// the app's media browser service or media session.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }

        /// <summary>
        /// A MEDIA_BUTTON broadcast to the app's receiver of media buttons (the host finds it by its
        /// intent filter) with the key of the action pressed.
        /// </summary>
        public static PendingIntent BuildMediaButtonPendingIntent(Context context, long action)
        {
            // An action outside these six, such as ActionPlayFromSearch (2048), maps to key 0 and
            // still yields an intent here, whereas the library returns null for an action it has
            // no key for.
            Keycode key = action switch
            {
                PlaybackStateCompat.ActionPlay => Keycode.MediaPlay,
                PlaybackStateCompat.ActionPause => Keycode.MediaPause,
                PlaybackStateCompat.ActionPlayPause => Keycode.MediaPlayPause,
                PlaybackStateCompat.ActionStop => Keycode.MediaStop,
                PlaybackStateCompat.ActionSkipToNext => Keycode.MediaNext,
                PlaybackStateCompat.ActionSkipToPrevious => Keycode.MediaPrevious,
                _ => 0
            };
            var intent = new Intent(Intent.ActionMediaButton).SetPackage(context.PackageName);
            intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, key));
            return PendingIntent.GetBroadcast(context, (int)key, intent, 0);
        }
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
            /// <summary>
            /// Neither setter keeps its argument here, whereas the library ties the notification to
            /// the session and shows the listed actions in the compact view.
            /// </summary>
            public MediaStyle SetMediaSession(Android.Support.V4.Media.Session.MediaSessionCompat.Token token) => this;
            public MediaStyle SetShowActionsInCompactView(params int[] actions) => this;
        }
    }
}
