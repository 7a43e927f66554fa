/*
 * Tracks whether the application's favourite channel list has any entries and tells listeners only
 * when that answer flips. It keeps the value it last announced and compares it with the live one,
 * staying silent while inactive. Setting Active to true compares again, so a change missed while
 * hidden is raised once. The constructor subscribes to the application's PropertyChanged, and
 * Dispose must undo it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The channel hub's tabs: whether the member has favourites, so that the hub opens on them.
    /// Changes are reported only while the hub is on screen, and caught up when it shows again.
    /// </summary>
    public class ChannelsNavigatorViewModel : INotifyPropertyChanged, IDisposable, IActivatingViewModel
    {
        private readonly IxsaZoApplication app = IxsaZoApplication.Instance;
        private bool active;
        /// <summary>
        /// The value last announced; only a difference from it raises PropertyChanged, so favourite
        /// edits that keep the list non-empty stay silent.
        /// </summary>
        private bool reportedHasFavoriteChannels;

        public ChannelsNavigatorViewModel()
        {
            reportedHasFavoriteChannels = HasFavoriteChannels;
            app.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null list gives null &gt; 0, which is false, so having no list counts as having no
        /// favourites.
        /// </summary>
        public bool HasFavoriteChannels => app.FavoriteChannels?.Count > 0;

        public bool Active
        {
            set
            {
                active = value;
                if (active) ReportHasFavoriteChannels();
            }
        }

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ReportHasFavoriteChannels()
        {
            if (reportedHasFavoriteChannels == HasFavoriteChannels) return;
            reportedHasFavoriteChannels = HasFavoriteChannels;
            OnPropertyChanged(nameof(HasFavoriteChannels));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (active && args.PropertyName == nameof(IxsaZoApplication.FavoriteChannels))
            {
                ReportHasFavoriteChannels();
            }
        }
    }
}
