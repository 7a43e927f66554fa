/*
 * Builds and shows a dialog that offers premium options. Show inflates the layout, sets optional
 * body text, and picks which buttons are visible from the free-trial flag. With a free trial, the
 * trial and get-more buttons are shown and unlock is hidden; without one, only unlock is shown
 * among those three. Each button navigates to its route and then dismisses the dialog, while the
 * not-now button only dismisses. Every call to Show builds a new dialog and stores it in the
 * dialog field that the click handlers read.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using IxsaZo.Annotations;

namespace IxsaZo.Android.Support
{
    public class PremiumFeatureDialog
    {
        private readonly Activity activity;
        private readonly bool allowFreeTrial;
        private readonly string bodyText;
        private AlertDialog dialog;

        /// <summary>
        /// The body string is resolved from the activity's resources here, at creation, rather than
        /// when the dialog is shown.
        /// </summary>
        private PremiumFeatureDialog([NotNull] Activity activity, bool freeTrial, int bodyTextResourceId)
        {
            this.activity = activity;
            allowFreeTrial = freeTrial;
            bodyText = activity.Resources.GetString(bodyTextResourceId);
        }

        private PremiumFeatureDialog([NotNull] Activity activity, bool freeTrial, string bodyText = null)
        {
            this.activity = activity;
            allowFreeTrial = freeTrial;
            this.bodyText = bodyText;
        }

        public static PremiumFeatureDialog Create(Activity activity, bool freeTrial, int bodyTextResourceId)
        {
            return new PremiumFeatureDialog(activity, freeTrial, bodyTextResourceId);
        }

        public static PremiumFeatureDialog Create(Activity activity, bool freeTrial, string bodyText = null)
        {
            return new PremiumFeatureDialog(activity, freeTrial, bodyText);
        }

        public AlertDialog Show()
        {
            var dialogView = LayoutInflater.From(activity).Inflate(2131558575, null);
            // When bodyText is null, the text view keeps whatever text the inflated layout gives
            // it.
            if (bodyText != null)
                dialogView.FindViewById<TextView>(2131362063).Text = bodyText;

            var freeTrialButton = dialogView.FindViewById<TextView>(2131362069);
            var unlockButton = dialogView.FindViewById<TextView>(2131362072);
            var getMoreButton = dialogView.FindViewById<TextView>(2131362067);
            var notNowButton = dialogView.FindViewById<TextView>(2131362068);
            // The dialog is assigned before the click handlers are attached, and those handlers
            // read this field when a button is tapped.
            dialog = new AlertDialog.Builder(activity).SetView(dialogView).Create();

            var noFreeTrialViews = allowFreeTrial ? ViewStates.Gone : ViewStates.Visible;
            freeTrialButton.Visibility  = allowFreeTrial ? ViewStates.Visible : ViewStates.Gone;
            unlockButton.Visibility     = noFreeTrialViews;
            getMoreButton.Visibility    = allowFreeTrial ? ViewStates.Visible : ViewStates.Gone;

            freeTrialButton.Click += (o, eventArgs) =>
            {
                Util.Go(Route.ActivateTrial);
                dialog.Dismiss();
            };
            unlockButton.Click += (o, eventArgs) =>
            {
                Util.Go(Route.PremiumReturnAfterPurchase);
                dialog.Dismiss();
            };
            getMoreButton.Click += (o, eventArgs) =>
            {
                Util.Go(Route.Premium);
                dialog.Dismiss();
            };
            notNowButton.Click += (o, eventArgs) =>
            {
                dialog.Dismiss();
            };

            dialog.Show();
            return dialog;
        }
    }
}
