using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// A curator's page: the profile, loaded by its slug, and the curator's playlists, loaded
    /// beside it. The profile's values are null until it has loaded, or when it couldn't be.
    /// </summary>
    public sealed class CuratorDetailViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(CuratorDetailViewModel));
        private readonly IxsaZoApplication app;
        private readonly string curatorSlug;
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        private readonly Task detailsLoading;

        private CuratorDetail curator;
        private bool loading = true;

        public CuratorDetailViewModel(IxsaZoApplication app, string curatorSlug)
        {
            this.app = app;
            this.curatorSlug = curatorSlug;
            detailsLoading = LoadDetails();
            LoadPlaylists();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name => curator?.Name;

        public string Bio => curator?.Bio;

        public bool? IsStaff => curator?.Official;

        public int? PlaylistCount => curator?.PlaylistCount;

        public long? PlayCount => curator?.PlayCount;

        /// <summary>
        /// The curator's page on the website, which the app opens as this screen.
        /// </summary>
        public Uri UriToShare => new Uri(Config.Instance.WebsiteUri, Route.CuratorPath + "/" + curatorSlug);

        [NotNull]
        public List<Playlist> Playlists { get; private set; } = new List<Playlist>();

        /// <summary>
        /// True until the playlists have loaded.
        /// </summary>
        public bool Loading
        {
            get => loading;
            private set
            {
                if (loading == value) return;
                loading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Completes once the profile has loaded or couldn't be.
        /// </summary>
        public Task LoadingOfCuratorDetails() => detailsLoading;

        public Uri GetCuratorArtworkUri(int sizePx) => curator?.GetSizedImageUri(sizePx);

        public bool IsPlaying(Playlist playlist) =>
            playlist != null && app.AudioPlayer.IsInPlaylistsMode && app.AudioPlayer.CurrentPlaylist.Id == playlist.Id && !app.AudioPlayer.IsIdle;

        /// <summary>
        /// Plays one of the curator's playlists; next and previous in the player then move through
        /// them. False when it isn't one of them, nobody is signed in, or it is already playing.
        /// </summary>
        public bool Play(long playlistId)
        {
            var playlist = Playlists.Find(candidate => candidate.Id == playlistId);
            if (playlist == null || app.MemberSession == null || IsPlaying(playlist)) return false;

            app.AudioPlayer.PlaylistsContext = Playlists;
            Task.Run(() => app.AudioPlayer.PlayPlaylist(playlist));
            return true;
        }

        public void Dispose()
        {
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        private async Task LoadDetails()
        {
            try
            {
                curator = await BackgroundableOperation.Perform(token =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetCuratorDetail(curatorSlug, token)), lifecycleCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.ErrorException($"Couldn't load the curator {curatorSlug}.", e);
            }
        }

        private async void LoadPlaylists()
        {
            try
            {
                Playlists = await BackgroundableOperation.Perform(token =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetCuratorPlaylists(curatorSlug, token)), lifecycleCts.Token)
                    ?? new List<Playlist>();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                logger.ErrorException($"Couldn't load the playlists of the curator {curatorSlug}.", e);
            }
            Loading = false;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
