/*
 * Loads one playlist by id and exposes its followed and playing state and a share URI. It also
 * turns user requests to follow, unfollow, play or pause into calls on an action provider, raising
 * events so a view can react. Reads go through IDataProvider and commands through IActionProvider.
 * The nested DataProvider and ActionProvider implement these over the application's API, audio
 * player, ad manager and followed-playlists model, so other implementations can be supplied. Init
 * must run first to start the load. Dispose cancels a load still in flight, so no result or Error
 * arrives after it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Api;
using IxsaZo.Annotations;
using IxsaZo.Support;
using IxsaZo.Ads;
using static IxsaZo.Api.IxsaZoAPI;
using static IxsaZo.Support.FlurryHelper;

namespace IxsaZo.Android.ViewModels
{
    public class PlaylistMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        public interface IDataProvider
        {
            Uri WebsiteUri { get; }
            bool IsPlaylistFollowed(Playlist playlist);
            bool IsPlaylistPlaying(Playlist playlist);
            bool IsPlaylistInPlayer(Playlist playlist);
            bool IsAudioAdPlaying();
            Task<Playlist> GetPlaylist(long playlistId, CancellationToken token);
        }

        public interface IActionProvider
        {
            void ToggleAds();
            void StopAds();
            void Play(Playlist playlist);
            void Stop();
            void FollowPlaylist(Playlist playlist);
            void UnfollowPlaylist(Playlist playlist);
        }

        public class DataProvider : IDataProvider
        {
            private readonly IxsaZoApplication application;
            private readonly IxsaZoAPI api;
            private readonly AudioPlayer audioPlayer;
            private readonly AdManager adManager;

            public DataProvider(IxsaZoApplication application)
            {
                this.application = application;
                api = IxsaZoApplication.Instance.Api;
                audioPlayer = application.AudioPlayer;
                adManager = application.AdManager;
            }

            public Uri WebsiteUri => application.WebsiteUri;

            public Task<Playlist> GetPlaylist(long playlistId, CancellationToken token)
            {
                // The API call goes through the default retry policy. The cancellation token
                // handed in by Perform is passed down to each attempt.
                return BackgroundableOperation.Perform(async cancellationToken =>
                {
                    return await DefaultRetryPolicy.ExecuteAsync(() => api.GetPlaylistDetail(playlistId, cancellationToken));
                }, token);
            }

            public bool IsPlaylistPlaying(Playlist playlist)
            {
                if (!IsPlaylistInPlayer(playlist))
                    return false;

                // While any audio ad is active, the ad's own playing state counts as this
                // playlist's playing state. Otherwise the playlist counts as playing whenever the
                // player is not idle.
                return adManager.AnyAudioAdPlaying ? adManager.AudioAdController.AudioAdPlaying : !audioPlayer.IsIdle;
            }

            public bool IsPlaylistInPlayer(Playlist playlist)
            {
                // The short-circuit reads CurrentPlaylist.Id only when the player is in playlists
                // mode. A null playlist is never in the player.
                return playlist != null && (audioPlayer.IsInPlaylistsMode && playlist.Id == audioPlayer.CurrentPlaylist.Id);
            }

            public bool IsAudioAdPlaying()
            {
                return adManager.AnyAudioAdPlaying;
            }

            public bool IsPlaylistFollowed(Playlist playlist)
            {
                return application.FollowedPlaylistsModel.IsFollowed(playlist);
            }
        }

        public class ActionProvider : IActionProvider
        {
            private readonly IxsaZoApplication application;
            private readonly AudioPlayer audioPlayer;
            private readonly AdManager adManager;

            public ActionProvider(IxsaZoApplication application)
            {
                this.application = application;
                this.audioPlayer = application.AudioPlayer;
                adManager = application.AdManager;
            }

            public void ToggleAds()
            {
                adManager.AudioAdController.TogglePlayback();
            }

            public void StopAds()
            {
                adManager.AudioAdController.StopPlayback();
            }

            /// <summary>
            /// The tune-in event is logged only after the PlayPlaylist task completes. Callers
            /// return before that, because this method is async void.
            /// </summary>
            public async void Play(Playlist playlist)
            {
                await audioPlayer.PlayPlaylist(playlist);

                TuneInEvent.LogEvent(TuneInOrigins.PlaylistDetail, Items.Playlist);
            }

            public void Stop()
            {
                // Passes TimeSpan.Zero as the stop argument.
                audioPlayer.Stop(default(TimeSpan));
            }

            public void FollowPlaylist(Playlist playlist)
            {
                application.FollowedPlaylistsModel.Follow(playlist);
            }

            public void UnfollowPlaylist(Playlist playlist)
            {
                application.FollowedPlaylistsModel.Unfollow(playlist);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action Error;
        public event Action PlaybackStarted;
        public event Action<Playlist> PlaylistFollowed;
        public event Action<Playlist> PlaylistUnfollowed;

        private readonly Logger logger = LogManager.GetLogger(nameof(PlaylistMenuViewModel));
        private readonly IDataProvider dataProvider;
        private readonly IActionProvider actionProvider;
        private readonly long playlistId;
        private Playlist playlist;
        /// <summary>
        /// Created in Init and cancelled in Dispose. Its token ties the playlist load to this view
        /// model's lifetime.
        /// </summary>
        private CancellationTokenSource lifecycleCts;

        public Playlist Playlist
        {
            get
            {
                return playlist;
            }
            private set
            {
                playlist = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Requires a loaded Playlist. The slug is resolved relative to WebsiteUri, so a base
        /// without a trailing slash has its last path segment replaced.
        /// </summary>
        public Uri PlaylistUriToShare => new Uri(dataProvider.WebsiteUri, Playlist.Slug);
        public bool IsFollowed => dataProvider.IsPlaylistFollowed(Playlist);
        public bool IsPlaying => dataProvider.IsPlaylistPlaying(Playlist);

        public PlaylistMenuViewModel(long playlistId, IDataProvider dataProvider, IActionProvider actionProvider)
        {
            this.playlistId = playlistId;
            this.dataProvider = dataProvider;
            this.actionProvider = actionProvider;
        }

        /// <summary>
        /// Must be called before Dispose, which uses the source created here.
        /// </summary>
        public void Init()
        {
            lifecycleCts = new CancellationTokenSource();
            LoadPlaylistInfo();
        }

        public void Dispose()
        {
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// Following through this toggle raises PlaylistFollowed. Unfollowing always raises
        /// PlaylistUnfollowed.
        /// </summary>
        public void ToggleFollow()
        {
            if (IsFollowed)
            {
                Unfollow();
            }
            else
            {
                Follow(true);
            }
        }

        public void Follow(bool notify = false)
        {
            actionProvider.FollowPlaylist(Playlist);

            if (notify)
            {
                PlaylistFollowed?.Invoke(Playlist);
            }
        }

        public void TogglePlayback()
        {
            // Asks the data provider directly, so the choice uses current player and ad state
            // rather than a cached value.
            if (dataProvider.IsPlaylistPlaying(Playlist))
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The token is captured before the await, so a Dispose during the request is seen
        /// afterwards. A result arriving after cancellation is then dropped instead of updating the
        /// view model.
        /// </summary>
        private async void LoadPlaylistInfo()
        {
            CancellationToken token = lifecycleCts.Token;
            try
            {
                Playlist playlist = await dataProvider.GetPlaylist(playlistId, token);
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // A null result is treated as a load failure.
                if (playlist == null)
                {
                    Error?.Invoke();
                    return;
                }

                // The setter raises PropertyChanged with the name "Playlist".
                Playlist = playlist;
            }
            catch (OperationCanceledException)
            {
                // nothing to do
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception while loading playlist for context menu", ex);
                // An exception raised after Dispose is still logged, but Error is not raised.
                if (!token.IsCancellationRequested)
                {
                    Error?.Invoke();
                }
            }
        }

        private void Pause()
        {
            // While an ad plays, only the ad is stopped, and the playlist playback is left as is.
            if (dataProvider.IsAudioAdPlaying())
            {
                actionProvider.StopAds();
            }
            else
            {
                actionProvider.Stop();
            }
        }

        private void Play()
        {
            // An ad is toggled only when this playlist is the one in the player. If another source
            // is in the player, this playlist starts instead.
            if (dataProvider.IsAudioAdPlaying() && dataProvider.IsPlaylistInPlayer(Playlist))
            {
                actionProvider.ToggleAds();
            }
            else
            {
                actionProvider.Play(Playlist);
                // Raised as soon as Play is requested. It does not wait for playback to begin,
                // since the action provider's Play returns immediately.
                PlaybackStarted?.Invoke();
            }
        }

        private void Unfollow()
        {
            actionProvider.UnfollowPlaylist(Playlist);
            PlaylistUnfollowed?.Invoke(Playlist);
        }
    }
}
