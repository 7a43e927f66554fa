using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The account and settings screens: the member's details and plan, the stream set for each
    /// network with the sets to choose from, the data used, the app's switches, and logging out.
    /// The member's details are null while nobody is signed in.
    /// </summary>
    public sealed class AccountViewModel : INotifyPropertyChanged, IDisposable
    {
        private const string MemberAvatarUriKey = "MemberAvatarUri";

        private readonly Logger logger = LogManager.GetLogger(nameof(AccountViewModel));
        private readonly IxsaZoApplication app;

        private StreamSetSelector streamSetSelector;

        public AccountViewModel(IxsaZoApplication app)
        {
            this.app = app;
            app.PropertyChanged += AppOnPropertyChanged;
            DataUseCounter.DataUseChanged += DataUseCounterOnDataUseChanged;
            UpdateStreamSets();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A stream set the listener can choose; a premium one needs a premium plan.
        /// </summary>
        public class StreamSetOption
        {
            public StreamSet StreamSet { get; set; }
            public bool Premium { get; set; }
        }

        private Member Member => app.MemberSession?.Member;

        public bool? MemberIsPremium => Member?.PremiumIsActive();

        public string MemberFirstName => Member?.FirstName;

        public string MemberLastName => Member?.LastName;

        public string MemberEmail => Member?.Email;

        /// <summary>
        /// The member's active subscription, a premium one first; null when there is none.
        /// </summary>
        public Subscription ActiveSubscription => Member?.Subscriptions?
            .Where(subscription => subscription.Status == Subscription.StatusState.Active)
            .OrderByDescending(subscription => subscription.Services?.Any(service => service?.Key == Config.Instance.PremiumServiceKey) == true)
            .FirstOrDefault();

        /// <summary>
        /// The picture the listener chose for their account, kept on the device.
        /// </summary>
        [CanBeNull]
        public Uri MemberAvatarUri
        {
            get => SettingsStorage.ApplicationSettings.TryGetValue(MemberAvatarUriKey, out string uri) ? new Uri(uri, UriKind.RelativeOrAbsolute) : null;
            set
            {
                if (Equals(value, MemberAvatarUri)) return;
                if (value == null)
                {
                    SettingsStorage.ApplicationSettings.Remove(MemberAvatarUriKey);
                }
                else
                {
                    SettingsStorage.ApplicationSettings[MemberAvatarUriKey] = value.OriginalString;
                }
                SettingsStorage.ApplicationSettings.Save();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until the network's stream sets are loaded.
        /// </summary>
        public StreamSet CellularStreamSet
        {
            get => streamSetSelector?.CellularStreamSet;
            set
            {
                if (streamSetSelector != null) streamSetSelector.CellularStreamSet = value;
            }
        }

        public StreamSet WiFiStreamSet
        {
            get => streamSetSelector?.WiFiStreamSet;
            set
            {
                if (streamSetSelector != null) streamSetSelector.WiFiStreamSet = value;
            }
        }

        /// <summary>
        /// Starts with the option to turn streaming on cellular networks off.
        /// </summary>
        public List<StreamSetOption> CellularStreamSetOptions { get; private set; }

        public List<StreamSetOption> WiFiStreamSetOptions { get; private set; }

        /// <summary>
        /// Bytes streamed over cellular networks since the counter was last reset.
        /// </summary>
        public long CellularDataUsage => DataUseCounter.GetDataConsumed(DataUseCounter.UsageType.Cellular);

        public long WiFiDataUsage => DataUseCounter.GetDataConsumed(DataUseCounter.UsageType.WiFi);

        public bool KeepScreenOn
        {
            get => app.KeepScreenOn;
            set => app.KeepScreenOn = value;
        }

        public bool OpenPlayerOnTuneIn
        {
            get => app.OpenPlayerOnTuneIn;
            set => app.OpenPlayerOnTuneIn = value;
        }

        public bool DisplayNowPlayingInfo
        {
            get => app.DisplayNowPlayingInfo;
            set => app.DisplayNowPlayingInfo = value;
        }

        /// <summary>
        /// Ends the session on the service, then signs out here even if that failed, and forgets
        /// the member's picture; signing out stops the player.
        /// </summary>
        public async void Logout()
        {
            var session = app.MemberSession;
            if (session == null) return;

            try
            {
                await InteractiveRetryPolicy.ExecuteAsync(() =>
                    app.Api.DeleteMemberSession(session.Key, session.Member?.ApiKey ?? string.Empty, CancellationToken.None));
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't end the member session on the service.", e);
            }

            if (app.MemberSession == session)
            {
                app.MemberSession = null;
                MemberAvatarUri = null;
            }
        }

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
            DataUseCounter.DataUseChanged -= DataUseCounterOnDataUseChanged;
            if (streamSetSelector != null) streamSetSelector.PropertyChanged -= StreamSetSelectorOnPropertyChanged;
        }

        /// <summary>
        /// The sets to choose from are those the app offers to free and premium listeners; which
        /// one is chosen is kept apart for each plan.
        /// </summary>
        private void UpdateStreamSets()
        {
            if (streamSetSelector != null) streamSetSelector.PropertyChanged -= StreamSetSelectorOnPropertyChanged;
            streamSetSelector = null;
            CellularStreamSetOptions = WiFiStreamSetOptions = null;

            var free = Config.Instance.FreeStreamSets;
            var premium = Config.Instance.PremiumStreamSets;
            var tierSets = MemberIsPremium == true ? premium : free;
            // The selector needs at least one set of the member's plan to fall back on.
            if (app.StreamSets?.Any(set => tierSets.Contains(set.Key)) == true)
            {
                WiFiStreamSetOptions = app.StreamSets
                    .Where(set => free.Contains(set.Key) || premium.Contains(set.Key))
                    .Select(set => new StreamSetOption { StreamSet = set, Premium = !free.Contains(set.Key) })
                    .ToList();
                CellularStreamSetOptions = WiFiStreamSetOptions
                    .Prepend(new StreamSetOption { StreamSet = StreamSetSelector.DisabledStreamSet })
                    .ToList();
                streamSetSelector = new StreamSetSelector(MemberIsPremium == true, app.StreamSets);
                streamSetSelector.PropertyChanged += StreamSetSelectorOnPropertyChanged;
            }

            OnPropertyChanged(nameof(CellularStreamSetOptions));
            OnPropertyChanged(nameof(WiFiStreamSetOptions));
            OnPropertyChanged(nameof(CellularStreamSet));
            OnPropertyChanged(nameof(WiFiStreamSet));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IxsaZoApplication.MemberSession):
                    OnPropertyChanged(nameof(MemberFirstName));
                    OnPropertyChanged(nameof(MemberLastName));
                    OnPropertyChanged(nameof(MemberEmail));
                    OnPropertyChanged(nameof(ActiveSubscription));
                    OnPropertyChanged(nameof(MemberIsPremium));
                    UpdateStreamSets();
                    break;
                // The stream sets come with the channels, which are announced after them.
                case nameof(IxsaZoApplication.AllChannels):
                    UpdateStreamSets();
                    break;
                case nameof(IxsaZoApplication.KeepScreenOn):
                case nameof(IxsaZoApplication.OpenPlayerOnTuneIn):
                case nameof(IxsaZoApplication.DisplayNowPlayingInfo):
                    OnPropertyChanged(args.PropertyName);
                    break;
            }
        }

        private void StreamSetSelectorOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnPropertyChanged(args.PropertyName);
        }

        private void DataUseCounterOnDataUseChanged(DataUseCounter.UsageType usageType)
        {
            OnPropertyChanged(usageType == DataUseCounter.UsageType.Cellular ? nameof(CellularDataUsage) : nameof(WiFiDataUsage));
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
