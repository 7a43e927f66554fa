/*
 * Supplies a one-track list to the playback base class from a track id, a direct URI or an
 * existing Track object. An id, or a Track without a first asset, starts an asynchronous fetch
 * from the API in the constructor, and GetTracks awaits that fetch before answering. A URI builds
 * a local track with a single non-interactive asset. Each fetch cancels the previous one through
 * cts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IxsaZo.Annotations;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Playback
{
	public class TrackPlaybackRoutine : PlaybackRoutine
	{
		private TrackWithContext track;
		private CancellationTokenSource cts;
		private Task fetchTrackTask;
		private long? trackId;
		private bool disposed;
		private readonly Logger logger = LogManager.GetLogger("TrackPlaybackRoutine");

		public TrackPlaybackRoutine(IxsaZoApplication app, long id, string bannerUrl, BaseAudioPlayer.PlayerContext context = BaseAudioPlayer.PlayerContext.Track) : base(app, context)
		{
			trackId = id;
			fetchTrackTask = FetchTrackInfo(id, bannerUrl);
			logger.Debug("Set up provider from id: {0}", id);
		}

		public TrackPlaybackRoutine(IxsaZoApplication app, Uri trackUri, string bannerUrl) : base(app, BaseAudioPlayer.PlayerContext.Track)
		{
			// Content and Assets are filled in place rather than replaced, so this relies on the
			// new track already holding both.
			track = new TrackWithContext
			{
				Content = {
					Assets = {
						new IxsaZoAPI.AudioAsset
						{
							RawUrl = trackUri.AbsoluteUri
						}
					},
					Interactive = false
				},
				Context = Context
			};
			if (bannerUrl != null) {
				track.Images = new Dictionary<string, string> {
					["default"] = bannerUrl
				};
			}
			logger.Debug("Set up provider from uri: {0}", trackUri.AbsoluteUri);
		}

		public TrackPlaybackRoutine(IxsaZoApplication app, [NotNull] IxsaZoAPI.Track baseTrack) : base(app, BaseAudioPlayer.PlayerContext.Track)
		{
			logger = LogManager.GetLogger("TrackPlaybackRoutine");
			// Only a TrackWithContext with at least one asset is used as given, and its Context is
			// overwritten on the caller's object.
			if ((baseTrack as TrackWithContext)?.Content?.Assets?.FirstOrDefault() == null) {
				logger.Warn("baseTrack was not built as a fully qualified TrackWithContext, fetching it by id.");
				fetchTrackTask = FetchTrackInfo(baseTrack.Id, null);
				trackId = baseTrack.Id;
				logger.Debug("Set up provider from id: {0}", baseTrack.Id);
			} else {
				var trackObject = (TrackWithContext)baseTrack;
				logger.Debug("Set up provider from track object: {0}; id: {1}", trackObject.TrackTitle, trackObject.Id);
				trackObject.Context = Context;
				track = trackObject;
			}
		}

		/// <summary>
		/// Prefers the loaded track's id and falls back to the id given at construction; the URI
		/// constructor leaves that fallback null.
		/// </summary>
		public long? TrackId => track?.Id ?? trackId;

		public override async Task<List<IxsaZoAPI.Track>> GetTracks(long? eventId)
		{
			if (track == null)
			{
				if (fetchTrackTask != null)
				{
					logger.Debug("GetTracks: awaiting fetchTrackTask");
					// Exceptions from the fetch other than cancellation surface here.
					await fetchTrackTask;
				}
				else
				{
					logger.Debug("GetTracks: don't have track info");
					return null;
				}
			}

			// Covers a fetch that ended without a track: no member session, a cancelled request or
			// a null response all yield null rather than an empty list.
			if ((track?.Content?.Assets?.Count ?? 0) == 0)
			{
				logger.Warn("GetTracks: Existing track does not have assets");
				return null;
			}
			
			logger.Info("GetTracks: Return track: {0}", track.TrackTitle);
			return new List<IxsaZoAPI.Track> { track };
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					track = null;
				}

				base.Dispose(disposing);
				disposed = true;
			}
		}

		protected override void CancelRequests()
		{
			// Cancels and disposes the current source, then clears it so the next fetch creates a
			// fresh one.
			if (cts == null) return;
				
			if (!cts.IsCancellationRequested)
			{
				cts.Cancel();
			}

			cts?.Dispose();
			cts = null;
		}

		private async Task FetchTrackInfo(long id, string bannerUrl)
		{
			CancelRequests();
			cts = new CancellationTokenSource();

			// Without a session, track stays null and GetTracks returns null.
			if (App.MemberSession == null) {
				logger.Warn("FetchTrackInfo: no member session, not fetching track info.");
				return;
			}

			logger.Info("Looking up track info for id {0}", id);
			try
			{
				track = await BackgroundableOperation.Perform(async (token) => await DefaultRetryPolicy.ExecuteAsync(() => App.Api.GetTrack<TrackWithContext>(id, App.MemberSession.Key, App.ActiveNetworkType.ConnectionClassString(), cts.Token)), cts.Token);
				if (track == null)
				{
					return;
				}

				track.Context = Context;
				
				if (track != null && bannerUrl != null) {
					if (track.Images == null) {
						track.Images = new Dictionary<string, string>();
					}
					// The banner is added under "default" only when the fetched track has no
					// default artwork of its own.
					if (!track.HasDefaultArtwork) {
						track.Images.Add("default", bannerUrl);
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
		}
	}
}
