/*
 * Binds three consent switches to the app's shared DataPreferences object instead of keeping
 * copies, so the switches always read what the app holds. A setter changes that shared object in
 * place, announces the change and sends the whole object to the service. When sending fails,
 * Reload fetches the preferences again, and the app's DataPreferences change event refreshes all
 * three switches. Dispose cancels a load in progress through lifecycleCts and stops listening to
 * the app.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The member's consents. They are loaded afresh when the screen opens, and each change is
    /// saved at once; a change that can't be saved is undone by reloading. An unanswered consent
    /// shows as off.
    /// </summary>
    public sealed class PrivacySettingsViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(PrivacySettingsViewModel));
        /// <summary>
        /// Taken from the app's single instance rather than passed in by the caller.
        /// </summary>
        private readonly IxsaZoApplication app = IxsaZoApplication.Instance;
        /// <summary>
        /// Cancelled in Dispose, so a load still running ends through its cancellation catch.
        /// </summary>
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();

        private bool loading;

        public PrivacySettingsViewModel()
        {
            app.PropertyChanged += AppOnPropertyChanged;
            // Reload is async void and not awaited, so the constructor returns while Loading is
            // still true.
            Reload();
        }

        public event PropertyChangedEventHandler PropertyChanged;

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

        public bool PersonalizeAds
        {
            get => app.DataPreferences?.PersonalizeAds ?? false;
            // The current value is read before the change, so Save can skip a setter call that
            // changes nothing.
            set => Save(value, PersonalizeAds, preferences => preferences.PersonalizeAds = value);
        }

        public bool Newsletters
        {
            get => app.DataPreferences?.Newsletters ?? false;
            set => Save(value, Newsletters, preferences => preferences.Newsletters = value);
        }

        public bool MarketingAndPromotions
        {
            get => app.DataPreferences?.MarketingAndPromotions ?? false;
            set => Save(value, MarketingAndPromotions, preferences => preferences.MarketingAndPromotions = value);
        }

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// On cancellation it returns without clearing Loading, since the view model is being
        /// disposed; any other failure is logged and Loading still goes false, leaving the switches
        /// as the app last held them.
        /// </summary>
        private async void Reload()
        {
            Loading = true;
            try
            {
                var token = lifecycleCts.Token;
                await DefaultRetryPolicy.ExecuteAsync(() => app.RefreshDataPreferencesAsync(token));
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't load the data preferences.", e);
            }
            Loading = false;
        }

        /// <summary>
        /// The app's preferences change at once, so that the rest of the app sees the new consent.
        /// </summary>
        private async void Save(bool value, bool current, Action<DataPreferences> change, [CallerMemberName] string propertyName = null)
        {
            var preferences = app.DataPreferences;
            // With no preferences loaded yet, the switch cannot change and keeps reading as off.
            if (value == current || preferences == null) return;

            change(preferences);
            OnPropertyChanged(propertyName);
            try
            {
                // The whole shared object is sent, so it also carries consents changed by other
                // calls that are still under way.
                await DefaultRetryPolicy.ExecuteAsync(() => app.Api.PutDataPreferences(preferences));
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't save the data preferences.", e);
                // After Dispose no reload is started.
                if (!lifecycleCts.IsCancellationRequested) Reload();
            }
        }

        /// <summary>
        /// All three switches are announced because a new preferences object may differ in any of
        /// them.
        /// </summary>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IxsaZoApplication.DataPreferences)) return;
            OnPropertyChanged(nameof(PersonalizeAds));
            OnPropertyChanged(nameof(Newsletters));
            OnPropertyChanged(nameof(MarketingAndPromotions));
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
