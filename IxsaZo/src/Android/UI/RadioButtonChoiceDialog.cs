/*
 * Shows a list of labelled choices as radio buttons and returns the picked key through a task. The
 * static AskUserResponse entry points build an instance, optionally resolving string resource ids
 * to text first. The instance creates a TaskCompletionSource before showing the dialog. The inner
 * adapter renders each row and turns a row tap into a SelectedItemChanged event; the dialog then
 * completes the task with that row's key, locks the list and dismisses after a short delay.
 * Cancelling either cancels the task or returns the current selection, depending on the cancelable
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content.Res;
using Android.Support.V4.Util;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using Object = Java.Lang.Object;
using IxsaZo.Annotations;
using Android.Runtime;

namespace IxsaZo.Android.UI
{
    public class RadioButtonChoiceDialog<T>
    {
        /// <summary>
        /// How long the chosen row stays visible after a pick before the dialog is dismissed.
        /// </summary>
        private static readonly TimeSpan CloseDelay = TimeSpan.FromMilliseconds(600);

        private Context context;
        /// <summary>
        /// Copied into a list so that key order matches the adapter's row indexes; the order is
        /// whatever the dictionary enumerates.
        /// </summary>
        private List<KeyValuePair<T, string>> items;
        private T selectedItem;
        private bool cancelable;
        private AlertDialog dialog;
        private ChoiceAdapter adapter;
        /// <summary>
        /// Created in AskUserResponse before Show, so the cancel and selection handlers find it
        /// set.
        /// </summary>
        private TaskCompletionSource<T> tcs;


        private RadioButtonChoiceDialog(Context context, IDictionary<T, string> items, T selectedItem, bool cancelable)
        {
            this.context = context;
            this.items = items.ToList();
            this.selectedItem = selectedItem;
            this.cancelable = cancelable;
        }

        public static Task<T> AskUserResponse<T>(Context context, IDictionary<T, string> items, T preSelectedItem, bool cancelable = false)
        {
            var dialog = new RadioButtonChoiceDialog<T>(context, items, preSelectedItem, cancelable);
            return dialog.AskUserResponse();
        }

        public static Task<T> AskUserResponse<T>(Context context, IDictionary<T, int> items, T preSelectedItem, bool cancelable = false)
        {
            // Each value is looked up with Resources.GetString, so each int must be a string
            // resource id.
            Dictionary<T, string> resolvedItems = new Dictionary<T, string>();


            items.ToList()
                 .ForEach(kvp => resolvedItems.Add(kvp.Key, context.Resources.GetString(kvp.Value)));

            return AskUserResponse(context, resolvedItems, preSelectedItem, cancelable);
        }

        private void Show()
        {
            View dialogView = LayoutInflater.From(context).Inflate(Resource.Layout.Dialog_RadioButtonChoice, null);

            ListView listView = dialogView.FindViewById<ListView>(Resource.Id.choicesList);

            // FindIndex gives -1 when the preselected key isn't among the items, and then no row
            // matches the adapter's selection.
            int selectedItemIndex = items.FindIndex(kvp => kvp.Key.Equals(selectedItem));
            adapter = new ChoiceAdapter(context, items.Select(kvp => kvp.Value).ToArray(), selectedItemIndex);

            listView.Adapter = adapter;
            adapter.SelectedItemChanged += AdapterOnSelectedItemChanged;

            dialog = new AlertDialog.Builder(context)
                .SetView(dialogView)
                .SetCancelable(cancelable)
                .Create();

            dialog.Show();

            // A cancelable dialog ends with a cancelled task; otherwise a cancel resolves the task
            // with the current selection, which starts as the preselected item.
            if (cancelable)
            {
                dialog.CancelEvent += (s, e) => tcs?.TrySetCanceled();
            }
            else
            {
                dialog.CancelEvent += (s, e) => tcs?.TrySetResult(selectedItem);
            }
        }

        private Task<T> AskUserResponse()
        {
            tcs = new TaskCompletionSource<T>();
            Show();
            return tcs.Task;
        }

        private async void AdapterOnSelectedItemChanged(object sender, int newlySelectedItemIndex)
        {
            // Records the key before completing the task. TrySetResult ignores any later result,
            // and ReadOnly stops further taps from changing the adapter during the close delay.
            selectedItem = items[newlySelectedItemIndex].Key;
            if (tcs != null)
            {
                adapter.ReadOnly = true;
                tcs.TrySetResult(selectedItem);
                await Task.Delay(CloseDelay);
                dialog?.Dismiss();
            }
        }

        private class ChoiceAdapter : ArrayAdapter<string>, View.IOnClickListener
        {
            private readonly Context context;

            private string[] items;
            private int selectedItem;

            public event EventHandler<int> SelectedItemChanged;
            /// <summary>
            /// Set once a choice is made; while it is true, SelectedItem ignores assignments and
            /// raises no event.
            /// </summary>
            public bool ReadOnly { private get; set; }

            public int SelectedItem
            {
                get => selectedItem;
                set
                {
                    if (ReadOnly)
                    {
                        return;
                    }

                    selectedItem = value;

                    // Redraws the rows so that only the new index shows as checked before
                    // listeners run.
                    NotifyDataSetChanged();

                    SelectedItemChanged?.Invoke(this, selectedItem);
                }
            }


            public ChoiceAdapter(Context context, string[] items, int selectedItem) : base(context, Resource.Layout.Item_RadioButton, items)
            {
                this.context = context;
                this.items = items;
                this.selectedItem = selectedItem;
            }


            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Recycled row views are reused; every property that varies with selection is
                // reset below, so a reused row does not keep its old look.
                View itemView = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.Item_RadioButton, null);

                bool isSelected = position == selectedItem;

                RadioButton radioButton = itemView.FindViewById<RadioButton>(Resource.Id.radioButton);

                radioButton.SetText(items[position], TextView.BufferType.Normal);
                radioButton.SetTextColor(Util.GetColor(isSelected ? Resource.Color.TextColorPrimary : Resource.Color.TextColorSecondary, context));
                radioButton.Checked = isSelected;
                radioButton.SetOnClickListener(this);
                // The row position is stored in the tag so OnClick can map the tapped button back
                // to its index.
                radioButton.Tag = position;

                var fontId = isSelected ? Resource.Font.montserrat_semibold : Resource.Font.montserrat_regular;
                var typefaceStyle = isSelected ? TypefaceStyle.Bold : TypefaceStyle.Normal;

                radioButton.SetTypeface(ResourcesCompat.GetFont(context, fontId), typefaceStyle);

                return itemView;
            }

            public void OnClick(View v)
            {
                RadioButton b = v as RadioButton;

                // Unboxes the position stored by GetView; the assignment goes through the
                // SelectedItem setter and its ReadOnly check.
                SelectedItem = (int) b.Tag;
            }
        }
    }
}
