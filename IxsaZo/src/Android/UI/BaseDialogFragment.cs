/*
 * Base for dialog fragments that can only be attached to MainActivity and that report how they
 * closed back to it. A subclass passes a tag and dialog type, and sets DialogResult and
 * DialogCanceled before dismissal. OnDismiss then forwards those values to the activity's dialog
 * launcher. The activity reference is held only between OnAttach and OnDetach.
 */
using Android.Content;
using Android.Support.V4.App;
using Java.Lang;
using IxsaZo.Android.Activities;

namespace IxsaZo.Android.UI
{
    public abstract class BaseDialogFragment : DialogFragment
    {
        public BaseDialogFragment()
        {
        }

        public BaseDialogFragment(string tag, DialogManager.DialogType dialogType)
        {
            Tag = tag;
            DialogType = dialogType;
        }

        public string Tag { get; }

        protected DialogManager.DialogType DialogType { get; set; }

        protected object DialogResult { get; set; }

        protected bool DialogCanceled { get; set; }

        protected MainActivity MainActivity { get; private set; }

        /// <summary>
        /// Null while detached, so the dismissal report is skipped rather than failing.
        /// </summary>
        private MainActivity.DialogLauncher DialogLauncher { get => MainActivity?.DialogLauncherInstance; }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Attaching to any other context fails here, which keeps MainActivity non-null for the
            // fragment's attached lifetime.
            if (context is MainActivity main)
            {
                MainActivity = main;
            }
            else
            {
                throw new ClassCastException("Attaching to a context that is not MainActivity");
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();
            MainActivity = null;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // DialogResult and DialogCanceled must be set before dismissal, since they are read
            // only at this point.
            DialogLauncher?.DialogDismissed(DialogType, DialogResult, DialogCanceled);
        }

        /// <summary>
        /// Shows this fragment in <paramref name="fragmentManager"/>
        /// </summary>
        public void Show(FragmentManager fragmentManager)
        {
            Show(fragmentManager, Tag);
        }
    }
}
