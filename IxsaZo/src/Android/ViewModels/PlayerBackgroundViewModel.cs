/*
 * Exposes a PlayerViewModel and the application to surfaces outside the app. Nearly every property
 * forwards to the player model, and every PropertyChanged from that model is re-raised with this
 * object as sender. From the application only MemberSession changes matter; each one becomes a
 * change of SpecialState, because a missing session overrides the player's state with NotLoggedIn.
 * The constructor subscribes to both sources, and Dispose is what unsubscribes.
 */
using System;
using System.ComponentModel;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.ViewModels;

namespace IxsaZo.Android.ViewModels
{
    /// <summary>
    /// The player's state for what shows it outside the app's screens: the notification, the media
    /// session and the widgets. It reads the player view model and adds the signed-out state.
    /// </summary>
    public sealed class PlayerBackgroundViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Mirrors the player model's special-state names and adds NotLoggedIn, because
        /// SpecialState converts by name.
        /// </summary>
        public enum SpecialStates
        {
            None,
            Offline,
            Buffering,
            Advertisement,
            RemoteDevice,
            NotLoggedIn
        }

        private readonly IxsaZoApplication app;
        /// <summary>
        /// Static, so every instance forwards the same player model, each with its own handler
        /// attached.
        /// </summary>
        private static readonly PlayerViewModel player = new PlayerViewModel();

        public PlayerBackgroundViewModel(IxsaZoApplication app)
        {
            this.app = app;
            player.PropertyChanged += PlayerOnPropertyChanged;
            app.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null session wins over any player state; otherwise the player's value is matched by
        /// name, and Enum.Parse throws ArgumentException for a name with no member here.
        /// </summary>
        public SpecialStates SpecialState => app.MemberSession == null
            ? SpecialStates.NotLoggedIn
            : (SpecialStates)Enum.Parse(typeof(SpecialStates), player.SpecialState.ToString());

        public BaseAudioPlayer.PlayerState State => player.State;

        public bool PlayerInIdleState => State == BaseAudioPlayer.PlayerState.Idle;

        public PlayerViewModel.PlayerMode Mode => player.Mode;

        public bool IsRadioMode => Mode == PlayerViewModel.PlayerMode.Radio;

        public bool IsPlaylistMode => Mode == PlayerViewModel.PlayerMode.Playlist;

        public bool IsShowEpisodeMode => Mode == PlayerViewModel.PlayerMode.ShowEpisode;

        public bool IsCasting => player.IsCasting;

        public bool CanPause => player.CanPause;

        public string DeviceName => player.DeviceName;

        public IxsaZoAPI.Channel CurrentChannel => player.CurrentChannel;

        public IxsaZoAPI.Playlist CurrentPlaylist => player.CurrentPlaylist;

        public IxsaZoAPI.Track PlayingTrack => player.PlayingTrack;

        public string RelevantPlayerInfo => player.RelevantPlayerInfo;

        public TimeSpan? Duration => player.Duration;

        public TimeSpan? CurrentPlaybackTime => player.CurrentPlaybackTime;

        /// <summary>
        /// What plays, as the media session titles it: the channel, the playlist or the show.
        /// </summary>
        public string CurrentMediaTitle => CurrentChannel?.Name ?? CurrentPlaylist?.Name ?? player.CurrentShow?.Name;

        public void Dispose()
        {
            player.PropertyChanged -= PlayerOnPropertyChanged;
            app.PropertyChanged -= AppOnPropertyChanged;
        }

        private void PlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The args pass through unchanged, so listeners receive the player model's property
            // names.
            PropertyChanged?.Invoke(this, args);
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IxsaZoApplication.MemberSession))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SpecialState)));
            }
        }
    }
}
