using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// Base of the playlist lists: playing one of them hands the whole list to the player, which
    /// then moves through it with next and previous.
    /// </summary>
    public abstract class BasePlaylistsViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IxsaZoApplication app;

        protected BasePlaylistsViewModel(IxsaZoApplication app)
        {
            this.app = app;
            Api = app.Api;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected IxsaZoAPI Api { get; }

        public abstract List<Playlist> Playlists { get; protected set; }

        public abstract bool Loading { get; protected set; }

        /// <summary>
        /// False when nothing can be played: no playlist, or no member signed in.
        /// </summary>
        public bool Play(Playlist playlist)
        {
            if (playlist == null || app.MemberSession == null)
            {
                return false;
            }

            app.AudioPlayer.PlaylistsContext = Playlists;
            Task.Run(async () => await app.AudioPlayer.PlayPlaylist(playlist));
            return true;
        }

        public void Follow(Playlist playlist) => app.FollowedPlaylistsModel.Follow(playlist);

        public void Unfollow(Playlist playlist) => app.FollowedPlaylistsModel.Unfollow(playlist);

        /// <summary>
        /// When the playing playlist is in this list, next and previous move through this list.
        /// </summary>
        public void UpdateAudioPlayerContextIfNeeded()
        {
            var current = app.AudioPlayer.CurrentPlaylist;
            if (current != null && Playlists != null && Playlists.Contains(current))
            {
                app.AudioPlayer.PlaylistsContext = Playlists;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
