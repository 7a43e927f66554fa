/*
 * Fetches playlist routines from the API and turns them into playable track lists for the playlist
 * player context. It keeps the current routine and the one before it, so a track from the older
 * batch still gets a progress value after the next batch arrives. Each GetTracks call cancels any
 * earlier request before it starts its own. Changing Playlist drops both stored routines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using Playlist = IxsaZo.Api.IxsaZoAPI.Playlist;
using PlaylistRoutine = IxsaZo.Api.IxsaZoAPI.PlaylistRoutine;
using Track = IxsaZo.Api.IxsaZoAPI.Track;

namespace IxsaZo.Playback
{
    public class PlaylistPlaybackRoutine : PlaybackRoutine
    {
        private bool disposed;
        private CancellationTokenSource trackRequestCts;
        /// <summary>
        /// previousRoutine holds the batch fetched before currentRoutine, so GetProgressForTrack
        /// can still place tracks that are playing from the older batch.
        /// </summary>
        private PlaylistRoutine currentRoutine, previousRoutine;
        private readonly Logger logger = LogManager.GetLogger("PlaylistPlaybackRoutine");
        private Playlist playlist;

        public PlaylistPlaybackRoutine(IxsaZoApplication app) : base(app, AudioPlayer.PlayerContext.Playlist)
        {
        }

        public Playlist Playlist
        {
            get => playlist;
            set
            {
                if (playlist == value)
                {
                    return;
                }
                playlist = value;
                currentRoutine = previousRoutine = null;
            }
        }

        public bool LastTracks => currentRoutine?.LastTracks ?? false;

        public override async Task<List<Track>> GetTracks(long? eventId = null)
        {
            // Cancels and disposes the previous request's token source before the playlist check,
            // so even a call that returns early stops a fetch that is already running.
            CancelRequests();

            if (Playlist == null)
            {
                logger.Warn("Requested tracks for absent playlist");
                return null;
            }
            trackRequestCts = new CancellationTokenSource();

            try
            {
                var routine = await BackgroundableOperation
                    .Perform(async token =>
                    {
                        PlaylistRoutine r = null;
                        await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(async () =>
                        {
                            r = await App.Api.GetPlaylistRoutine(Playlist, App.ActiveNetworkType.ConnectionClassString(),
                                token);
                        });
                        return r;
                    }, trackRequestCts.Token);

                // A null routine clears currentRoutine but leaves previousRoutine as it was.
                if (routine == null)
                {
                    currentRoutine = routine;
                    return null;
                }

                previousRoutine = currentRoutine;
                currentRoutine = routine;

                // Every track is stamped with the playlist context before filtering. Tracks
                // without any content asset are left out of the returned list but stay in
                // currentRoutine.Tracks, so progress indexes still count them.
                currentRoutine.Tracks.ForEach(t => t.Context = Context);

                return currentRoutine.Tracks.Where(t => t.Content?.Assets != null && t.Content.Assets.Count > 0).Select<TrackWithContext, Track>(t => t).ToList();
            }
            catch (OperationCanceledException)
            {
                // Cancellation caused by a newer GetTracks call or by CancelRequests yields null
                // instead of an error.
                return null;
            }
            catch (IxsaZoAPI.HttpRequestExceptionWithResponse e)
            {
                logger.Error("HttpRequestException while downloading playlist tracks {0}", e);
                // A 403 response is passed to the application before the method returns null.
                if (e.HttpExceptionStatusCode == HttpStatusCode.Forbidden)
                {
                    App.HandleApiRequestForbidden();
                }
                return null;
            }
            catch (Exception e)
            {
                logger.Error("PlaylistRoutine had an unexpected error {0}", e);
                return null;
            }
        }

        public double GetProgressForTrack(TrackWithContext track)
        {
            if (currentRoutine == null || currentRoutine.ProgressInfo == null)
            {
                return 0d;
            }

            // Example: 4 played and 6 remaining tracks give a count of 10 and a step of 0.1 per
            // track. A track at index 2 in a routine whose Progress is 0.4 then gets 0.6.
            var trackCount = currentRoutine.ProgressInfo.RemainingTracks + currentRoutine.ProgressInfo.PlayedTracks;

            if (trackCount < 1)
            {
                return 0d;
            }

            var progressPerTrack = 1.0 / (double) trackCount;
            var trackPositionInRoutine = currentRoutine.Tracks.IndexOf(track);

            if (trackPositionInRoutine < 0)
            {
                // A track found only in the older batch uses that batch's Progress, but the
                // per-track step still comes from the current batch's counts.
                if (previousRoutine != null && previousRoutine.ProgressInfo != null)
                {
                    var trackPositionInPreviousRoutine = previousRoutine.Tracks.IndexOf(track);
                    if (trackPositionInPreviousRoutine >= 0)
                    {
                        return previousRoutine.ProgressInfo.Progress +
                               (trackPositionInPreviousRoutine * progressPerTrack);
                    }
                }
                return 0d;
            }

            return currentRoutine.ProgressInfo.Progress + (trackPositionInRoutine * progressPerTrack);
        }

        protected override void CancelRequests()
        {
            // Cancel runs before Dispose so pending operations see the cancellation. Nulling the
            // field keeps a later call from touching the disposed source.
            trackRequestCts?.Cancel();
            trackRequestCts?.Dispose();
            trackRequestCts = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes base disposal run only once, however often Dispose is called.
            if (!disposed)
            {
                base.Dispose(disposing);
                disposed = true;
            }
        }
    }
}
