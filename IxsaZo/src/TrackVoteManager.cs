using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;

namespace IxsaZo
{
    /// <summary>
    /// Keeps the signed-in member's track votes. RecentVotes holds votes read from track data or
    /// already uploaded, and pendingVotes holds votes not yet sent. Both are cleared when the app's
    /// MemberSession changes.
    /// </summary>
    public class TrackVoteManager : INotifyPropertyChanged
    {
        public List<PendingVote> RecentVotes { get; } = new List<PendingVote>();
        private readonly IxsaZoApplication app;
        private readonly IxsaZoAPI api;
        private readonly List<PendingVote> pendingVotes = new List<PendingVote>();
        private bool uploadingTrackVotes;

        private readonly Logger logger = LogManager.GetLogger("TrackVoteManager");

        public TrackVoteManager(IxsaZoApplication app)
        {
            this.app = app;
            api = app.Api;

            app.PropertyChanged += AppOnPropertyChanged;
        }

        /// <summary>
        /// Populate <see cref="RecentVotes"/> from user vote data included with each track
        /// </summary>
        /// <param name="tracks">tracks to display</param>
        /// <param name="channelId">channel id of the context</param>
        /// <param name="playlistId">playlist id of the context</param>
        public void RetrieveTrackVotes(List<IxsaZoAPI.Track> tracks, long? channelId, long? playlistId)
        {
            if(app.MemberSession?.Member == null)
            {
                return;
            }

            if (tracks == null || tracks.Count == 0)
            {
                return;
            }

            // Invariant culture keeps the id string independent of the device locale.
            var memberIdAsString = app.MemberSession.Member.Id.ToString(CultureInfo.InvariantCulture);
            tracks.ForEach(t =>
            {
                long? trackChannelId = channelId;
                long? trackPlaylistId = playlistId;

                var trackWithContext = t as TrackWithContext;

                // A track that carries its own context keeps the channel id only when played live,
                // and the playlist id only when it came from a playlist. Plain tracks keep both
                // ids passed in.
                if(trackWithContext != null && trackWithContext.Context != BaseAudioPlayer.PlayerContext.Radio)
                {
                    trackChannelId = null;
                }

                if (trackWithContext != null && trackWithContext.Context != BaseAudioPlayer.PlayerContext.Playlist)
                {
                    trackPlaylistId = null;
                }

                var upvoted = t.Votes?.WhoUpvoted.Test(memberIdAsString) ?? false;
                var downvoted = t.Votes?.WhoDownvoted.Test(memberIdAsString) ?? false;

                if ((upvoted || downvoted))
                {
                    // Entries are appended, not merged, so calling again for the same tracks adds
                    // them again.
                    RecentVotes.Add(new PendingVote
                    {
                        ChannelId = trackChannelId,
                        PlaylistId = trackPlaylistId,
                        TrackId = t.Id,
                        Type = upvoted ? PendingVote.VoteType.Up : PendingVote.VoteType.Down
                    });
                }
            });
        }

        /// <summary>
        /// Register a vote either up or down and queue it for submission to the api. 
        /// <see cref="Voted"/> is raised right after the vote has been queued.
        /// </summary>
        /// <param name="track">track being voted on</param>
        /// <param name="up">Vote upwards</param>
        /// <param name="channelId">The channelId of the context</param>
        /// <param name="playlistId">The playlistId of the context</param>
        public void Vote(IxsaZoAPI.Track track, bool up, long? channelId = null, long? playlistId = null)
        {
            logger.Info("Adding vote on channelId: {0}, playlistId: {1} track: \"{2}\" ({3}) direction: {4}",
                channelId?.ToString() ?? "[none]", playlistId?.ToString() ?? "[none]", track.TrackTitle, track.Id, up ? "up" : "down");

            // Only Votes.Up is adjusted. A down vote lowers it only when the member's latest known
            // vote on this track was up. CheckVote must run before the new vote is queued below,
            // or it would see this down vote instead.
            if (up)
            {
                track.Votes.Up++;
            }
            else if (CheckVote(true, track.Id))
            {
                track.Votes.Up--;
            }

            pendingVotes.Add(new PendingVote
            {
                ChannelId = channelId,
                PlaylistId = playlistId,
                TrackId = track.Id,
                Type = up ? PendingVote.VoteType.Up : PendingVote.VoteType.Down
            });
            // Starts the upload loop unless one is already running; a running loop picks this vote
            // up on a later pass.
            UploadPendingVotes();

            var args = new TrackVoteEventArgs
            {
                ChannelId = channelId, PlaylistId = playlistId, TrackId = track.Id, Upvote = up,
                TrackVote = new IxsaZoAPI.TrackVote { Track = track, ChannelId = channelId, PlaylistId = playlistId, TrackId = track.Id, Down = !up, Up = up }
            };
            Voted?.Invoke(this, args);
        }

