/*
 * Lets the user pick the stream set used on cellular or on WiFi from a list built from the account
 * view model, with a toolbar spinner to switch between the two network types. The chosen network
 * type lives in the fragment's Arguments bundle: it is read in OnCreate and OnCreateView and
 * written back in OnDestroyView, so a rebuilt view shows the same choice. The list appears only
 * once the view model has both the current set and its options for the selected network, and is
 * refreshed on the matching property changes. Picking an allowed row stores it on the view model
 * and schedules the fragment to finish after a short delay, which can be cancelled.
 */
namespace IxsaZo.Android.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Versioning;
    using System.Threading;
    using System.Threading.Tasks;
    using Activities;
    using Api;
    using IxsaZo.Logging;
    using IxsaZo.ViewModels;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Support.V7.App;
    using global::Android.Views;
    using global::Android.Widget;
    using AlertDialog = global::Android.Support.V7.App.AlertDialog;
    using Object = Java.Lang.Object;

    public class StreamSetSelectorFragment : ContentFragment
    {
        /// <summary>
        /// Bundle key under which the network type is stored as an int in Arguments.
        /// </summary>
        private const string NetworkTypeKey = "StreamSetSelectorFragment.NetworkType";
        /// <summary>
        /// Delay between choosing a stream set and finishing the fragment, so the new selection is
        /// briefly visible.
        /// </summary>
        private readonly TimeSpan CloseDelay = TimeSpan.FromMilliseconds(250);
        private ListView streamSetListView;
        private RelativeLayout progressLayout;
        private Spinner spinner;
        private AccountViewModel viewModel;
        private IxsaZoApplication.NetworkType networkType;
        /// <summary>
        /// Source for the pending delayed close; it is replaced on each new close request and
        /// cancelled when the view is destroyed.
        /// </summary>
        private CancellationTokenSource closeCts;
        /// <summary>
        /// Set once a close is scheduled, and used to stop the premium dialog from opening while
        /// the fragment is about to finish.
        /// </summary>
        private bool isClosingSoon = false;

        public StreamSetSelectorFragment()
            : base(Resource.Layout.streamsetselector, "streamsetselector")
        {
        }

        public StreamSetSelectorFragment(IxsaZoApplication.NetworkType networkType)
            : base(Resource.Layout.streamsetselector, "streamsetselector")
        {
            // Only Cellular and WiFi can be chosen in the spinner; any other value is rejected
            // here rather than mapped to a wrong spinner position.
            if (networkType != IxsaZoApplication.NetworkType.Cellular && networkType != IxsaZoApplication.NetworkType.WiFi)
                throw new Exception(string.Format("Unknown network type {0}", networkType));
            // The key includes the network type, so each network type's selector gets its own key.
            Key = string.Format("streamselector-{0}", networkType);
            Arguments = new Bundle();
            Arguments.PutInt(NetworkTypeKey, (int) networkType);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Reads the type from Arguments, falling back to the current field value if the key is
            // absent; without Arguments it becomes Unavailable, for which neither IsCellular nor
            // IsWiFi holds and no list is shown.
            networkType = (IxsaZoApplication.NetworkType?) (Arguments?.GetInt(NetworkTypeKey, (int) networkType)) ?? IxsaZoApplication.NetworkType.Unavailable;

            Title = null;

            viewModel = new AccountViewModel(((IxsaZo.Android.Application) Activity.Application).App);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is created in OnCreate, so it is disposed in the matching OnDestroy
            // rather than per view.
            viewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            streamSetListView = FindViewById<ListView>(Resource.Id.stream_set_list_view);
            progressLayout = FindViewById<RelativeLayout>(Resource.Id.progress_layout);

            // The spinner is inflated from its own padded layout rather than the fragment layout,
            // because it is placed in the activity toolbar instead of the fragment's view.
            var paddedLayout = inflater.Inflate(Resource.Layout.paddedspinner, null, false);
            spinner = paddedLayout.FindViewById<Spinner>(Resource.Id.centered_spinner);

            // Shows the list at once if the view model already has the data; otherwise the
            // progress layout stays until ViewModelOnPropertyChanged fires.
            if (HasStreamSetInfo())
                ShowStreamSetOptions();

            if (Arguments != null)
                networkType = (IxsaZoApplication.NetworkType) Arguments.GetInt(NetworkTypeKey, (int) networkType);
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            var networkDescription = new List<string>()
            {
                Resources.GetString(Resource.String.cellular),
                Resources.GetString(Resource.String.wifi)
            };
            spinner.Adapter = new ArrayAdapter((MainActivity) Activity, Resource.Layout.spinneritem, Resource.Id.spinner_item_text, networkDescription);
            spinner.ItemSelected += SpinnerOnSelectionChanged;
            // Spinner positions are the enum value minus one: the list order cellular then WiFi
            // must match that mapping, which SpinnerOnSelectionChanged reverses with position + 1.
            spinner.SetSelection((int) networkType - 1);
            MainActivity.AddToToolbar(spinner, false);

            RootView.RequestLayout();
            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Saves the spinner choice so the next OnCreateView restores it.
            Arguments?.PutInt(NetworkTypeKey, (int) networkType);

            // The spinner was added to the shared toolbar, so it must be removed here or it would
            // stay there after this fragment's view is gone.
            MainActivity.RemoveFromToolbar(spinner);

            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

            // NOTE: Cancel might have already been called.
            closeCts?.Cancel();
        }

        /// <summary>
        /// Called by the list adapter after it has updated its rows; the chosen set is written to
        /// the view model property for the current network type.
        /// </summary>
        public void SelectStreamSet(IxsaZoAPI.StreamSet streamSet)
        {
            if (IsCellular())
                viewModel.CellularStreamSet = streamSet;
            else
                viewModel.WiFiStreamSet = streamSet;
            CloseFragmentAfter(CloseDelay);
        }

        /// <summary>
        /// Runs as async void, so the catch below is the only thing keeping a cancelled delay from
        /// raising out of the method.
        /// </summary>
        private async void CloseFragmentAfter(TimeSpan timeSpan)
        {
            // NOTE: Cancel might have already been called.
            closeCts?.Cancel();
            closeCts = new CancellationTokenSource();
            // Links the activity's cancellation token to this close, so cancelling it also stops
            // the pending finish.
            MainActivity.ManualCts.Token.Register(Cancel);
            try
            {
                isClosingSoon = true;
                await Task.Delay(timeSpan, closeCts.Token);
                MainActivity.FinishCurrentFragment();
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These strings must match the view model's property names; changes to the other
            // network type's properties are ignored.
            var setOptionsKey = IsCellular() ? "CellularStreamSetOptions" : "WiFiStreamSetOptions";
            var streamSetKey = IsCellular() ? "CellularStreamSet" : "WiFiStreamSet";
            if (!e.PropertyName.Equals(setOptionsKey) && !e.PropertyName.Equals(streamSetKey))
                return;
            if (HasStreamSetInfo())
                ShowStreamSetOptions();
        }

        private void SpinnerOnSelectionChanged(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Inverse of the mapping in OnCreateView: position 0 is cellular and position 1 is
            // WiFi.
            networkType = (IxsaZoApplication.NetworkType) (e.Position + 1);
            if (HasStreamSetInfo())
                ShowStreamSetOptions();
        }

        private bool HasStreamSetInfo()
        {
            return (IsCellular() && viewModel.CellularStreamSet != null && viewModel.CellularStreamSetOptions != null) ||
                   (IsWiFi() && viewModel.WiFiStreamSet != null && viewModel.WiFiStreamSetOptions != null);
        }

        private void ShowStreamSetOptions()
        {
            var streamSetOptions = IsCellular() ? viewModel.CellularStreamSetOptions : viewModel.WiFiStreamSetOptions;
            // The premium flag is needed to decide which rows are locked, so the list waits until
            // it is known.
            if (streamSetOptions == null || !viewModel.MemberIsPremium.HasValue)
                return;
            var stringOptions = streamSetOptions.Select(streamSetOption => streamSetOption.StreamSet.Description).ToArray();
            // A new adapter is built each time, which rebuilds every row with the current
            // selection marked.
            streamSetListView.Adapter = new StreamSetListAdapter(this, streamSetOptions, stringOptions, IsCellular() ? viewModel.CellularStreamSet : viewModel.WiFiStreamSet, viewModel.MemberIsPremium.Value);
            progressLayout.Visibility = ViewStates.Gone;
            streamSetListView.Visibility = ViewStates.Visible;
        }

        private bool IsCellular()
        {
            return networkType == IxsaZoApplication.NetworkType.Cellular;
        }

        private bool IsWiFi()
        {
            return networkType == IxsaZoApplication.NetworkType.WiFi;
        }

        private void Cancel()
        {
            // NOTE: Cancel might have already been called.
            closeCts?.Cancel();
        }

        /// <summary>
        /// Builds one row view per option up front and hands those out in GetView, so each row
        /// keeps its own click handlers and check state.
        /// </summary>
        private class StreamSetListAdapter : ArrayAdapter<string>
        {
            private readonly StreamSetSelectorFragment context;
            private readonly List<View> rowViews = new List<View>();

            public StreamSetListAdapter(StreamSetSelectorFragment context, IEnumerable<AccountViewModel.StreamSetOption> values, string[] stringValues, IxsaZoAPI.StreamSet selectedStreamSet, bool userHasPremium)
                : base(context.Activity, Resource.Layout.streamsetlistitem, Resource.Id.stream_set_item_tv, stringValues)
            {
                this.context = context;

                var inflater = (LayoutInflater) context.Activity.GetSystemService(Context.LayoutInflaterService);

                foreach (var value in values)
                {
                    var rowView = inflater.Inflate(Resource.Layout.streamsetlistitem, context.streamSetListView, false);
                    var radioButton = rowView.FindViewById<RadioButton>(Resource.Id.stream_set_item_rb);
                    var itemTextView = rowView.FindViewById<TextView>(Resource.Id.stream_set_item_tv);
                    var lockImage = rowView.FindViewById<ImageView>(Resource.Id.stream_set_item_lock);
                    // The row matching the view model's current set is checked and highlighted.
                    var isSelected = value.StreamSet.Equals(selectedStreamSet);
                    radioButton.Checked = isSelected;
                    itemTextView.Text = value.StreamSet.Description;
                    if (isSelected)
                        itemTextView.SetTextColor(Support.Util.GetColor(Resource.Color.primary_light, context.Activity));
                    lockImage.Visibility = value.Premium ? ViewStates.Visible : ViewStates.Gone;
                    // Captured before the row is added, so it equals this row's position in
                    // rowViews.
                    var index = rowViews.Count;
                    // Per-iteration copy captured by the click handler below.
                    var option = value;
                    rowView.Click += (sender, args) =>
                    {
                        // A premium option chosen by a user without premium is not selected; the
                        // radio button is unchecked and the user is offered the premium screen
                        // instead.
                        if (option.Premium && !userHasPremium)
                        {
                            rowView.FindViewById<RadioButton>(Resource.Id.stream_set_item_rb).Checked = false;
                            SuggestPremium();
                        }
                        else
                        {
                            SelectStreamSet(index);
                            context.SelectStreamSet(option.StreamSet);
                        }
                    };
                    var optionCopy = value;
                    // The radio button handles its own clicks; a locked option is unchecked here
                    // but, unlike a row click, no premium dialog is shown.
                    radioButton.Click += (sender, args) =>
                    {
                        if (optionCopy.Premium && !userHasPremium)
                        {
                            rowView.FindViewById<RadioButton>(Resource.Id.stream_set_item_rb).Checked = false;
                        }
                        else
                        {
                            SelectStreamSet(index);
                            context.SelectStreamSet(optionCopy.StreamSet);
                        }
                    };
                    rowViews.Add(rowView);
                }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Ignores convertView and returns the row built in the constructor for this
                // position.
                return rowViews[position];
            }

            /// <summary>
            /// Checks only the row at index and colours every other row with the transparent
            /// variant, keeping one row checked.
            /// </summary>
            private void SelectStreamSet(int index)
            {
                var selectedView = rowViews[index];
                foreach (var rowView in rowViews)
                {
                    var radioButton = rowView.FindViewById<RadioButton>(Resource.Id.stream_set_item_rb);
                    var itemTextView = rowView.FindViewById<TextView>(Resource.Id.stream_set_item_tv);
                    var isSelected = selectedView.Equals(rowView);
                    radioButton.Checked = isSelected;
                    itemTextView.SetTextColor(Support.Util.GetColor(isSelected ? Resource.Color.primary_light : Resource.Color.primary_light_transparent, context.Activity));
                }
            }

            private void SuggestPremium()
            {
                // No dialog once a close is scheduled, as the fragment will finish shortly.
                if (context.isClosingSoon)
                    return;

                EventHandler<DialogClickEventArgs> onPositiveClick = (sender, args) =>
                {
                    ((Dialog) sender).Dismiss();
                    // The positive button dismisses the dialog and routes to the premium screen.
                    Support.Util.Go(Route.Premium);
                };
                EventHandler<DialogClickEventArgs> onNegativeClick = (sender, args) =>
                {
                    ((Dialog) sender).Dismiss();
                };
                var builder = new AlertDialog.Builder(context.Activity, Resource.Style.AppTheme_Alert)
                    .SetTitle(Resource.String.premium_needed_title)
                    .SetMessage(Resource.String.premium_needed_text)
                    .SetPositiveButton(Resource.String.account_management, onPositiveClick)
                    .SetNegativeButton(Resource.String.cancel, onNegativeClick);
                builder.Show();
            }
        }
    }
}
