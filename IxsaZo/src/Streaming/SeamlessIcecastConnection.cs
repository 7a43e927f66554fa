/*
 * Plays an Icecast stream without gaps by feeding audio frames from one or more Connection objects
 * into a shared AudioBuffer and handing them out one at a time through GetNextAudioFrame. A
 * maintenance loop, started by the constructor, runs about once a second until the state is
 * Stopped. On each pass it drops connections on the other network type when the network changes,
 * opens a new connection when none is healthy and the buffer has room, and removes failed ones.
 * When a new connection starts sending during playback, its frames are discarded until one equals
 * the last frame received, so playback resumes from the same point. Playback starts once ten
 * seconds are buffered, and CloseMedia stops everything and raises Complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Logging;
using IxsaZo.Support;
using Math = System.Math;

namespace IxsaZo.Streaming
{
	public class SeamlessIcecastConnection : IDisposable
	{
		/// <summary>
		/// Audio that must be buffered before the state moves from Buffering to Playing; it is also
		/// the 100% mark for buffering progress.
		/// </summary>
		readonly static TimeSpan PrebufferInterval = TimeSpan.FromSeconds(10);

		readonly Logger logger = LogManager.GetLogger("SeamlessIcecastConnection");

		const long MaximumStreamingMemoryUsage = 5 * 1024 * 1024; // 5 MB

		readonly string userAgent;
		readonly long maxBufferBytes;
		readonly long reconnectBelowBufferBytes;

		readonly IStreamProvider playerDelegate;
		long currentTimestamp;

		/// <summary>
		/// Used three ways: a connection with no parsed frame for this long is not Healthy, an
		/// establishing connection younger than this is waited for, and these seconds are added to
		/// the burst size requested by a new connection.
		/// </summary>
		readonly static TimeSpan ReconnectAfterInterval = TimeSpan.FromSeconds(10);
		/// <summary>
		/// Shortest gap allowed between two connection attempts.
		/// </summary>
		readonly static TimeSpan MinimumConnectInterval = TimeSpan.FromSeconds(5);

		readonly static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
		readonly static TimeSpan ReadTimeout = TimeSpan.FromSeconds(30);

		/// <summary>
		/// How long no connection may be healthy before playback is given up.
		/// </summary>
		readonly static TimeSpan ErrorTimeout = TimeSpan.FromMinutes(4);
		int bitRateHint;

		AudioBuffer audioBuffer;
		/// <summary>
		/// Set to the current time when a frame enters an empty buffer, moved forward by each frame
		/// handed out, and reset to MinValue once the buffer is empty;
		/// SeamlessReconnectIsImpossible depends on it.
		/// </summary>
		DateTime audioBufferStartTime = DateTime.MinValue;

		StreamState state;
		AudioFrame lastFrame;
		Connection currentConnection;
		readonly List<Connection> connections = new List<Connection> ();

		DateTime lastConnectionTime, lastAudioFrameTime;
		/// <summary>
		/// Bytes dropped from a new connection while looking for the frame that matches lastFrame.
		/// </summary>
		long discardedBytes;
		DateTime? disconnectedSince;
		DateTime lastBufferMessage;
		bool usingWWAN;
		/// <summary>
		/// Largest ObservedBurstTime seen on any connection; it is only ever raised.
		/// </summary>
		TimeSpan maximumObservedBurst;
		/// <summary>
		/// The single pending frame request, completed either directly in GetNextAudioFrame or
		/// later by OnAudioFrameReceived when a frame arrives.
		/// </summary>
		TaskCompletionSource<AudioFrame> getFrameTCS;
		IxsaZoApplication.NetworkType previousNetworkType;
		/// <summary>
		/// Values from the last status log; a new log line is written only when their sum changes
		/// by 0.9 or more.
		/// </summary>
		double[] pastPeriodicValues;

		public class MetadataEventArgs : EventArgs
		{
			public string RawMetadata { get; set; }

			/// <summary>
			/// For raw metadata such as StreamTitle='A - B - C'; the result is "A - B - C". The
			/// marker is matched case-insensitively.
			/// </summary>
			public string Track {
				get {
					var rawMetadata = RawMetadata;
					if (rawMetadata == null)
						return null;

					var startIndex = rawMetadata.IndexOf ("StreamTitle='", StringComparison.OrdinalIgnoreCase);
					if (startIndex == -1)
						return null;
					startIndex += "StreamTitle='".Length;

					// If the closing "';" is missing, no track is reported.
					var stopIndex = rawMetadata.IndexOf ("';", startIndex, StringComparison.Ordinal);
					if (stopIndex == -1)
						return null;
					var track = rawMetadata.Substring (startIndex, stopIndex - startIndex);

					return track;
				}
			}

			public string Title {
				get {
					var fullTrack = Track;
					if (fullTrack == null)
						return null;

					// Drops the first " - " part, so "A - B - C" gives "B - C"; a track with no
					// separator gives an empty string.
					return string.Join (" - ", fullTrack.Split (new[] { " - " }, StringSplitOptions.None).Skip (1));
				}
			}

			public string Artist {
				get {
					var fullTrack = Track;
					if (fullTrack == null)
						return null;

					// The part before the first " - ", so "A - B - C" gives "A"; a track with no
					// separator is returned whole.
					return fullTrack.Split (new[] { " - " }, StringSplitOptions.None).FirstOrDefault ();
				}
			}
		}

		public delegate void MetadataEventHandler (object sender, MetadataEventArgs e);

		public class CompletionEventArgs : EventArgs
		{
			/// <summary>
			/// True when the player should try reopening the media
			/// </summary>
			public bool ShouldRestartPlayback { get; set; }

			/// <summary>
			/// True when streaming failed due to an authentication error.
			/// </summary>
			public bool AuthenticationFailure { get; set; }
		}

		public delegate void CompletionHandler (object sender, CompletionEventArgs e);

		public delegate void PeriodicHandler (object sender, EventArgs e);

		public event MetadataEventHandler Metadata;
		public event CompletionHandler Complete;
		public event PeriodicHandler Periodic;

		public SeamlessIcecastConnection (IStreamProvider playerDelegate, string userAgent)
		{
			this.playerDelegate = playerDelegate;
			this.userAgent = userAgent;

			state = StreamState.Buffering;

			// With the 5 MB limit this is max(1,048,576, 3,932,160) = 3,932,160 bytes.
			// Reconnecting is then allowed only once buffered bytes fall to 3,932,160 − 512,000 =
			// 3,420,160.
			maxBufferBytes = Math.Max (1024 * 1024, MaximumStreamingMemoryUsage * 3 / 4);
			reconnectBelowBufferBytes = maxBufferBytes - (500 * 1024);

			logger.Debug ("Created (maximum buffer size: {0})", string.Format (new FileSizeFormatProvider (), "{0:fs}", maxBufferBytes));

			logger.Info ("Opening media...");

			// This is in units of 100 nanoseconds
			currentTimestamp = 0;

			lastFrame = null;
			currentConnection = null;
			CloseAllConnections ();

			lastConnectionTime = DateTime.MinValue;
			lastAudioFrameTime = DateTime.MinValue;
			audioBuffer = new AudioBuffer (maxBufferBytes);
			bitRateHint = 0;

			previousNetworkType = playerDelegate.ActiveNetworkType;
			logger.Info ("Active network type: {0}", previousNetworkType);
			usingWWAN = previousNetworkType == IxsaZoApplication.NetworkType.Cellular;

			// Starts the async maintenance loop; it returns at its first await, so the constructor
			// does not block.
			DoPeriodicMaintenance ();
		}

		public TimeSpan CurrentTimestamp {
			get {
				return new TimeSpan (currentTimestamp);
			}
		}

		public TimeSpan BufferedDuration {
			get {
				return audioBuffer.BufferedDuration;
			}
		}

		enum StreamState
		{
			Stopped,
			Buffering,
			Playing
		}

		public void Dispose ()
		{
			// Handlers are removed first, so the Complete raised by CloseMedia reaches no
			// listener.
			Complete = null;
			Metadata = null;
			Periodic = null;
			CloseMedia (false);
		}

		public Task<AudioFrame> GetNextAudioFrame (CancellationToken token)
		{
			// Only one request may be outstanding; an earlier task that is completed, faulted or
			// cancelled allows a new one.
			if (getFrameTCS != null && !getFrameTCS.Task.IsCompleted)
				throw new InvalidOperationException ("Cannot have more than one pending frame request");

			getFrameTCS = new TaskCompletionSource<AudioFrame> ();
			var task = getFrameTCS.Task;

			logger.Trace ("Audio sample requested, buffer: {0}", audioBuffer.BufferedDuration);

			// The registration cancels only this request's task, and it is disposed once that task
			// completes in any way.
			if (token != CancellationToken.None) {
				var tcs = getFrameTCS;
				var registration = token.Register (() => tcs.TrySetCanceled ());
				task.ContinueWith (_ => registration.Dispose (), TaskContinuationOptions.ExecuteSynchronously);
			}

			try {
				switch (state) {
				// While buffering, no frame is given; the task stays pending until
				// OnAudioFrameReceived reaches Playing and calls SendNextAudioFrame.
				case StreamState.Buffering:
					ReportBufferingProgress ();
					break;
				case StreamState.Playing:
					if (audioBuffer.Count > 0 && getFrameTCS != null && !getFrameTCS.Task.IsCompleted) {
						SendNextAudioFrame ();
					}
					break;
				default:
					logger.Error ("Sample requested when not playing or buffering.");
					CloseMedia (false);
					getFrameTCS.TrySetException (new InvalidOperationException ("Sample requested when not playing or buffering."));
					break;
				}
			} catch (Exception ex) {
				if (getFrameTCS == null) {
					return task;
				}

				getFrameTCS.TrySetException (ex);
			}

			return task;
		}

		void NetworkTypeChanged (IxsaZoApplication.NetworkType activeNetworkType)
		{
			logger.Info ("Network changed to: {0}", activeNetworkType);

			usingWWAN = activeNetworkType == IxsaZoApplication.NetworkType.Cellular;
			logger.Info ("Connection type is now {0}.", usingWWAN ? "WWAN" : "WiFi");

			// Iterates over a copy because entries are removed from connections inside the loop.
			// Once the connections on the old network are gone, EnsureActiveConnections can open
			// one on the new network.
			foreach (var connection in new List<Connection> (connections).Where (connection => connection.UsingWWAN != usingWWAN)) {
				logger.Info ("Closing an old connection from {0}.", connection.UsingWWAN ? "WWAN" : "WiFi");
				connection.Dispose ();
				connections.Remove (connection);
			}
		}

		/// <summary>
		/// State becomes Stopped, which ends the maintenance loop, and the buffer is released.
		/// Complete then tells listeners whether to restart and whether authentication failed.
		/// </summary>
		void CloseMedia (bool shouldRestart, bool authenticationFailure = false)
		{
			logger.Info ("Closing media...");

			state = StreamState.Stopped;
			currentConnection = null;
			CloseAllConnections ();

			if (audioBuffer != null) {
				audioBuffer.Clear ();
				audioBuffer = null;
			}

			if (Complete != null) {
				Complete (this, new CompletionEventArgs {
					ShouldRestartPlayback = shouldRestart,
					AuthenticationFailure = authenticationFailure
				});
			}

			logger.Info ("Closed");
		}

		async void DoPeriodicMaintenance ()
		{
			await Task.Delay (TimeSpan.FromSeconds (1));

			while (state != StreamState.Stopped) {
				var activeNetworkType = playerDelegate.ActiveNetworkType;
				if (activeNetworkType != previousNetworkType) {
					NetworkTypeChanged (activeNetworkType);
					previousNetworkType = activeNetworkType;
				}

				// A true result here or from RemoveFailedConnections means CloseMedia ran;
				// continue goes back to the loop test, which then ends the loop.
				if (EnsureActiveConnections ()) {
					continue;
				}

				foreach (var connection in connections) {
					maximumObservedBurst = new TimeSpan (Math.Max (maximumObservedBurst.Ticks, connection.ObservedBurstTime.Ticks));
				}

				var v = new FileSizeFormatProvider ();

				var bufferedDuration = audioBuffer == null ? 0 : audioBuffer.BufferedDuration.TotalSeconds;
				int failuresMobile = connections.Where (c => c.UsingWWAN && c.Healthy).Count ();
				int establishingMobile = connections.Where (c => c.UsingWWAN && c.Establishing).Count ();
				int delayedMobile = connections.Where (c => c.UsingWWAN && c.Failed).Count ();
				int failuresWiFi = connections.Where (c => !c.UsingWWAN && c.Healthy).Count ();
				int establishingWiFi = connections.Where (c => !c.UsingWWAN && c.Establishing).Count ();
				int delayedWiFi = connections.Where (c => !c.UsingWWAN && c.Failed).Count ();
				var bufferedPercentage = (audioBuffer == null ? 0 : (audioBuffer.BufferedBytes * 100) / maxBufferBytes);
				var burstTime = maximumObservedBurst.TotalSeconds;
				var bufferedBytes = (audioBuffer == null ? 0 : audioBuffer.BufferedBytes);

				var periodicValues = new double[] {
					bufferedDuration,
					failuresMobile, establishingMobile, delayedMobile,
					failuresWiFi, establishingWiFi, delayedWiFi,
					bufferedPercentage,
					burstTime
				};

				// Skips the log when little changed. For example, if buffered seconds go from 12.0
				// to 12.5 and nothing else moves, the sums differ by 0.5 and no line is written.
				if (pastPeriodicValues == null || Math.Abs (periodicValues.Sum () - pastPeriodicValues.Sum ()) >= 0.9) {
					logger.Debug ("Buffer size: {0:f} seconds, {9} ({7}%). Mobile connections: {1} healthy, {2} establishing, {3} failed. WiFi connections: {4} healthy, {5} establishing, {6} failed. Last request {7}s ago. Burst capability: {8:f}s.",
						bufferedDuration,
						failuresMobile, establishingMobile, delayedMobile,
						failuresWiFi, establishingWiFi, delayedWiFi,
						bufferedPercentage,
						burstTime,
						string.Format (v, "{0:fs}", bufferedBytes)
					);
					pastPeriodicValues = periodicValues;
				}

				if (RemoveFailedConnections ()) {
					continue;
				}

				if (Periodic != null) {
					Periodic (this, null);
				}

				await Task.Delay (TimeSpan.FromSeconds (1));
			}
		}

		/// <summary>
		/// Disposes and removes every Errored connection. If any of them failed authorization, the
		/// media is closed with AuthenticationFailure set and true is returned.
		/// </summary>
		bool RemoveFailedConnections ()
		{
			var authorizationError = false;

			foreach (var connection in new List<Connection> (connections).Where (connection => connection.Failed)) {
				if (connection.AuthorizationFailed)
					authorizationError = true;

				connection.Dispose ();
				connections.Remove (connection);
			}

			if (authorizationError) {
				CloseMedia (false, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks, in order: any healthy connection, a nearly full buffer, an establishing
		/// connection younger than ten seconds, four minutes without a healthy connection, and a
		/// connection opened within the last five seconds. Only if all of these pass does it open a
		/// new connection. It returns true only when it has closed the media.
		/// </summary>
		bool EnsureActiveConnections ()
		{
			if (connections.Any (c => c.Healthy)) {
				// Resets the give-up timer whenever any connection is healthy.
				disconnectedSince = null;
				return false;
			}

			// With more than 3,420,160 bytes buffered there is no need to connect yet, even with
			// no healthy connection.
			if (audioBuffer != null && audioBuffer.BufferedBytes > reconnectBelowBufferBytes) {
				return false;
			}

			logger.Debug ("No healthy connections");
			if (connections.Any (c => c.Establishing && c.ElapsedTime < ReconnectAfterInterval)) {
				// We're still waiting for a connection that's currently establishing
				return false;
			}

			if (disconnectedSince == null)
				disconnectedSince = DateTime.UtcNow;

			var timeSinceDisconnect = DateTime.UtcNow - disconnectedSince.Value;
			if (timeSinceDisconnect >= ErrorTimeout) {
				logger.Error ("Disconnected for {0}, giving up.", timeSinceDisconnect);
				logger.Error ("Couldn't connect to server for {0}", ErrorTimeout);
				CloseMedia (false);
				return true;
			}

			var timeSinceLastConnect = DateTime.UtcNow.Subtract (lastConnectionTime);
			if (timeSinceLastConnect <= MinimumConnectInterval) {
				logger.Debug ("Connected too recently, waiting {0:f} more seconds", (MinimumConnectInterval - timeSinceLastConnect).TotalSeconds);
				return false;
			}

			var nextStreamUri = playerDelegate.NextStreamUri ();
			if (nextStreamUri == null) {
				logger.Error ("No stream available for {0}", usingWWAN ? "WWAN" : "WiFi");
				CloseMedia (false);
				return true;
			}

			// With an empty buffer, the new connection asks for a full buffer's worth. lastFrame
			// is also cleared, so its first frame is taken without matching.
			var burstSize = maxBufferBytes;
			if (audioBuffer != null && audioBuffer.BufferedBytes > 0) {
				// Covers the gap since the last frame plus ten seconds, treating bitRateHint as
				// kilobits per second. For example, 2 s since the last frame at 128 gives (2 + 10)
				// × 128 × 1000 / 8 = 192,000 bytes.
				burstSize = (long) ((DateTime.UtcNow.Subtract (lastAudioFrameTime).TotalSeconds
				                                + ReconnectAfterInterval.TotalSeconds) * bitRateHint * 1000.0 / 8.0);
			}
			else {
				lastFrame = null;
			}

			logger.Info ("Opening a connection (using {2}, burst {1} KB) to: {0}", nextStreamUri.AbsoluteUri, burstSize / 1024, usingWWAN ? "WWAN" : "WiFi");
			var connection = new Connection (nextStreamUri, burstSize, userAgent, OnAudioFrameReceived, usingWWAN, playerDelegate);
			connection.Start ();
			connections.Add (connection);
			lastConnectionTime = DateTime.UtcNow;

			return false;
		}

		void ReportBufferingProgress ()
		{
			// Progress is buffered time over ten seconds, capped at 1; for example, 4 s buffered
			// logs 40%. The log is limited to once per second.
			var progress = Math.Min (1.0, audioBuffer.BufferedDuration.Ticks / (double) PrebufferInterval.Ticks);
			if (DateTime.UtcNow - lastBufferMessage > new TimeSpan (0, 0, 1)) {
				logger.Debug ("Buffering: {0:f}%", progress * 100);
				lastBufferMessage = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Called only in Playing, with a frame buffered and a request pending. The task is
		/// completed before the Metadata event, and currentTimestamp advances by the frame's
		/// duration in 100 ns ticks.
		/// </summary>
		void SendNextAudioFrame ()
		{
			string metadata;
			var audioSample = audioBuffer.RemoveNext (out metadata);
			audioBufferStartTime += audioSample.Duration;
			if (audioBuffer.Count == 0) {
				audioBufferStartTime = DateTime.MinValue;
			}

			getFrameTCS.SetResult (audioSample);

			currentTimestamp += audioSample.Duration.Ticks;

			logger.Trace ("Provided audio sample (duration: {0}, timestamp: {1})", audioSample.Duration.TotalSeconds, currentTimestamp * 1E-07);

			// Metadata travels with the frame that followed it on the connection, so the event
			// fires when that frame is handed out.
			if (metadata == null) {
				return;
			}

			logger.Info ("Reporting metadata change: {0}", metadata);

			var metadataChanged = Metadata;
			if (metadataChanged != null) {
				var eventArgs = new MetadataEventArgs {
					RawMetadata = metadata
				};
				metadataChanged(this, eventArgs);
			}
		}

		void OnAudioFrameReceived (AudioFrame frame, string metadata, Connection connection)
		{
			// Frames from connections already removed from the list are ignored.
			if (!connections.Contains (connection)) {
				// Connection must have been closed. Ignore.
				return;
			}

			// Handles a frame from a connection other than the current one, arriving after audio
			// has already been received.
			if (connection != currentConnection && lastFrame != null && currentConnection != null) {
				if (state == StreamState.Playing) {
					// The new connection has reached the last frame already buffered. This frame
					// is not buffered itself, and the frames after it continue without a gap or a
					// repeat.
					if (frame.Equals (lastFrame)) {
						logger.Info ("Matching frame found, switching connection ({0} KB discarded)", discardedBytes / 1024);
						currentConnection = connection;
						discardedBytes = 0;
						CloseUnusedConnections ();
					} else {
						logger.Trace ("Discarding mismatched frame during reconnect");
						discardedBytes += frame.Length;
						// Gives up and asks for a restart when matching can no longer succeed, or
						// when the format or bit-rate hint differs from the last frame.
						if (SeamlessReconnectIsImpossible) {
							logger.Error ("Heuristic detected that we will never find a frame match for resuming, erroring out.");
							CloseMedia (true);
						} else if (!frame.FormatName.Equals (lastFrame.FormatName) || frame.BitRateHint != lastFrame.BitRateHint) {
							logger.Error ("New connection has a different format than the old one, erroring out.");
							CloseMedia (true);
						}
					}
					return;
				}
				// While buffering, nothing has been played yet, so the buffer is simply dropped
				// and buffering restarts from the new connection.
				discardedBytes += audioBuffer.BufferedBytes;
				audioBuffer.Clear ();
				logger.Info ("New connection during buffering, switching connection ({0} KB discarded)", discardedBytes / 1024);
				currentConnection = connection;
				discardedBytes = 0;
			}

			lastFrame = frame;
			bitRateHint = frame.BitRateHint;
			lastAudioFrameTime = DateTime.UtcNow;
			// A frame from the current connection also closes any connection opened in the
			// meantime, for example when a stalled connection resumes.
			currentConnection = connection;
			CloseUnusedConnections ();

			switch (state) {
			case StreamState.Buffering:
			case StreamState.Playing:
				try {
					if (audioBuffer.Count == 0) {
						audioBufferStartTime = DateTime.UtcNow;
					}
					audioBuffer.Add (frame, metadata);
				} catch (AudioBufferFullException) {
					logger.Error ("Audio buffer full, closing connections");
					CloseAllConnections ();
				}
				if (state == StreamState.Buffering) {
					ReportBufferingProgress ();
					// Switches to Playing once ten seconds are buffered; a request already pending
					// is then answered right away below.
					if (audioBuffer.BufferedDuration >= PrebufferInterval) {
						logger.Info ("Buffered. Playing...");
						state = StreamState.Playing;
					}
				}
				if (state == StreamState.Playing && getFrameTCS != null && !getFrameTCS.Task.IsCompleted) {
					SendNextAudioFrame ();
				}

				break;
			default:
				logger.Error ("Packet received in unexpected state: {0}", state);
				CloseMedia (false);
				break;
			}
		}

		/// <summary>
		/// Compares the audio received since the buffer last became non-empty with the wall time
		/// that has passed. If the wall clock has run ahead by more than the largest burst any
		/// connection showed, no new connection can deliver back to lastFrame. Example: start at
		/// 100 s with 8 s buffered and now at 120 s gives 12 s, which exceeds a 10 s burst.
		/// </summary>
		bool SeamlessReconnectIsImpossible {
			get { return maximumObservedBurst.TotalSeconds > 0 && audioBufferStartTime != DateTime.MinValue
				&& DateTime.UtcNow - (audioBufferStartTime + audioBuffer.BufferedDuration) > maximumObservedBurst; }
		}

		/// <summary>
		/// Keeps only currentConnection; a copy is iterated because the list changes inside the
		/// loop.
		/// </summary>
		void CloseUnusedConnections ()
		{
			foreach (var connection in new List<Connection> (connections).Where (connection => connection != currentConnection)) {
				connection.Dispose ();
				connections.Remove (connection);
			}
		}

		void CloseAllConnections ()
		{
			foreach (var connection in new List<Connection> (connections)) {
				connection.Dispose ();
				connections.Remove (connection);
			}
		}


		/// <summary>
		/// Supplied by the owner. The network type is polled on every maintenance pass,
		/// NextStreamUri gives the address for each new connection (null ends playback), and
		/// DataConsumed receives byte counts per network.
		/// </summary>
		public interface IStreamProvider
		{
			IxsaZoApplication.NetworkType ActiveNetworkType { get; }
			Uri NextStreamUri();

			void DataConsumed (DataUseCounter.UsageType usageType, long amount);
		}

		/// <summary>
		/// Wraps one StreamClient: raw audio is parsed into frames, each frame carries any metadata
		/// received before it, and frames go to the audioFrameReceived callback. State moves from
		/// Inactive to Establishing on Start, to Active on the first audio data, to Errored on a
		/// streaming error, and to Disposed.
		/// </summary>
		class Connection : IDisposable, IEquatable<Connection>
		{
			readonly Logger logger = LogManager.GetLogger ("SeamlessIcecastConnection" + "Connection");
			readonly StreamClient streamClient;
			readonly IStreamProvider playerDelegate;
			AudioParser audioParser;
			DateTime startTime;
			DateTime lastAudioPacketTime;
			string pendingMetadata;
			ConnectionState state;
			TimeSpan durationAccumulated;
			Action<AudioFrame, string, Connection> audioFrameReceived;

			enum ConnectionState
			{
				Inactive,
				Establishing, 
				Active, 
				Errored,
				Disposed
			}

			public Connection (Uri url, long burstSize, string userAgent, Action<AudioFrame, string, Connection> audioFrameReceived, bool usingWWAN,
				IStreamProvider playerDelegate)
			{
				this.audioFrameReceived = audioFrameReceived;
				this.playerDelegate = playerDelegate;
				UsingWWAN = usingWWAN;
				streamClient = new StreamClient (url, userAgent, burstSize);
				streamClient.OnMetadata += StreamClient_OnMetadata;
				streamClient.OnError += StreamClient_OnError;
				streamClient.OnAudioData += StreamClient_OnAudioData;
				streamClient.ConnectTimeout = ConnectTimeout;
				streamClient.ReadTimeout = ReadTimeout;
			}

			void StreamClient_OnAudioData (object sender, StreamClient.AudioDataEventArgs e)
			{
				logger.Trace ("Got {0} bytes of audio", e.Length);

				if (state == ConnectionState.Establishing) {
					state = ConnectionState.Active;
				}

				if (audioParser == null) {
					// The parser is created on the first data, using the bit-rate hint the client
					// holds at that point.
					audioParser = new AudioParser (streamClient.BitRateHint);
				}

				audioParser.ParseAudioBytes (e.Buffer, e.Offset, e.Length, AudioParser_OnAudioFrame);

				// Every received byte is counted as cellular or WiFi use, according to the network
				// the connection was opened on.
				playerDelegate.DataConsumed(UsingWWAN ? DataUseCounter.UsageType.Cellular : DataUseCounter.UsageType.WiFi, e.Length);
			}

			void StreamClient_OnError (object sender, StreamClient.ErrorEventArgs e)
			{
				logger.ErrorException (e.AuthorizationFailure ? "Authorization failed" : "Error streaming", e.Exception);
				if (e.AuthorizationFailure)
					AuthorizationFailed = true;

				// An error leaves the connection Errored, so RemoveFailedConnections disposes it
				// on its next pass.
				state = ConnectionState.Errored;
			}

			void StreamClient_OnMetadata (object sender, StreamClient.MetadataEventArgs e)
			{
				logger.Info ("Got metadata: {0}", e.Metadata);
				pendingMetadata = e.Metadata;
			}

			void AudioParser_OnAudioFrame (AudioFrame frame)
			{                
				logger.Trace ("Received audio frame: {0} bytes, {1} ms", frame.Length, (int) frame.Duration.TotalMilliseconds);

				var now = DateTime.UtcNow;

				durationAccumulated += frame.Duration;
				lastAudioPacketTime = now;

				// Pending metadata is attached to this frame only and then cleared.
				var metadata = pendingMetadata;
				pendingMetadata = null;

				audioFrameReceived (frame, metadata, this);
			}

			public bool UsingWWAN { get; private set; }

			public void Start ()
			{
				if (state != ConnectionState.Inactive)
					throw new InvalidOperationException ("Already started");

				startTime = DateTime.UtcNow;

				streamClient.StartStreaming ();

				state = ConnectionState.Establishing;
			}

			public void Dispose ()
			{
				// Repeated calls do nothing. Handlers are removed before the client is disposed,
				// so no further callbacks reach this object.
				if (state == ConnectionState.Disposed)
					return;

				state = ConnectionState.Disposed;

				streamClient.OnAudioData -= StreamClient_OnAudioData;
				streamClient.OnError -= StreamClient_OnError;
				streamClient.OnMetadata -= StreamClient_OnMetadata;
				streamClient.Dispose ();

				if (audioParser != null)
					audioParser.Dispose ();

				audioFrameReceived = null;

				logger.Debug ("Connection disposed");
			}

			public bool Healthy
			{
				// Needs Active state and a parsed frame within the last ten seconds; raw data that
				// yields no frame does not count.
				get { return state == ConnectionState.Active && DateTime.UtcNow.Subtract (lastAudioPacketTime) < ReconnectAfterInterval; }
			}

			public bool Establishing
			{
				get { return state == ConnectionState.Establishing; }
			}

			public bool Failed
			{
				get { return state == ConnectionState.Errored; }
			}

			public bool AuthorizationFailed { get; private set; }

			public TimeSpan ElapsedTime
			{
				get { return DateTime.UtcNow.Subtract (startTime); }
			}

			/// <summary>
			/// Audio received minus wall time since Start. For example, 25 s of audio within 15 s
			/// gives 10 s, how far the server ran ahead of real time; the value is zero or negative
			/// when it only keeps pace or lags.
			/// </summary>
			public TimeSpan ObservedBurstTime {
				get { return durationAccumulated - ElapsedTime; }
			}

			#region IEquatable implementation

			public bool Equals (Connection other)
			{
				// No == operator is defined on this class, so this is reference equality, which
				// List.Contains and Remove then use.
				return this == other;
			}

			#endregion
		}
	}
}