        public class TrackVoteEventArgs
        {
            public long? ChannelId { get; set; }
            public long? PlaylistId { get; set; }
            public long TrackId { get; set; }
            public bool Upvote { get; set; }
            public IxsaZoAPI.TrackVote TrackVote { get; set; }
        }

        /// <summary>
        /// Removes a vote (and immediately updates the track and the list of submitted votes),
        /// and then queues the removal for the api. <see cref="VoteRemoved"/> is invoked right after queuing.
        /// </summary>
        /// <param name="track">track the vote is removed from</param>
        /// <param name="channelId">channel id of track context</param>
        /// <param name="playlistId">playlist id of track context</param>
        public void RemoveVote(IxsaZoAPI.Track track, long? channelId = null, long? playlistId = null)
        {
            logger.Info("Removing vote on channelId: {0}, playlistId: {1} track: \"{2}\" ({3})",
                channelId?.ToString() ?? "[none]", playlistId?.ToString() ?? "[none]", track.TrackTitle, track.Id);

            // As in Vote, the count check has to read the prior vote before the removal is queued.
            if (CheckVote(true, track.Id))
            {
                track.Votes.Up--;
            }
            var pendingVote = new PendingVote
            {
                ChannelId = channelId,
                PlaylistId = playlistId,
                TrackId = track.Id,
                Type = PendingVote.VoteType.Remove
            };
            pendingVotes.Add(pendingVote);
            // PendingVote equality compares only TrackId, so this drops every recent vote on the
            // track, whatever its type, channel or playlist.
            RecentVotes.RemoveAll(pendingVote.Equals);
            
            UploadPendingVotes();
            var args = new TrackVoteEventArgs
            {
                ChannelId = channelId, PlaylistId = playlistId, TrackId = track.Id,
                TrackVote = new IxsaZoAPI.TrackVote { Track = track , ChannelId = channelId, PlaylistId = playlistId, TrackId = track.Id }
            };

            VoteRemoved?.Invoke(this, args);
            OnPropertyChanged(nameof(RecentVotes));
        }

        /// <summary>
        /// Removes a vote (and immediately updates the track and the list of submitted votes),
        /// and then queues the removal for the api. <see cref="VoteRemoved"/> is invoked right after queuing.
        /// </summary>
        /// <param name="trackVote">TrackVote object containing the track and the context to remove</param>
        public void RemoveVote(IxsaZoAPI.TrackVote trackVote)
        {
            RemoveVote(trackVote.Track, trackVote.ChannelId, trackVote.PlaylistId);
        }

        public class PendingVote
        {
            public enum VoteType
            {
                Unknown,
                Remove,
                Up,
                Down
            }

            public VoteType Type { get; set; }
            public long TrackId { get; set; }
            public long? ChannelId { get; set; }
            public long? PlaylistId { get; set; }

            /// <summary>
            /// Equality and hash use TrackId alone, so list lookups and removals by vote act per
            /// track.
            /// </summary>
            public override bool Equals(object obj)
            {
                var vote = obj as PendingVote;

                if (vote == null)
                {
                    return false;
                }

                return TrackId.Equals(vote.TrackId);
            }

            public override int GetHashCode()
            {
                return TrackId.GetHashCode();
            }
        }

        /// <summary>
        /// Pending votes win over recent ones, and within each list the newest wins. Returns false
        /// when nothing is known or the latest vote is a removal.
        /// </summary>
        public bool CheckVote(bool upvote, long trackId)
        {
            var vote = (pendingVotes.LastOrDefault(v => v.TrackId == trackId) ??
                        RecentVotes.LastOrDefault(v => v.TrackId == trackId));

            return (vote?.Type ?? PendingVote.VoteType.Unknown) == (upvote ? PendingVote.VoteType.Up : PendingVote.VoteType.Down);
        }

