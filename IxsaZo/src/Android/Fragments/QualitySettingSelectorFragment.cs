/*
 * Lets the user pick a quality setting for either cellular or Wi-Fi, with a spinner in the
 * activity toolbar to switch between the two. The network type lives in the Arguments bundle, so
 * it survives view and fragment recreation. The list is filled from the app's quality settings
 * manager. It is rebuilt whenever the manager reports a change to the selection or the available
 * options for the current network type. Choosing a row hands the setting to the manager and
 * schedules the fragment to close after a short delay; during that delay, further taps are ignored
 * through isClosingSoon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;
using static IxsaZo.Support.FlurryHelper;

namespace IxsaZo.Android.Fragments
{
    public class QualitySettingSelectorFragment : ContentFragment
    {
        /// <summary>
        /// Bundle key holding the network type as an int. OnDestroyView writes the current spinner
        /// choice back under it, so a recreated view restores the last choice.
        /// </summary>
        private const string NetworkTypeKey = "QualitySettingSelectorFragment.NetworkType";
        /// <summary>
        /// Pause between a selection and finishing the fragment.
        /// </summary>
        private static readonly TimeSpan CloseDelay = TimeSpan.FromMilliseconds(250);

        private IxsaZoApplication app;
        private ListView qualitySettingsListView;
        private RelativeLayout progressLayout;
        private Spinner spinner;
        private AccountViewModel viewModel;

        /// <summary>
        /// Spinner position and enum value are converted with +1 and -1, so position 0 maps to
        /// Cellular and position 1 to WiFi. That mapping only holds while Cellular is 1 and WiFi is
        /// 2.
        /// </summary>
        private IxsaZoApplication.NetworkType networkType;
        /// <summary>
        /// Cancels the pending delayed close. It is replaced each time a close is scheduled.
        /// </summary>
        private CancellationTokenSource closeCts;
        /// <summary>
        /// Set once a close is scheduled and not cleared when that close is cancelled. From then
        /// on, row and radio button clicks on this instance are ignored.
        /// </summary>
        private bool isClosingSoon;

        /// <summary>
        /// Used when the framework recreates the fragment. The network type then comes only from
        /// the restored Arguments, and stays 0 if there are none.
        /// </summary>
        public QualitySettingSelectorFragment() : base(Resource.Layout.quality_setting_selector_fragment, "quality-settings")
        {
        }

        public QualitySettingSelectorFragment(IxsaZoApplication.NetworkType networkType)
            : base(Resource.Layout.quality_setting_selector_fragment, "quality-settings")
        {
            // Only Cellular and WiFi are accepted. Any other value throws before Key or Arguments
            // are set.
            if (networkType != IxsaZoApplication.NetworkType.Cellular && networkType != IxsaZoApplication.NetworkType.WiFi)
            {
                throw new Exception($"Unknown network type {networkType}");
            }

            // Gives each network type its own key, e.g. "quality-settings-WiFi".
            Key = $"quality-settings-{networkType.ToString()}";
            Arguments = new Bundle();
            Arguments.PutInt(NetworkTypeKey, (int) networkType);
        }

        private QualitySettingsManager QualitySettingsManager => app.QualitySettingsManager;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With no Arguments the type becomes 0. Otherwise the stored int wins, and the field's
            // current value (0 on a fresh instance) is only the fallback.
            networkType = (IxsaZoApplication.NetworkType) (Arguments?.GetInt(NetworkTypeKey, (int) networkType) ?? 0);

            Title = null;
            // Must run before the QualitySettingsManager property is used, because that property
            // reads app.
            app = ((Application) Activity.Application).App;
            viewModel = new AccountViewModel(app);
            // Unsubscribed in OnDestroy, so the manager stops calling into this fragment once it
            // is destroyed.
            QualitySettingsManager.PropertyChanged += QualitySettingsManagerOnPropertyChanged;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            viewModel.Dispose();
            QualitySettingsManager.PropertyChanged -= QualitySettingsManagerOnPropertyChanged;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            qualitySettingsListView = FindViewById<ListView>(Resource.Id.qualitySettingsListView);
            progressLayout = FindViewById<RelativeLayout>(Resource.Id.progress_overlay);

            // The spinner is inflated without a parent because it is placed in the activity
            // toolbar instead of this layout. OnDestroyView removes it again.
            spinner = inflater.Inflate(Resource.Layout.dropdown_menu, null, false).FindViewById<Spinner>(Resource.Id.spinner);

            // If the manager already has data, the list is shown at once; otherwise it appears
            // when PropertyChanged arrives.
            if (HasQualitySettingInfo())
            {
                ShowQualitySettingOptions();
            }

            if (Arguments != null)
            {
                // Picks up a type stored by an earlier OnDestroyView, for example after the user
                // switched the spinner to Wi-Fi before the view was destroyed.
                networkType = (IxsaZoApplication.NetworkType) Arguments.GetInt(NetworkTypeKey, (int) networkType);
            }

            var items = new List<string> {Resources.GetString(Resource.String.cellular), Resources.GetString(Resource.String.wi_fi)};
            var spinnerAdapter = new ArrayAdapter((MainActivity) Activity, Resource.Layout.simple_spinner_item_toolbar, Resource.Id.text1, items);
            spinner.Adapter = spinnerAdapter;
            spinner.ItemSelected += SpinnerOnSelectionChanged;
            // Example: WiFi (2) selects position 1, the "wi_fi" entry.
            spinner.SetSelection((int) networkType - 1);

            MainActivity.AddToToolbar(spinner, false);
            RootView.RequestLayout();

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Keeps the spinner's latest choice for the next OnCreateView.
            Arguments?.PutInt(NetworkTypeKey, (int) networkType);
            MainActivity.RemoveFromToolbar(spinner);

            // Stops a pending delayed close so FinishCurrentFragment is not called after the view
            // is gone.
            closeCts?.Cancel();
        }

        public override bool EqualsToFragment(Fragment fragment)
        {
            // Compares by type only, so the cellular and Wi-Fi instances count as equal.
            return GetType() == fragment.GetType();
        }

        /// <summary>
        /// The close is scheduled before awaiting the manager. The delay timer and the save run
        /// concurrently, and closing does not wait for the save to finish.
        /// </summary>
        public async void SelectQualitySetting(IxsaZoAPI.QualitySetting qualitySetting)
        {
            CloseFragmentAfter(CloseDelay);
            await QualitySettingsManager.SetMobileQuality(IsCellular(), qualitySetting, MainActivity.ManualCts.Token);
        }

        private async void CloseFragmentAfter(TimeSpan timeSpan)
        {
            // Only the most recent selection's timer may finish the fragment; an earlier one is
            // cancelled here.
            closeCts?.Cancel();

            if (MainActivity == null)
            {
                return;
            }

            closeCts = new CancellationTokenSource();
            // Cancelling the activity's ManualCts also cancels the pending close. The lambda reads
            // the field when it runs, so it cancels whichever source is current at that time.
            MainActivity.ManualCts.Token.Register(() => { closeCts?.Cancel(); });
            try
            {
                // Set before the delay starts, so clicks made during the delay are already
                // ignored.
                isClosingSoon = true;
                // Cancellation throws OperationCanceledException (TaskCanceledException derives
                // from it). The catch below swallows it, so FinishCurrentFragment is skipped.
                await Task.Delay(timeSpan, closeCts.Token);
                MainActivity.FinishCurrentFragment();
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void SpinnerOnSelectionChanged(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Example: position 0 gives Cellular (1), position 1 gives WiFi (2).
            networkType = (IxsaZoApplication.NetworkType) e.Position + 1;

            if (HasQualitySettingInfo())
            {
                LogFlurryEvent(networkType);
                ShowQualitySettingOptions();
            }
            else
            {
                // Shows the progress overlay until the manager raises PropertyChanged for this
                // type's data.
                progressLayout.Visibility = ViewStates.Visible;
                qualitySettingsListView.Visibility = ViewStates.Gone;
            }
        }

        private bool HasQualitySettingInfo()
        {
            // && binds tighter than ||, so this is true when the current type has both a non-null
            // options list and a non-null selection.
            return IsCellular() && QualitySettingsManager.UserAvailableCellularQualitySettings != null && QualitySettingsManager.SelectedCellularQuality != null
                   || IsWiFi() && QualitySettingsManager.UserAvailableWifiQualitySettings != null && QualitySettingsManager.SelectedWifiQuality != null;
        }

        private void ShowQualitySettingOptions()
        {
            List<IxsaZoAPI.QualitySetting> qualitySettingsToDisplay = null;
            // Non-premium users (false or unknown) see every setting on Wi-Fi, so premium-only
            // options appear as locked rows. Premium users see their own Wi-Fi list. The cellular
            // list is the same in both cases.
            if (viewModel.MemberIsPremium != true)
            {
                qualitySettingsToDisplay = IsCellular() ? app.QualitySettingsManager.UserAvailableCellularQualitySettings : app.QualitySettingsManager.EveryAvailableQualitySetting;
            }
            else
            {
                qualitySettingsToDisplay = IsCellular() ? app.QualitySettingsManager.UserAvailableCellularQualitySettings : app.QualitySettingsManager.UserAvailableWifiQualitySettings;
            }

            // With premium status still unknown, nothing is rendered and the overlay and list
            // visibility stay as they were.
            if (qualitySettingsToDisplay == null || viewModel.MemberIsPremium == null)
            {
                return;
            }

            if (IsCellular())
            {
                // Copies the list so that inserting the disabled option does not change the
                // manager's list.
                qualitySettingsToDisplay = new List<IxsaZoAPI.QualitySetting>(qualitySettingsToDisplay);
                // The disabled option goes first, e.g. [A, B] becomes [Disabled, A, B].
                qualitySettingsToDisplay.Insert(0, QualitySettingsManager.DisabledCellularQuality);
            }

            // A new adapter is built on every call, creating all row views again with the
            // manager's current selection.
            qualitySettingsListView.Adapter = new QualitySettingsListAdapter(this,
                                                                             qualitySettingsToDisplay,
                                                                             qualitySettingsToDisplay.Select(q => q.Description).ToArray(),
                                                                             IsCellular()
                                                                                 ? QualitySettingsManager.SelectedCellularQuality
                                                                                 : QualitySettingsManager.SelectedWifiQuality,
                                                                             viewModel.MemberIsPremium == true);

            progressLayout.Visibility = ViewStates.Gone;
            qualitySettingsListView.Visibility = ViewStates.Visible;
        }

        private bool IsCellular()
        {
            return networkType == IxsaZoApplication.NetworkType.Cellular;
        }

        private bool IsWiFi()
        {
            return networkType == IxsaZoApplication.NetworkType.WiFi;
        }

        private void QualitySettingsManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only changes to the current network type's selection or options trigger a rebuild;
            // every other property name is ignored.
            if (networkType == IxsaZoApplication.NetworkType.Cellular)
            {
                switch (args.PropertyName)
                {
                    case nameof(QualitySettingsManager.SelectedCellularQuality):
                    case nameof(QualitySettingsManager.UserAvailableCellularQualitySettings):
                        ShowQualitySettingOptions();
                        break;
                }
            }
            else if (networkType == IxsaZoApplication.NetworkType.WiFi)
            {
                switch (args.PropertyName)
                {
                    case nameof(QualitySettingsManager.SelectedWifiQuality):
                    case nameof(QualitySettingsManager.UserAvailableWifiQualitySettings):
                        ShowQualitySettingOptions();
                        break;
                }
            }
        }

        /// <summary>
        /// Inflates one row per option up front and keeps their radio state itself. The string
        /// array only gives the base adapter its item count.
        /// </summary>
        private class QualitySettingsListAdapter : ArrayAdapter<string>
        {
            private readonly QualitySettingSelectorFragment context;
            private readonly List<View> rowViews;

            public QualitySettingsListAdapter(QualitySettingSelectorFragment context, IEnumerable<IxsaZoAPI.QualitySetting> values, string[] stringValues,
                IxsaZoAPI.QualitySetting selectedQualitySetting, bool userHasPremium)
                : base(context.Activity, Resource.Layout.quality_setting_menu_item, Resource.Id.name, stringValues)
            {
                this.context = context;
                rowViews = new List<View>();
                var inflater = (LayoutInflater) context.Activity.GetSystemService(Context.LayoutInflaterService);
                foreach (var option in values)
                {
                    var rowView = inflater.Inflate(Resource.Layout.quality_setting_menu_item, context.qualitySettingsListView, false);
                    var radioButton = rowView.FindViewById<RadioButton>(Resource.Id.name);
                    var icon = rowView.FindViewById<ImageView>(Resource.Id.iconImageView);
                    // Rows are matched by Id. A null selection leaves every row unchecked.
                    bool isSelected = option.Id == selectedQualitySetting?.Id;

                    radioButton.Checked = isSelected;
                    radioButton.Text = option.Description;
                    if (isSelected)
                    {
                        radioButton.SetTextColor(Support.Util.GetColor(Resource.Color.green, context.Activity));
                    }

                    icon.Visibility = option.PremiumOnly ? ViewStates.Visible : ViewStates.Gone;

                    radioButton.Enabled = !option.PremiumOnly || userHasPremium;
                    // Applied after the selection colour, so this decides the initial text colour:
                    // light orange when enabled, focus blue when the option is locked.
                    radioButton.SetTextColor(Support.Util.GetColor(radioButton.Enabled ? Resource.Color.light_orange : Resource.Color.focus_blue, context.Activity));

                    // Equals the row's position in rowViews, which follows the order of values.
                    int index = rowViews.Count;
                    var qualitySetting = option;
                    rowView.Click += (sender, args) =>
                                     {
                                         // During the close delay the tap is undone and nothing is
                                         // saved.
                                         if (context.isClosingSoon)
                                         {
                                             rowView.FindViewById<RadioButton>(Resource.Id.name).Checked = false;
                                             return;
                                         }

                                         // A locked premium option is unchecked again and the
                                         // premium dialog is offered instead of saving.
                                         if (qualitySetting.PremiumOnly && !userHasPremium)
                                         {
                                             rowView.FindViewById<RadioButton>(Resource.Id.name).Checked = false;
                                             SuggestPremium();
                                             return;
                                         }

                                         SelectQualitySetting(index);
                                         context.SelectQualitySetting(qualitySetting);
                                     };

                    var optionCopy = option;
                    // Same checks as the row click, except that a locked option is only unchecked
                    // and no dialog is shown.
                    radioButton.Click += (sender, args) =>
                                         {
                                             if (context.isClosingSoon)
                                             {
                                                 rowView.FindViewById<RadioButton>(Resource.Id.name).Checked = false;
                                                 return;
                                             }

                                             if (optionCopy.PremiumOnly && !userHasPremium)
                                             {
                                                 rowView.FindViewById<RadioButton>(Resource.Id.name).Checked = false;
                                                 return;
                                             }

                                             SelectQualitySetting(index);
                                             context.SelectQualitySetting(optionCopy);
                                         };
                    rowViews.Add(rowView);
                }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // convertView is ignored because each row is a persistent view built in the
                // constructor.
                return rowViews[position];
            }

            /// <summary>
            /// Makes the checks exclusive: only the row at index is checked and coloured green, and
            /// all others turn white and unchecked.
            /// </summary>
            private void SelectQualitySetting(int index)
            {
                View rowView = rowViews[index];
                foreach (var view in rowViews)
                {
                    var radioButton = view.FindViewById<RadioButton>(Resource.Id.name);
                    bool isSelected = rowView.Equals(view);
                    radioButton.Checked = isSelected;
                    radioButton.SetTextColor(Support.Util.GetColor(isSelected ? Resource.Color.green : Resource.Color.white, context.Activity));
                }
            }

            private void SuggestPremium()
            {
                // No dialog once the fragment is about to close.
                if (context.isClosingSoon)
                {
                    return;
                }

                bool isTrialEligible = (context.Activity.ApplicationContext as Application).App.MobileTrialEligible;
                // Chooses between the two description resources according to the store, and
                // returns a resource id.
                int messageRedId = StoreDependentStringProvider.Instance.ProvideStringResId(Resource.String.premium_feature_description, Resource.String.premium_feature_description_google);
                PremiumFeatureDialog.Create(context.Activity, isTrialEligible, messageRedId).Show();
            }
        }

        private void LogFlurryEvent(IxsaZoApplication.NetworkType networkType)
        {
            // Any value other than Cellular is logged as the Wi-Fi screen.
            switch (networkType)
            {
                case IxsaZoApplication.NetworkType.Cellular:
                    OpenScreenEvent.LogEvent(AccountScreens.CellularSettings);
                    break;
                case IxsaZoApplication.NetworkType.WiFi:
                default:
                    OpenScreenEvent.LogEvent(AccountScreens.WiFiSettings);
                    break;
            }
        }
    }
}
