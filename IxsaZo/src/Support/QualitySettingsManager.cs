/*
 * Keeps the user's streaming quality choice for Wi-Fi and for cellular in step with the server,
 * and raises change events for both. The full catalogue arrives through
 * UpdateEveryAvailableQualityFromApiBasedProperty. That method first migrates any choice saved
 * under the legacy stream-set keys and then loads the server's preferences. A change of the app's
 * MemberSession reloads the per-user lists and the preferences. The two selected PreferredQuality
 * fields are shared by every path, and the getters resolve them lazily to a QualitySetting from
 * the catalogue, while a cellular "disabled" choice exists only locally as a settings flag plus
 * two sentinel objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.Support
{
    public class QualitySettingsManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Sentinel for the cellular "disabled" choice that exists only on the client. It is
        /// recognised by reference, so callers must pass this exact instance to SetMobileQuality.
        /// </summary>
        public static readonly IxsaZoAPI.QualitySetting DisabledCellularQuality = new IxsaZoAPI.QualitySetting
        {
            Key = "<disabled>",
            Id = -1,
            Name = "Disabled"
        };

        /// <summary>
        /// PreferredQuality counterpart of DisabledCellularQuality, stored in
        /// selectedCellularQuality and compared by reference. Its QualityId of -1 lets the same-id
        /// check in SetMobileQuality treat a repeat disable as no change.
        /// </summary>
        public static readonly IxsaZoAPI.PreferredQuality DisabledCellularPreferredQuality =
            new IxsaZoAPI.PreferredQuality
            {
                QualityId = -1,
                ClientDeviceCategory = "native_mobile",
                ConnectionClassString = "cellular"
            };

        /// <summary>
        /// Settings flag whose presence, whatever its value, marks cellular as disabled. It
        /// overrides the server's cellular preference in CurrentQuality and
        /// RefreshSelectedPreferredQualitiesFromServer.
        /// </summary>
        private const string UseDisabledCellularQualityKey = "useDisabledCellularQuality";

        /// <summary>
        /// Keys from the older stream-set scheme. Each holds a stream set Key, which the upgrade
        /// reads once and then removes.
        /// </summary>
        private const string LegacyPremiumWiFiStreamSetKey = "premiumWiFiStreamSet";
        private const string LegacyFreeWiFiStreamSetKey = "freeWiFiStreamSet";
        private const string LegacyPremiumCellularStreamSetKey = "premiumCellularStreamSet";
        private const string LegacyFreeCellularStreamSetKey = "freeCellularStreamSet";

        private readonly IxsaZoApplication app;

        /// <summary>
        /// Catalogue sorted by Position. Starting empty keeps the Count checks and Find calls
        /// working before the first update.
        /// </summary>
        public List<IxsaZoAPI.QualitySetting> EveryAvailableQualitySetting { get; private set; } =
            new List<IxsaZoAPI.QualitySetting>();

        public List<IxsaZoAPI.QualitySetting> UserAvailableWifiQualitySettings { get; private set; } =
            new List<IxsaZoAPI.QualitySetting>();

        public List<IxsaZoAPI.QualitySetting> UserAvailableCellularQualitySettings { get; private set; } =
            new List<IxsaZoAPI.QualitySetting>();

        /// <summary>
        /// Cached choices, where null means not yet resolved; the getters then fill them with a
        /// default.
        /// </summary>
        private IxsaZoAPI.PreferredQuality selectedWifiQuality;
        private IxsaZoAPI.PreferredQuality selectedCellularQuality;

        private readonly Logger logger = LogManager.GetLogger(nameof(QualitySettingsManager));

        public QualitySettingsManager(IxsaZoApplication app)
        {
            this.app = app;

            // Subscribed for the lifetime of the app, though only MemberSession changes are acted
            // on.
            app.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reading either getter can write the backing field, since CurrentQuality caches a default
        /// when none is set.
        /// </summary>
        public IxsaZoAPI.QualitySetting SelectedWifiQuality => CurrentQuality(false);
        public IxsaZoAPI.QualitySetting SelectedCellularQuality => CurrentQuality(true);

        /// <summary>
        /// The caller's list is kept and sorted in place. The migration runs before the server
        /// refresh because both need a non-empty catalogue, and the migrated choice should be
        /// applied first.
        /// </summary>
        public void UpdateEveryAvailableQualityFromApiBasedProperty(List<IxsaZoAPI.QualitySetting> qualitySettings)
        {
            EveryAvailableQualitySetting = qualitySettings;
            EveryAvailableQualitySetting.Sort((x, y) => x.Position.CompareTo(y.Position));

            UpgradeFromStreamSetsImplementation();
            RefreshSelectedPreferredQualitiesFromServer();
        }

        /// <summary>
        /// Returns false when the input or session is missing, the catalogue is empty or any step
        /// throws. Returns true when the choice is stored or its QualityId already matches the
        /// cached one.
        /// </summary>
        public async Task<bool> SetMobileQuality(bool forCellular, IxsaZoAPI.QualitySetting qualitySetting, CancellationToken token)
        {
            var previousCellularQuality = selectedCellularQuality;
            var previousWifiQuality = selectedWifiQuality;

            try
            {
                if
                (
                    qualitySetting == null ||
                    app.MemberSession?.Member?.Id is null ||
                    app.MemberSession?.Key is null ||
                    EveryAvailableQualitySetting.Count == 0
                )
                {
                    return false;
                }

                var pq = IxsaZoAPI.PreferredQuality.FromQualitySetting(qualitySetting, true, forCellular);

                if (forCellular)
                {
                    // Special option
                    if (qualitySetting == DisabledCellularQuality)
                    {
                        pq = DisabledCellularPreferredQuality;
                    }

                    // Same QualityId means no change: no event, no server call, and the disabled
                    // flag is left as is. Example: selecting id 3 while id 3 is cached returns
                    // true at once.
                    if (selectedCellularQuality?.QualityId == pq.QualityId)
                    {
                        return true;
                    }

                    // The field changes before the server call, so if that call fails the previous
                    // pick is restored in the catch below.
                    this.selectedCellularQuality = pq;

                    OnPropertyChanged(nameof(SelectedCellularQuality));
                }
                else
                {
                    if (selectedWifiQuality?.QualityId == pq.QualityId)
                    {
                        return true;
                    }

                    this.selectedWifiQuality = pq;

                    OnPropertyChanged(nameof(SelectedWifiQuality));
                }

                var appSettings = SettingsStorage.ApplicationSettings;

                // Disabling is recorded only in local settings and never sent to the server. The
                // server keeps its last cellular value, which is why the flag is checked before
                // server data elsewhere.
                if (pq == DisabledCellularPreferredQuality)
                {
                    appSettings.Add(UseDisabledCellularQualityKey, "true");
                }
                else
                {
                    // Set the server settings
                    await app.Api.SetSingleQualitySetting(
                        app.MemberSession.Member.Id,
                        app.MemberSession.Key,
                        pq,
                        token);
                    
                    // A successful server choice for cellular clears the local disabled flag so it
                    // no longer overrides the server value.
                    if (forCellular)
                    {
                        appSettings.Remove(UseDisabledCellularQualityKey);
                    }
                }

                // Reached only after the server call has returned, so settings are saved only for
                // choices that were stored.
                appSettings.Save();

                return true;
            }
            catch (Exception e)
            {
                logger.Error("Error while setting the quality for this user: {0}", e);

                // Both fields are compared with the values captured on entry and reset only where
                // they changed, so a failure raises events just for the network that was altered.
                if (selectedCellularQuality != previousCellularQuality)
                {
                    selectedCellularQuality = previousCellularQuality;
                    OnPropertyChanged(nameof(SelectedCellularQuality));
                }

                if (selectedWifiQuality != previousWifiQuality)
                {
                    selectedWifiQuality = previousWifiQuality;
                    OnPropertyChanged(nameof(SelectedWifiQuality));
                }

                return false;
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resolves the cached PreferredQuality to a catalogue entry. It returns null when no entry
        /// has a matching Id, for instance while the catalogue is still empty.
        /// </summary>
        private IxsaZoAPI.QualitySetting CurrentQuality(bool forCellular)
        {
            var pq = forCellular ? selectedCellularQuality : selectedWifiQuality;

            // If we don't have a cached one
            // Try to assign it based off anything (if we're logged in)
            // Or assign it the default quality
            if (pq == null)
            {
                // With the disabled flag set, the sentinel is cached and the local pq stays null;
                // the sentinel check below then returns DisabledCellularQuality.
                if (forCellular && SettingsStorage.ApplicationSettings.ContainsKey(UseDisabledCellularQualityKey))
                {
                    this.selectedCellularQuality = DisabledCellularPreferredQuality;
                }
                else
                {
                    // The default comes from the per-user list for this network, falling back to
                    // the first catalogue entry.
                    pq = IxsaZoAPI.PreferredQuality.FromQualitySetting(
                        GetDefaultQualitySetting(forCellular),
                        true,
                        forCellular);

                    if (forCellular)
                    {
                        this.selectedCellularQuality = pq;
                    }
                    else
                    {
                        this.selectedWifiQuality = pq;
                    }
                }
            }

            // Checked on the field rather than on pq, so a disabled choice cached earlier is also
            // caught.
            if (forCellular && selectedCellularQuality == DisabledCellularPreferredQuality)
            {
                return DisabledCellularQuality;
            }

            return EveryAvailableQualitySetting.Find(qualitySetting => qualitySetting.Id == pq?.QualityId);
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Login, logout and session swaps all land here. Both refreshes are async void, so
            // after their first await they run without waiting for each other.
            if (args.PropertyName == nameof(IxsaZoApplication.MemberSession))
            {
                RefreshUserAvailableQualitySettings();
                RefreshSelectedPreferredQualitiesFromServer();
            }
        }

        private void UpgradeFromStreamSetsImplementation()
        {
            // Needs the legacy stream sets, a signed-in member to choose the premium or free key,
            // and a catalogue to map bitrates onto.
            if (app.StreamSets == null
                || app.MemberSession?.Member == null || EveryAvailableQualitySetting.Count == 0)
            {
                return;
            }

            // Both upgrades are async void, and each reads its legacy key synchronously before its
            // first await. The keys are therefore still present when read, even though they are
            // removed right after these calls return. Removal happens whether or not the server
            // update later succeeds, so each saved value is migrated at most once.
            UpgradeWifiSetting();
            UpgradeCellularSetting();

            var appSettings = SettingsStorage.ApplicationSettings;
            appSettings.Remove(LegacyPremiumWiFiStreamSetKey);
            appSettings.Remove(LegacyFreeWiFiStreamSetKey);
            appSettings.Remove(LegacyPremiumCellularStreamSetKey);
            appSettings.Remove(LegacyFreeCellularStreamSetKey);
        }

        private async void UpgradeWifiSetting()
        {
            // Premium and free members had separate legacy keys, and only the one matching the
            // member's current status is migrated.
            var settingsKey = app.MemberSession.Member.PremiumIsActive()
                ? LegacyPremiumWiFiStreamSetKey
                : LegacyFreeWiFiStreamSetKey;

            var streamSet = GetSavedStreamSet(settingsKey);

            if (streamSet != null)
            {
                var desiredQuality = PickDesiredQualityFromLegacyStreamSet(streamSet);

                // Run through the default retry policy; SetMobileQuality catches its own
                // exceptions and returns false.
                await BackgroundableOperation.Perform(token =>
                    IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => SetMobileQuality(false, desiredQuality, token)), CancellationToken.None);
            }
        }

        private async void UpgradeCellularSetting()
        {
            var settingsKey = app.MemberSession.Member.PremiumIsActive()
                ? LegacyPremiumCellularStreamSetKey
                : LegacyFreeCellularStreamSetKey;

            var streamSet = GetSavedStreamSet(settingsKey);

            // A stored "<disabled>" value is accepted even when no stream set has that key. The
            // resulting null stream set then maps to DisabledCellularQuality.
            if (streamSet != null ||
                (SettingsStorage.ApplicationSettings.TryGetValue(settingsKey, out string savedKey) &&
                 savedKey == "<disabled>"))
            {
                var desiredQuality = PickDesiredQualityFromLegacyStreamSet(streamSet);

                await BackgroundableOperation.Perform(token =>
                    IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => SetMobileQuality(true, desiredQuality, token)), CancellationToken.None);
            }
        }

        /// <summary>
        /// Returns the legacy stream set whose Key equals the saved value, or null when the key is
        /// unset or no set matches.
        /// </summary>
        private IxsaZoAPI.StreamSet GetSavedStreamSet(string settingsKey)
        {
            var appSets = app.StreamSets;

            if (SettingsStorage.ApplicationSettings.TryGetValue(settingsKey,
                out string streamSetKey))
            {
                return appSets.Find(streamSet => streamSet.Key == streamSetKey);
            }

            return null;
        }

        /// <summary>
        /// Maps an old stream set to the catalogue entry with the lowest KiloBitrate at or above
        /// the set's first stream bitrate, or else to the highest entry. Example: with a catalogue
        /// of 800, 1500 and 3000, a bitrate of 1200 picks 1500 and 5000 picks 3000. A null set
        /// means disabled, and a missing bitrate gives null, which SetMobileQuality rejects.
        /// </summary>
        private IxsaZoAPI.QualitySetting PickDesiredQualityFromLegacyStreamSet(IxsaZoAPI.StreamSet streamSet)
        {
            // Sort this list low to high bitrate
            var list = EveryAvailableQualitySetting.OrderBy(setting => setting.ContentQuality.KiloBitrate);

            if (streamSet == null)
            {
                return DisabledCellularQuality;
            }

            var oldBitrate = streamSet.StreamList?.Channels?.First()?.Streams?.First()?.BitRate;

            // Shouldn't happen but just in case
            if (!oldBitrate.HasValue)
            {
                return null;
            }

            foreach (var desiredFromLowestBitrate in list.Where(desiredFromLowestBitrate => oldBitrate <= desiredFromLowestBitrate.ContentQuality.KiloBitrate))
            {
                return desiredFromLowestBitrate;
            }
            
            // Otherwise the highest quality possible
            return list.LastOrDefault();
        }

        /// <summary>
        /// Needs only the member's ApiKey, unlike the preference calls that use the member Id and
        /// session Key.
        /// </summary>
        private async void RefreshUserAvailableQualitySettings()
        {
            if (app.MemberSession?.Member?.ApiKey == null)
            {
                return;
            }

            var apiKey = app.MemberSession.Member.ApiKey;
            
            try
            {
                var wifiQuality = await BackgroundableOperation.Perform(
                    async token => await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetUserAvailableQualitiesFromServer("wifi", apiKey, token)), CancellationToken.None);

                // Results are stored as returned, and Sort is skipped when a fetch returns null.
                // The change events follow only once both fetches have finished.
                UserAvailableWifiQualitySettings = wifiQuality;

                UserAvailableWifiQualitySettings?.Sort((x, y) => x.Position.CompareTo(y.Position));

                var cellularQuality = await BackgroundableOperation.Perform(
                    async token => await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetUserAvailableQualitiesFromServer("cellular", apiKey, token)), CancellationToken.None);

                UserAvailableCellularQualitySettings = cellularQuality;

                UserAvailableCellularQualitySettings?.Sort((x, y) => x.Position.CompareTo(y.Position));

                OnPropertyChanged(nameof(UserAvailableWifiQualitySettings));
                OnPropertyChanged(nameof(UserAvailableCellularQualitySettings));
            }
            catch (Exception e)
            {
                logger.Error($"Error while getting user available quality settings. {e}");
            }
        }

        private async void RefreshSelectedPreferredQualitiesFromServer()
        {
            // A missing Id or Key is taken as logout. The cache and the disabled flag are cleared,
            // so the next getter read falls back to defaults.
            if (app.MemberSession?.Member?.Id == null ||
                app.MemberSession?.Key == null)
            {
                logger.Debug("User has logged out.");
                selectedCellularQuality = null;
                selectedWifiQuality = null;
                SettingsStorage.ApplicationSettings.Remove(UseDisabledCellularQualityKey);

                OnPropertyChanged(nameof(SelectedCellularQuality));
                OnPropertyChanged(nameof(SelectedWifiQuality));
                return;
            }

            try
            {
                // Without a catalogue the server ids could not be resolved, so the cached choices
                // are left as they are.
                if (EveryAvailableQualitySetting.Count == 0)
                {
                    logger.Warn(
                        "No quality settings when trying to get the user's preferred qualities.");
                    return;
                }

                var serverSettings = await BackgroundableOperation.Perform(async token =>
                        await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetUsersQualityPreferences(app.MemberSession.Member.Id, app.MemberSession.Key, token)), CancellationToken.None);

                // Only preferences for the native mobile category apply here. One is taken per
                // connection class, the first if several exist.
                var ourPermittedPq = serverSettings
                    .Where(pq => pq.ClientDeviceCategoryId == IxsaZoAPI.PreferredQuality.NativeMobileCategoryId)
                    .ToList();

                var cellularPq = ourPermittedPq.Find(pq => pq.ConnectionClassString == "cellular");
                var wifiPq = ourPermittedPq.Find(pq => pq.ConnectionClassString == "wifi");

                // Disabled locally is special and won't work with server settings
                if (SettingsStorage.ApplicationSettings.ContainsKey(UseDisabledCellularQualityKey))
                {
                    this.selectedCellularQuality = DisabledCellularPreferredQuality;

                    OnPropertyChanged(nameof(SelectedCellularQuality));
                }
                else if (cellularPq != null && selectedCellularQuality?.QualityId != cellularPq.QualityId)
                {
                    // Stamped with the same category string that DisabledCellularPreferredQuality
                    // carries.
                    cellularPq.ClientDeviceCategory = "native_mobile";
                    this.selectedCellularQuality = cellularPq;

                    OnPropertyChanged(nameof(SelectedCellularQuality));
                }

                if (wifiPq != null && selectedWifiQuality?.QualityId != wifiPq.QualityId)
                {
                    wifiPq.ClientDeviceCategory = "native_mobile";
                    this.selectedWifiQuality = wifiPq;

                    OnPropertyChanged(nameof(SelectedWifiQuality));
                }
            }
            catch (Exception e)
            {
                logger.Error($"Exception while trying to refresh selected preferred qualities: {e}");
            }
        }

        /// <summary>
        /// Prefers the entry flagged Default in the per-user list, with a null flag counting as
        /// false. Otherwise it takes the catalogue entry with the lowest Position, since the
        /// catalogue is kept sorted; both lists empty gives null.
        /// </summary>
        private IxsaZoAPI.QualitySetting GetDefaultQualitySetting(bool forCellular)
        {
            var list = forCellular ? UserAvailableCellularQualitySettings : UserAvailableWifiQualitySettings;

            return list.Find(qualitySetting => qualitySetting.Default ?? false)
                   ?? EveryAvailableQualitySetting.FirstOrDefault();
        }
    }
}