        /// <summary>
        /// As async void, an escaping exception would be rethrown on the synchronization context,
        /// so every failure is caught inside. The flag keeps a single loop running, and votes added
        /// meanwhile are read from pendingVotes on later passes.
        /// </summary>
        private async void UploadPendingVotes()
        {
            if (uploadingTrackVotes)
            {
                return;
            }
            uploadingTrackVotes = true;

            var retryDelay = new ExponentialRetryDelay(initialDelaySeconds: 1.5, maxDelaySeconds: 12);

            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    while (!cts.IsCancellationRequested)
                    {
                        // Waits before every attempt, including the first; after a failure the
                        // wait comes from the increased delay.
                        await Task.Delay(retryDelay.Delay, cts.Token);

                        var vote = pendingVotes.LastOrDefault();

                        // if there are no pending votes, we're done!
                        if (vote == null)
                        {
                            break;
                        }

                        // move this vote to the head of the line
                        pendingVotes.RemoveAll(vote.Equals);
                        // RemoveAll also drops older queued votes for the same track, so only the
                        // latest intent per track is sent.
                        pendingVotes.Add(vote);

                        // Only read for Up and Down; for Remove it is false and unused.
                        var upvote = vote.Type == PendingVote.VoteType.Up;

                        try
                        {
                            // An Unknown vote matches no case and is removed below without being
                            // sent.
                            switch (vote.Type)
                            {
                                case PendingVote.VoteType.Remove:
                                    await api.RemoveTrackVote(vote.TrackId, vote.ChannelId, vote.PlaylistId, cts.Token);
                                    RecentVotes.RemoveAll(vote.Equals);
                                    logger.Debug("Remove vote from" +
                                                $" track: {vote.TrackId} channel {vote.ChannelId} playlist {vote.PlaylistId}");
                                    break;

                                case PendingVote.VoteType.Up:
                                case PendingVote.VoteType.Down:
                                    await api.SubmitTrackVote(vote.TrackId, upvote, vote.ChannelId, vote.PlaylistId, cts.Token);
                                    // Only successful up or down votes that are still queued become
                                    // recent. A sent removal adds nothing and clears the recent
                                    // entries for its track.
                                    if (pendingVotes.Any(v => ReferenceEquals(v, vote)))
                                    {
                                        RecentVotes.Add(vote);
                                    }

                                    logger.Debug($"Added vote to track: {vote.TrackId} channel {vote.ChannelId} playlist {vote.PlaylistId}");
                                    break;
                            }

                            // Remove uses the TrackId equality and drops the first queued vote for
                            // this track. That is this vote: older ones were removed above and
                            // newer ones are appended after it.
                            pendingVotes.Remove(vote);

                            retryDelay.Reset();
                        }
                        catch (OperationCanceledException)
                        {
                            // Any cancellation raised by the API call, such as a
                            // TaskCanceledException, also ends the loop. The remaining votes wait
                            // until the next Vote or RemoveVote call.
                            return;
                        }
                        catch (Exception e)
                        {
                            // The vote stays queued and is retried after a longer wait; the loop
                            // has no retry limit.
                            retryDelay.Retry();

                            logger.ErrorException($"Error voting. Retry {retryDelay.Retries}," +
                                                  $" next retry in {retryDelay.Delay.TotalSeconds} seconds", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Necessary because if votes change in between our check for votes (test for null)
                    // and when we read pendingVotes.Last() we can crash
                    logger.ErrorException("Error checking votes; votes probably changed during API delay.", e);
                }
                finally
                {
                    // Reset in finally so a later vote can start a new loop however this one
                    // exits.
                    uploadingTrackVotes = false;
                    OnPropertyChanged(nameof(RecentVotes));
                }
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName != nameof(IxsaZo.IxsaZoApplication.MemberSession))
            {
                return;
            }
            // Drops the previous member's votes, so a running upload loop finds the queue empty on
            // its next pass.
            RecentVotes.Clear();
            pendingVotes.Clear();
        }

        /// <summary>
        /// Fired when a vote has been registered.
        /// </summary>
        public event EventHandler<TrackVoteEventArgs> Voted;

        /// <summary>
        /// Fired when a vote has been removed
        /// </summary>
        public event EventHandler<TrackVoteEventArgs> VoteRemoved;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
