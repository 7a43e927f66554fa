/*
 * Keeps the chosen stream set for WiFi and for cellular, saved in the application settings under
 * keys that differ between premium and free use. The constructor indexes every given set by its
 * Key and adds a Disabled entry. It then picks a default per network from the config, falling back
 * to the first set whose key is in the valid list. Each getter returns the set whose key is stored
 * if it is still known, else the default. Each setter stores or removes the key, saves the
 * settings and raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;
using IxsaZo.Api;

namespace IxsaZo
{
    public sealed class StreamSetSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// Sentinel set with a null StreamList. The constructor adds it to the lookup, so a saved
        /// key of "&lt;disabled&gt;" resolves back to this instance.
        /// </summary>
        public static readonly IxsaZoAPI.StreamSet DisabledStreamSet = new IxsaZoAPI.StreamSet
        {
            Description = "Disabled",
            Id = 0,
            Key = "<disabled>",
            StreamList = null
        };

        public bool IsPremium
        {
            get { return premiumActive; }
        }

        public IxsaZoAPI.StreamSet CellularStreamSet
        {
            get
            {
                string cellular;
                // A stored key that no longer matches any known set falls through to the default
                // instead of failing.
                if (settings.TryGetValue(cellularSettingsKey, out cellular) && streamSets.ContainsKey(cellular))
                    return streamSets[cellular];

                return defaultCellularStreamSet;
            }
            set
            {
                // Compares against the getter's result, so assigning the set already in effect
                // (including the default when nothing is stored) neither writes the settings nor
                // notifies.
                if (Equals(value, CellularStreamSet))
                    return;

                // Assigning null removes the stored key, so the getter returns the default
                // afterwards.
                if (value != null)
                    settings[cellularSettingsKey] = value.Key;
                else
                    settings.Remove(cellularSettingsKey);

                settings.Save();
                OnPropertyChanged();
            }
        }

        public IxsaZoAPI.StreamSet WiFiStreamSet
        {
            get
            {
                string wifi;
                if (settings.TryGetValue(wifiSettingsKey, out wifi) && streamSets.ContainsKey(wifi))
                    return streamSets[wifi];
                return defaultWiFiStreamSet;
            }
            set
            {
                if (Equals(value, WiFiStreamSet))
                    return;

                if (value != null)
                    settings[wifiSettingsKey] = value.Key;
                else
                    settings.Remove(wifiSettingsKey);

                settings.Save();
                OnPropertyChanged();
            }
        }

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local before the null check keeps a handler removed in between from
            // being called through a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        readonly Dictionary<string, IxsaZoAPI.StreamSet> streamSets = new Dictionary<string, IxsaZoAPI.StreamSet>();
        readonly Support.SettingsStorage settings;

        readonly string wifiSettingsKey;
        readonly string cellularSettingsKey;
        readonly IxsaZoAPI.StreamSet defaultWiFiStreamSet;
        readonly IxsaZoAPI.StreamSet defaultCellularStreamSet;
        readonly bool premiumActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public StreamSetSelector(bool premiumActive, [NotNull] ICollection<IxsaZoAPI.StreamSet> allStreamSets)
        {
            this.premiumActive = premiumActive;
            settings = Support.SettingsStorage.ApplicationSettings;

            // On duplicate keys the later set in the collection wins.
            foreach (var ss in allStreamSets) { streamSets[ss.Key] = ss; }
            // Added after the given sets, so it replaces any given set that uses the same key.
            streamSets[DisabledStreamSet.Key] = DisabledStreamSet;

            wifiSettingsKey = premiumActive ? "premiumWiFiStreamSet" : "freeWiFiStreamSet";
            cellularSettingsKey = premiumActive ? "premiumCellularStreamSet" : "freeCellularStreamSet";

            var validStreamSets = premiumActive ? Config.Instance.PremiumStreamSets : Config.Instance.FreeStreamSets;

            var defaultCellular = premiumActive ? Config.Instance.DefaultPremiumCellularStreamSet : Config.Instance.DefaultFreeCellularStreamSet;
            // Enumerable.First throws InvalidOperationException if no given set has a key in the
            // valid list, so construction fails in that case.
            defaultCellularStreamSet = streamSets.ContainsKey(defaultCellular)
                ? streamSets[defaultCellular]
                : allStreamSets.First(ss => validStreamSets.Contains(ss.Key)); //Have to take one just on the off chance the config is wrong or mismatching...

            var defaultWiFi = premiumActive ? Config.Instance.DefaultPremiumWiFiStreamSet : Config.Instance.DefaultFreeWiFiStreamSet;
            defaultWiFiStreamSet = streamSets.ContainsKey(defaultWiFi)
                ? streamSets[defaultWiFi]
                : allStreamSets.First(ss => validStreamSets.Contains(ss.Key)); //Have to take one just on the off chance the config is wrong or mismatching...
        }
    }
}
