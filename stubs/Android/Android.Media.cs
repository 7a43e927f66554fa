// Stand-in for Mono.Android's Android.Media namespaces (Android.Media, Android.Media.Audiofx), plain
// bodies: no audio device; an AudioTrack accepts what it is given and plays nothing; audio focus is
// granted, and its listener kept, until the host takes focus away or gives it back; a MediaPlayer
// never prepares.
using System;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        public const string ActionAudioBecomingNoisy = "android.media.AUDIO_BECOMING_NOISY";

        private static IOnAudioFocusChangeListener focusListener;

        /// <summary>
        /// Focus is always granted, and the new listener replaces the last one without telling it;
        /// on Android a request can fail, and the previous holder is told of its loss.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, [GeneratedEnum] Stream streamType, [GeneratedEnum] AudioFocus durationHint)
        {
            focusListener = l;
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            if (focusListener == l) focusListener = null;
            return AudioFocusRequest.Granted;
        }

        /// <summary>
        /// A call or another app takes audio focus (Loss, LossTransient, LossTransientCanDuck) or
        /// gives it back (Gain) (host side): the listener that holds focus hears it on the main
        /// thread. After a Loss it holds focus no more.
        /// </summary>
        public static void ChangeFocus(AudioFocus change)
        {
            var listener = focusListener;
            if (change == AudioFocus.Loss) focusListener = null;
            if (listener != null) Android.OS.Looper.MainLooper.Invoke(() => listener.OnAudioFocusChange(change));
        }

        public interface IOnAudioFocusChangeListener : IJavaObject
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }
    }

    public enum AudioFocus
    {
        None = 0,
        Gain = 1,
        GainTransient = 2,
        GainTransientMayDuck = 3,
        Loss = -1,
        LossTransient = -2,
        LossTransientCanDuck = -3
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
        Delayed = 2
    }

    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5
    }

    public enum Encoding
    {
        Default = 1,
        Pcm16bit = 2,
        Pcm8bit = 3,
        PcmFloat = 4
    }

    [Flags]
    public enum ChannelOut
    {
        Mono = 4,
        Stereo = 12
    }

    public enum AudioTrackMode
    {
        Static = 0,
        Stream = 1
    }

    public enum WriteMode
    {
        Blocking = 0,
        NonBlocking = 1
    }

    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8
    }

    public class AudioAttributes : Java.Lang.Object
    {
    }

    public class AudioFormat : Java.Lang.Object
    {
    }

    public enum AudioTrackState
    {
        Uninitialized = 0,
        Initialized = 1,
        NoStaticData = 2
    }

    public enum TrackStatus
    {
        Success = 0,
        Error = -1
    }

    public class AudioTrack : Java.Lang.Object
    {
        public AudioTrack(AudioAttributes attributes, AudioFormat format, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode, int sessionId) { }
        public AudioTrack([GeneratedEnum] Stream streamType, int sampleRateInHz, [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode) { }
        public AudioTrack([GeneratedEnum] Stream streamType, int sampleRateInHz, [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode, int sessionId) { }
        protected AudioTrack(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Always Uninitialized, even right after construction; on Android a track built with valid
        /// arguments reports Initialized.
        /// </summary>
        public AudioTrackState State => AudioTrackState.Uninitialized;
        public int SampleRate => 0;
        public ChannelOut ChannelConfiguration => ChannelOut.Stereo;
        public Encoding AudioFormat => Encoding.Pcm16bit;
        public int PlaybackHeadPosition => 0;

        /// <summary>
        /// Always 0; Android returns a positive size for a supported configuration and a negative
        /// error code otherwise.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat) => 0;
        public TrackStatus SetNotificationMarkerPosition(int markerInFrames) => TrackStatus.Success;
        public virtual void Stop() { }
        public virtual void Release() { }
        public TrackStatus SetPositionNotificationPeriod(int periodInFrames) => TrackStatus.Success;

        /// <summary>
        /// Each Write overload here claims the whole requested count and keeps no data, so
        /// PlaybackHeadPosition never moves; Android returns the amount actually queued or a
        /// negative error.
        /// </summary>
        public virtual int Write(Java.Nio.ByteBuffer audioData, int sizeInBytes, [GeneratedEnum] WriteMode writeMode) => sizeInBytes;
        public virtual int Write(byte[] audioData, int offsetInBytes, int sizeInBytes) => sizeInBytes;
        public virtual int Write(float[] audioData, int offsetInFloats, int sizeInFloats, [GeneratedEnum] WriteMode writeMode) => sizeInFloats;
        public virtual int Write(short[] audioData, int offsetInShorts, int sizeInShorts) => sizeInShorts;
        public virtual void SetPlaybackPositionUpdateListener(IOnPlaybackPositionUpdateListener listener) { }

        public interface IOnPlaybackPositionUpdateListener : IJavaObject
        {
            void OnMarkerReached(AudioTrack track);
            void OnPeriodicNotification(AudioTrack track);
        }
    }

    public enum MediaError
    {
        Unknown = 1,
        ServerDied = 100
    }

    public enum MediaInfo
    {
        Unknown = 1
    }

    public sealed class MediaCodecList : Java.Lang.Object
    {
        public static int CodecCount => 0;
        public static MediaCodecInfo GetCodecInfoAt(int index) => null;
    }

    public sealed class MediaCodecInfo : Java.Lang.Object
    {
        public bool IsEncoder => false;
        public string Name => null;
        public string[] GetSupportedTypes() => new string[0];
    }

    public class MediaPlayer : Java.Lang.Object
    {
        public int CurrentPosition => 0;
        public int Duration => 0;

        public event EventHandler Completion;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<InfoEventArgs> Info;
        public event EventHandler Prepared;

        public void Reset() { }
        public void SetAudioStreamType([GeneratedEnum] Stream streamtype) { }
        public Task SetDataSourceAsync(string path) => Task.CompletedTask;
        /// <summary>
        /// Prepared and Error are never raised in this stub; Android raises one of them when
        /// preparation ends.
        /// </summary>
        public void PrepareAsync() { }
        public void Start() { }
        public void Pause() { }
        public void Stop() { }
        public void Release() { }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(bool handled, MediaPlayer mp, MediaError what, int extra) { Handled = handled; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaError What { get; }
            public int Extra { get; }
        }

        public class InfoEventArgs : EventArgs
        {
            public InfoEventArgs(bool handled, MediaPlayer mp, MediaInfo what, int extra) { Handled = handled; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaInfo What { get; }
            public int Extra { get; }
        }
    }

    public sealed class MediaMetadata : Java.Lang.Object
    {
        public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
        public const string MetadataKeyArt = "android.media.metadata.ART";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
        public const string MetadataKeyDisplaySubtitle = "android.media.metadata.DISPLAY_SUBTITLE";
        public const string MetadataKeyDisplayTitle = "android.media.metadata.DISPLAY_TITLE";
        public const string MetadataKeyDuration = "android.media.metadata.DURATION";
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string filename) { }
        /// <summary>
        /// Always returns defaultValue without reading the file; Android returns the tag's stored
        /// value when the image has one.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
    }

    [Flags]
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public class RingtoneManager : Java.Lang.Object
    {
        /// <summary>
        /// Null for every type; Android returns the settings URI of the default sound.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri([GeneratedEnum] RingtoneType type) => null;
    }
}

namespace Android.Media.Audiofx
{
    public class AudioEffect : Java.Lang.Object
    {
        public const string ActionCloseAudioEffectControlSession = "android.media.action.CLOSE_AUDIO_EFFECT_CONTROL_SESSION";
        public const string ActionOpenAudioEffectControlSession = "android.media.action.OPEN_AUDIO_EFFECT_CONTROL_SESSION";
        public const string ExtraAudioSession = "android.media.extra.AUDIO_SESSION";
        public const string ExtraPackageName = "android.media.extra.PACKAGE_NAME";
    }
}
