/*
 * Logs ExoPlayer media-source load events for one track and tags each message with the URI given
 * at construction. Load start, cancel and completion are logged at info level. Load errors are
 * logged as warnings without the exception or its flag. The other listener callbacks do nothing,
 * so an instance only produces log lines and never changes playback.
 */
using System;
using Android.Media;
using IxsaZo.Logging;
using Com.Google.Android.Exoplayer2.Source;
using Java.IO;

namespace IxsaZo.Android.Playback
{
	public class TrackLoggerPlayerEventListener : Java.Lang.Object, IMediaSourceEventListener
	{
		private readonly string trackUri;
		private readonly Logger logger = LogManager.GetLogger("TrackLoggerPlayerEventListener");

		public TrackLoggerPlayerEventListener(string trackUri)
		{
			this.trackUri = trackUri;
		}

		public void OnLoadStarted(int p0, MediaSourceMediaPeriodId p1, MediaSourceEventListenerLoadEventInfo p2,
		                          MediaSourceEventListenerMediaLoadData p3)
		{
			logger.Info("ExoPlayer setting datasource " + trackUri);
		}

		public void OnLoadCanceled(int p0, MediaSourceMediaPeriodId p1, MediaSourceEventListenerLoadEventInfo p2,
		                           MediaSourceEventListenerMediaLoadData p3)
		{
			logger.Info("ExoPlayer loading canceled for " + trackUri);
		}

		public void OnLoadCompleted(int p0, MediaSourceMediaPeriodId p1, MediaSourceEventListenerLoadEventInfo p2,
		                            MediaSourceEventListenerMediaLoadData p3)
		{
			logger.Info("ExoPlayer loading completed for " + trackUri);
		}

		public void OnLoadError(int p0, MediaSourceMediaPeriodId p1, MediaSourceEventListenerLoadEventInfo p2,
		                        MediaSourceEventListenerMediaLoadData p3, IOException p4, bool p5)
		{
			logger.Warn("ExoPlayer loading error for " + trackUri);
		}

		/// <summary>
		/// Reading, format, period and discard events are received but not logged.
		/// </summary>
		public void OnReadingStarted(int p0, MediaSourceMediaPeriodId p1)
		{}

		public void OnDownstreamFormatChanged(int p0, MediaSourceMediaPeriodId p1, Com.Google.Android.Exoplayer2.Source.MediaSourceEventListenerMediaLoadData p2)
		{}

		public void OnMediaPeriodCreated(int p0, MediaSourceMediaPeriodId p1)
		{}

		public void OnMediaPeriodReleased(int p0, MediaSourceMediaPeriodId p1)
		{}

		public void OnUpstreamDiscarded(int p0, MediaSourceMediaPeriodId p1, Com.Google.Android.Exoplayer2.Source.MediaSourceEventListenerMediaLoadData p2)
		{}
	}
}
