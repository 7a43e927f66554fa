using System.Threading.Tasks;
using IxsaZo.Logging;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The dialog at the end of a playlist: play it again, follow or unfollow it.
    /// </summary>
    public sealed class PlaylistEndViewModel
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(PlaylistEndViewModel));
        private readonly IxsaZoApplication app = IxsaZoApplication.Instance;

        public PlaylistEndViewModel(Playlist playlist)
        {
            Playlist = playlist;
            IsFollowing = app.FollowedPlaylistsModel.IsFollowed(playlist);
        }

        public Playlist Playlist { get; }

        /// <summary>
        /// Changes as soon as the following is toggled, and back if the service refuses.
        /// </summary>
        public bool IsFollowing { get; private set; }

        public void Play()
        {
            if (Playlist == null || app.MemberSession == null) return;
            Task.Run(() => app.AudioPlayer.PlayPlaylist(Playlist));
        }

        public async void ToggleFollowing()
        {
            if (Playlist == null) return;

            var follow = !IsFollowing;
            IsFollowing = follow;
            var result = await app.FollowedPlaylistsModel.ToggleFollowing(Playlist, follow);
            if (result.Status != AsyncOperationStatus.Success)
            {
                logger.ErrorException($"Couldn't {(follow ? "follow" : "unfollow")} the playlist {Playlist.Id}.", result.Exception);
                IsFollowing = !follow;
            }
        }
    }
}
