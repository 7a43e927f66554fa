/*
 * Backs a dialog for one track, shown within an optional channel or playlist, and exposes vote
 * state, play and pause control, artwork and a share link. Vote state lives in the application's
 * TrackVoteManager and playback state in its AudioPlayer. The constructor therefore subscribes to
 * their PropertyChanged events and the application's, and re-raises notifications for the
 * properties that depend on them. Dispose must be called to remove those three handlers.
 */
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    public class TrackDialogViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IxsaZoApplication app;
        private readonly Logger logger = LogManager.GetLogger("TrackDialogViewModel");

        public TrackDialogViewModel([NotNull] IxsaZoApplication app,
            [NotNull] Track track, Channel channel = null, Playlist playlist = null)
        {
            this.app = app;
            CurrentChannel = channel;
            CurrentPlaylist = playlist;
            CurrentTrack = track;

            app.PropertyChanged += AppOnPropertyChanged;
            AudioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            TrackVoteManager.PropertyChanged += TrackVoteManagerOnPropertyChanged;
            // Votes are fetched once, and only when CanVote holds, which needs a nonzero track id,
            // a signed-in member and a non-null Votes object on the track.
            if (CanVote)
            {
                TrackVoteManager.RetrieveTrackVotes(new List<Track> { CurrentTrack }, CurrentChannel?.Id, PlaylistId);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Track CurrentTrack { get; }

        [CanBeNull]
        public Channel CurrentChannel { get; }

        [CanBeNull]
        public Playlist CurrentPlaylist { get; }

        public ContentWithImages ImageSource
        {
            get
            {
                // The first item with default artwork wins, in the order track, playlist, channel;
                // null means none of them has any.
                if (CurrentTrack?.HasDefaultArtwork ?? false) { return CurrentTrack; }
                if (CurrentPlaylist?.HasDefaultArtwork ?? false) { return CurrentPlaylist; }
                if (CurrentChannel?.HasDefaultArtwork ?? false) { return CurrentChannel; }
                return null;
            }
        }
        
        public bool CanVote
        {
            get
            {
                var track = CurrentTrack;
                return track != null && track.Id != 0 && app.MemberSession?.Member != null && (CurrentTrack?.Votes != null);
            }
        }

        public bool Upvoted
        {
            get { return CheckVoteState(upvote: true); }
            set
            {
                // Setting the current value, or voting when CanVote is false, does nothing and
                // raises no notification. Setting false on an upvoted track removes the vote.
                if (Upvoted == value || !CanVote) return;
                var channel = CurrentChannel;
                if (value)
                {
                    TrackVoteManager.Vote(CurrentTrack, true, channel?.Id, PlaylistId);
                }
                else
                {
                    TrackVoteManager.RemoveVote(CurrentTrack, channel?.Id, PlaylistId);
                }
                // Both properties are announced because both read the same vote data through
                // CheckVoteState.
                OnPropertyChanged();
                OnPropertyChanged(nameof(Downvoted));
            }
        }

        public bool Downvoted
        {
            get { return CheckVoteState(upvote: false); }
            set
            {
                // Mirrors Upvoted: this is a no-op on an unchanged value or when voting is not
                // possible, and setting it false removes the vote.
                if (Downvoted == value || !CanVote) return;
                var channel = CurrentChannel;
                if (value)
                {
                    TrackVoteManager.Vote(CurrentTrack, false, channel?.Id, PlaylistId);
                }
                else
                {
                    TrackVoteManager.RemoveVote(CurrentTrack, channel?.Id, PlaylistId);
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(Upvoted));
            }
        }

        public bool TrackIsPlaying
        {
            get
            {
                // Buffering counts as playing, so the dialog shows the track as active while it
                // loads.
                return TrackIsInPlayer &&
                       (AudioPlayer.IsPlaying || AudioPlayer.IsBuffering);
            }
        }

        public Uri UriToShare
        {
            get
            {
                // A track-specific link is built only when the track can play on demand, with
                // channel context preferred over playlist. Otherwise the link falls back to the
                // channel's, then the playlist's, then the track's own share URI.
                if (CurrentChannel != null && CurrentTrack.CanPlayOnDemand())
                {
                    return TrackUriForChannelKey(CurrentTrack.Id, CurrentChannel.Key);
                }
                if (CurrentPlaylist != null && CurrentTrack.CanPlayOnDemand())
                {
                    return TrackUriForPlaylist(CurrentTrack.Id, CurrentPlaylist);
                }
                if (CurrentChannel != null)
                {
                    return CurrentChannel.ShareUri;
                }
                if (CurrentPlaylist != null)
                {
                    return CurrentPlaylist.ShareUri;
                }
                return CurrentTrack.ShareUri;
            }
        }

        AudioPlayer AudioPlayer
        {
            get { return app.AudioPlayer; }
        }
        
        TrackVoteManager TrackVoteManager
        {
            get { return app.TrackVoteManager; }
        }

        bool TrackIsInPlayer
        {
            // Matching ids are not enough: a player whose context is None does not count as
            // holding this track.
            get { return CurrentTrack.Id == AudioPlayer.Track?.Id && AudioPlayer.Context != BaseAudioPlayer.PlayerContext.None; }
        }

        /// <summary>
        /// Null when there is no playlist. It is passed as the playlist context to every vote call
        /// here.
        /// </summary>
        long? PlaylistId => CurrentPlaylist?.Id;

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
            AudioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            TrackVoteManager.PropertyChanged -= TrackVoteManagerOnPropertyChanged;
        }

        public bool Play(Channel channelContext = null)
        {
            // The checks run in order: no session, not playable on demand, or already playing each
            // return false. A track already held by the player is resumed rather than restarted,
            // and only otherwise is new playback requested.
            if (app.MemberSession == null)
            {
                logger.Warn("Play: aborting because no user is logged in.");
                return false;
            }
            if (!CurrentTrack.CanPlayOnDemand())
            {
                logger.Error("The track \"{0}\" (id {1}) cannot be played on demand.", CurrentTrack.TrackTitle, CurrentTrack.Id);
                return false;
            }
            if (TrackIsPlaying)
            {
                logger.Warn("Play called when track is already playing");
                return false;
            }
            if (TrackIsInPlayer)
            {
                logger.Info("Resuming track playback");
                AudioPlayer.Play();
                return true;
            }
            // Artwork and context come only from the channel passed to Play, not from
            // CurrentChannel.
            var artUrl = channelContext?.DefaultImageUrlString;
            logger.Info("Requesting track playback for track \"{0}\" (id {1}), with channelArtUrl: {2} and channel Context: {3}", CurrentTrack.TrackTitle, CurrentTrack.Id.ToString(), artUrl ?? "[null]", channelContext?.Key ?? "[null]");
            AudioPlayer.PlayTrack(CurrentTrack.Id, artUrl, channelContext: channelContext);
            return true;
        }

        public void Pause()
        {
            if (!TrackIsPlaying)
            {
                logger.Warn("Pause called when track wasn't playing.");
                return;
            }
            logger.Info("Pausing current track");
            // Pausing stops the player. A later Play goes to the resume branch only if the player
            // still holds this track with a context other than None.
            AudioPlayer.Stop();
        }

        bool CheckVoteState(bool upvote)
        {
            if (!CanVote)
            {
                return false;
            }
            // A missing voter list for the requested direction answers false before the vote
            // manager is consulted.
            if ((!upvote && CurrentTrack.Votes?.WhoDownvoted == null) ||
                (upvote && CurrentTrack.Votes?.WhoUpvoted == null))
            {
                return false;
            }
            return TrackVoteManager.CheckVote(upvote, CurrentTrack.Id);
        }

        [NotifyPropertyChangedInvocator]  
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Signing in or out changes CanVote, and with it both vote states.
                case nameof(IxsaZoApplication.Instance.MemberSession):
                    OnPropertyChanged(nameof(CanVote));
                    OnPropertyChanged(nameof(Upvoted));
                    OnPropertyChanged(nameof(Downvoted));
                    break;
            }
        }

        void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A change to the context, the loaded track or the player state can each change
                // TrackIsPlaying.
                case nameof(AudioPlayer.Context):
                case nameof(AudioPlayer.Track):
                case nameof(AudioPlayer.State):
                    OnPropertyChanged(nameof(TrackIsPlaying));
                    break;
            }
        }

        void TrackVoteManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // New recent votes may change how this track is voted, so both vote properties are
                // re-announced.
                case nameof(TrackVoteManager.RecentVotes):
                    OnPropertyChanged(nameof(Upvoted));
                    OnPropertyChanged(nameof(Downvoted));
                    break;
            }
        }
    }
}
