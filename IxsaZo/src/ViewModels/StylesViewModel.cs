/*
 * Lists the application's channel filters without the popular one and passes on the application's
 * notice that its filters changed. The constructor subscribes to the application's
 * PropertyChanged, and the application keeps that handler until Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The styles (channel filters) to browse, without the popular filter, which has a tab of its
    /// own.
    /// </summary>
    public class StylesViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IxsaZoApplication app;

        /// <summary>
        /// Without an application, the app's single instance is used.
        /// </summary>
        public StylesViewModel([CanBeNull] IxsaZoApplication app)
        {
            this.app = app ?? IxsaZoApplication.Instance;
            this.app.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Filtered anew into a new list on each read; null while the application's list is null.
        /// </summary>
        public List<ChannelFilter> ChannelFilters =>
            app.ChannelFilters?.Where(filter => filter.Key != ChannelsViewModel.PopularFilterKey).ToList();

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other changes of the application are ignored; only this one is raised again, under
            // this class's property name.
            if (args.PropertyName == nameof(IxsaZoApplication.ChannelFilters))
            {
                OnPropertyChanged(nameof(ChannelFilters));
            }
        }
    }
}
