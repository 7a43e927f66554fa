/*
 * Holds the three playlist tab view models (popular, new and followed) and exposes the one for the
 * selected tab. Each is built on first access with its own ordering, so a tab that is never shown
 * is never built, and Dispose disposes only the ones that were built. Switching tabs first asks
 * the newly selected view model to update the audio player context, then raises SelectedTab and
 * SelectedViewModel.
 */
using IxsaZo.Ads;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace IxsaZo.ViewModels
{
    public class PlaylistsNavigatorViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IxsaZoApplication app;
        public enum Tabs { Popular, New, Followed };

        /// <summary>
        /// Set by the constructor without any notification; only the setter raises changes.
        /// </summary>
        private Tabs selectedTab;
        private FacetedPlaylistsViewModel popularPlaylistsViewModel;
        private FacetedPlaylistsViewModel newPlaylistsViewModel;
        private FollowedPlaylistsViewModel followedPlaylistsViewModel;
        private bool disposed;

        public PlaylistsNavigatorViewModel(IxsaZoApplication app, Tabs selectedTab = Tabs.Popular)
        {
            this.app = app;
            this.selectedTab = selectedTab;
        }

        /// <summary>
        /// Selecting the same tab again skips the context update and the notifications.
        /// SelectedViewModel already points at the new tab when UpdateAudioPlayerContextIfNeeded
        /// runs, so that tab's view model is built here if it did not exist yet.
        /// </summary>
        public Tabs SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (value == selectedTab)
                {
                    return;
                }
                selectedTab = value;
                SelectedViewModel.UpdateAudioPlayerContextIfNeeded();
                OnPropertyChanged(nameof(SelectedTab));
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }
        /// <summary>
        /// Returns null only for a value outside the three defined tabs.
        /// </summary>
        public BasePlaylistsViewModel SelectedViewModel
        {
            get
            {
                switch (selectedTab)
                {
                    case Tabs.Popular:
                        return PopularPlaylistsViewModel;
                    case Tabs.New:
                        return NewPlaylistsViewModel;
                    case Tabs.Followed:
                        return FollowedPlaylistsViewModel;
                    default:
                        return null;
                }
            }
        }
        public FacetedPlaylistsViewModel PopularPlaylistsViewModel
        {
            get
            {
                if (popularPlaylistsViewModel == null)
                {
                    // Both faceted tabs pass null and 1 as the remaining arguments and differ only
                    // in ordering.
                    popularPlaylistsViewModel = new FacetedPlaylistsViewModel(app, IxsaZoAPI.ResultOrdering.PopularityDescending, null, 1);
                }
                return popularPlaylistsViewModel;
            }
        }
        public FacetedPlaylistsViewModel NewPlaylistsViewModel
        {
            get
            {
                if (newPlaylistsViewModel == null)
                {
                    newPlaylistsViewModel = new FacetedPlaylistsViewModel(app, IxsaZoAPI.ResultOrdering.CreatedAtDescending, null, 1);
                }
                return newPlaylistsViewModel;
            }
        }
        public FollowedPlaylistsViewModel FollowedPlaylistsViewModel
        {
            get
            {
                if (followedPlaylistsViewModel == null)
                {
                    // Followed playlists are ordered by follow date.
                    followedPlaylistsViewModel = new FollowedPlaylistsViewModel(app, IxsaZoAPI.ResultOrdering.FollowDate);
                }
                return followedPlaylistsViewModel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Runs once, and the flag is set only when disposing; view models never built stay null
        /// and are skipped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                popularPlaylistsViewModel?.Dispose();
                newPlaylistsViewModel?.Dispose();
                followedPlaylistsViewModel?.Dispose();

                popularPlaylistsViewModel = null;
                newPlaylistsViewModel = null;
                followedPlaylistsViewModel = null;
                disposed = true;
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
