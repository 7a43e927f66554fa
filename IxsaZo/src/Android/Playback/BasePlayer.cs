/*
 * Base for Android players that get audio focus through a bound playback service and announce
 * their audio session to equalizer apps. RequestAudioFocus either answers at once from an already
 * bound service, or starts a bind whose connection callback answers the same pending task. Stop
 * cancels that task, and Dispose tears the binding down. The shared state is the pending
 * TaskCompletionSource: each path that completes it also clears it, so the next request starts
 * fresh. Subclasses call OpenAudioEffectSession once they know their session id, and Dispose
 * closes that session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Media.Audiofx;
using Android.OS;
using Android.Support.V4.Content;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Com.Google.Android.Exoplayer2.Text;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Upstream.Cache;
using Com.Google.Android.Exoplayer2.Util;
using Com.Google.Android.Exoplayer2.Video;
using IxsaZo.Android.Services;
using IxsaZo.Logging;
using IxsaZo.Playback;
using Exception = System.Exception;
using ThreadPriority = System.Threading.ThreadPriority;
using Timer = System.Timers.Timer;
using AndroidApp = Android.App.Application;

namespace IxsaZo.Android.Playback
{
	public abstract class BasePlayer : IDisposable
	{
		public event EventHandler Disposed;

		private readonly Context context;
		private readonly ServiceConnection binder;
		private readonly Logger logger = LogManager.GetLogger("BasePlayer");

		protected BasePlayer(Context context)
		{
			this.context = context;
			AndroidApp = (Application)context.ApplicationContext;

			binder = new ServiceConnection(context);
			binder.Connected += BinderOnConnected;
			binder.Disconnected += BinderOnDisconnected;
		}

		public AudioPlayer AudioPlayer { get; set; }
		protected Application AndroidApp { get; private set; }
		/// <summary>
		/// Non-null only while a focus request is pending; every caller in that window gets this
		/// same task.
		/// </summary>
		protected TaskCompletionSource<bool> RequestAudioFocusTcs { get; set; }
		protected PlaybackService PlaybackService { get { return binder.PlaybackService; } }
		protected IxsaZoApplication App { get { return ((Application)context).App; } }
		protected virtual bool IsPlaying { get; set; }
		protected int AudioSessionId { get; set; }

		public virtual Task<bool> RequestAudioFocus()
		{
			// A second call while a request is pending reuses its task instead of binding again or
			// asking the service again.
			if (RequestAudioFocusTcs != null) {
				return RequestAudioFocusTcs.Task;
			}

			// Kept in a local because SetAudioFocusResult below may complete the request and null
			// the property before the return.
			var tcs = RequestAudioFocusTcs = new TaskCompletionSource<bool>();

			if (PlaybackService != null) {
				// Focus already held counts as success without asking the service again.
				SetAudioFocusResult(PlaybackService.Focus == PlaybackService.AudioFocusState.Focused || PlaybackService.RequestAudioFocus());
			} else {
				BindPlaybackService();
			}

			return tcs.Task;
		}

		public virtual void Stop()
		{
			// Callers awaiting a pending request see a canceled task rather than waiting forever.
			RequestAudioFocusTcs?.TrySetCanceled();
			RequestAudioFocusTcs = null;
		}

		public virtual void Dispose()
		{
			// Zero means no session id was ever recorded.
			if (AudioSessionId != 0) {
				CloseAudioEffectSession(AudioSessionId);
			}
			// Unbinds if connected; otherwise marks the bind cancelled so that a late connection
			// is dropped.
			binder.CancelBind();
			binder.Connected -= BinderOnConnected;
			binder.Disconnected -= BinderOnDisconnected;
			Disposed?.Invoke(this, new EventArgs());
		}

		protected virtual void BinderOnConnected(object sender, EventArgs args)
		{
			try {
				// Answers the request that started the bind. If nothing is pending,
				// SetAudioFocusResult returns without doing anything.
				SetAudioFocusResult(PlaybackService.Focus == PlaybackService.AudioFocusState.Focused || PlaybackService.RequestAudioFocus());
			} catch (Exception e) {
				// A failing service call faults the pending task instead of leaving it unanswered.
				RequestAudioFocusTcs?.SetException(e);
				RequestAudioFocusTcs = null;
			}
		}

		protected virtual void BinderOnDisconnected(object sender, EventArgs args)
		{}

		protected void SetAudioFocusResult(bool gotFocus)
		{
			if (RequestAudioFocusTcs == null) {
				return;
			}

			RequestAudioFocusTcs.SetResult(gotFocus);
			RequestAudioFocusTcs = null;
		}

		protected void BindPlaybackService()
		{
			binder.BindService();
		}

		protected void OpenAudioEffectSession(int sessionId)
		{
			// Recorded even when third-party equalizers are disabled, so Dispose still broadcasts
			// a close for this id.
			AudioSessionId = sessionId;

			if (!AndroidApp.EnableThirdPartyEqualizers) {
				logger.Debug("3rd party EQ disabled, aborting OpenAudioEffectSession");
				return;
			}

			logger.Debug("Opening audio effect session for session id: {0}", sessionId);

			// The broadcast names the session id and this package, so an equalizer app can attach
			// effects to this player's audio.
			var intent = new Intent(AudioEffect.ActionOpenAudioEffectControlSession);
			intent.PutExtra(AudioEffect.ExtraAudioSession, sessionId);
			intent.PutExtra(AudioEffect.ExtraPackageName, context.PackageName);
			context.SendBroadcast(intent);
		}

		protected void CloseAudioEffectSession(int sessionId)
		{
			if (sessionId == 0) {
				return;
			}

			var intent = new Intent(AudioEffect.ActionCloseAudioEffectControlSession);
			intent.PutExtra(AudioEffect.ExtraAudioSession, sessionId);
			intent.PutExtra(AudioEffect.ExtraPackageName, context.PackageName);
			context.SendBroadcast(intent);
		}

		/// <summary>
		/// Wraps the Android service binding and tracks whether a bind is in flight and whether the
		/// owner has abandoned it.
		/// </summary>
		private class ServiceConnection : Java.Lang.Object, IServiceConnection
		{
			private readonly Context context;
			/// <summary>
			/// Set from BindService until OnServiceConnected, so repeated binds before the
			/// connection arrives are ignored.
			/// </summary>
			private bool bindRequested;
			/// <summary>
			/// Set by CancelBind and cleared on disconnect; a connection that arrives while it is
			/// set is released at once.
			/// </summary>
			private bool cancelled;

			public ServiceConnection(Context context)
			{
				this.context = context;
			}

			public event EventHandler Connected;
			public event EventHandler Disconnected;

			public PlaybackService PlaybackService { get; private set; }

			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				bindRequested = false;

				// The owner cancelled while the bind was in flight, so the connection is released
				// instead of exposing the service.
				if (cancelled) {
					context.UnbindService(this);
					return;
				}

				// The binder must be the service's own Binder type, or this cast throws.
				PlaybackService = ((PlaybackService.Binder)service).PlaybackService;

				Connected?.Invoke(this, null);
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				Disconnected?.Invoke(this, null);
				PlaybackService = null;
				cancelled = false;
			}

			public void OnBindingDied(ComponentName name)
			{}

			public void OnNullBinding(ComponentName name)
			{}

			public void BindService()
			{
				if (bindRequested) {
					return;
				}

				var serviceIntent = new Intent(context, typeof(PlaybackService));
				// The service is started as well as bound, so its life does not depend on this
				// connection alone.
				ContextCompat.StartForegroundService(context, serviceIntent);
				context.BindService(serviceIntent, this, Bind.AutoCreate);

				bindRequested = true;
			}

			public void CancelBind()
			{
				cancelled = true;

				// Only an established connection is unbound here; one still in flight is released
				// in OnServiceConnected.
				if (PlaybackService != null) {
					context.UnbindService(this);
				}
			}
		}
	}
}
