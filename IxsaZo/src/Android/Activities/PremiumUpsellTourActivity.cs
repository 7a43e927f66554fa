/*
 * Shows the premium upsell step of the intro tour, with two buttons that both leave for
 * MainActivity and close this screen. OnCreate keeps the launching intent's extras and copies
 * them, with a new-user flag, onto each outgoing intent, so MainActivity gets whatever the tour
 * was started with. While the network is unavailable, every exit is refused, including the back
 * key. ToggleInternetAvailable dims the buttons to match.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Support;

namespace IxsaZo.Android.Activities
{
    [Activity]
    public class PremiumUpsellTourActivity : PremiumUpsellBaseActivity
    {
        private Button upgradeButton;
        private Button continueButton;

        /// <summary>
        /// Stays null when the activity has no intent; both click handlers then skip copying the
        /// extras.
        /// </summary>
        private Bundle savedExtras;

        public override void OnBackPressed()
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState, Resource.Layout.premium_upsell_tour_activity);

            if (this.Intent != null)
            {
                savedExtras = this.Intent.Extras;
            }

            upgradeButton = FindViewById<Button>(Resource.Id.premium_upsell_upgrade_button);
            upgradeButton.Click += (sender, e) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                // Upgrade starts two MainActivity intents before finishing: first the tour
                // hand-off with the copied extras, then the one from OpenPurchasePage with the
                // "Premium" fragment extra.
                FlurryHelper.BeforeTuneInEvent.LogEvent(FlurryHelper.UserActions.Upgrade);

                Intent mainActivityIntent = new Intent(this, typeof(MainActivity));
                if (savedExtras != null)
                {
                    mainActivityIntent.PutExtras(savedExtras);
                }
                mainActivityIntent.PutExtra("TourFragmentActivity.NewUser", true);

                this.StartActivity(mainActivityIntent);

                OpenPurchasePage();

                this.Finish();
            };

            continueButton = FindViewById<Button>(Resource.Id.premium_upsell_continue_button);
            continueButton.Click += (sender, e) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                Intent mainActivityIntent = new Intent(this, typeof(MainActivity));
                if (savedExtras != null)
                {
                    mainActivityIntent.PutExtras(savedExtras);
                }
                mainActivityIntent.PutExtra("TourFragmentActivity.NewUser", true);

                FlurryHelper.BeforeTuneInEvent.LogEvent(FlurryHelper.UserActions.Continue);

                this.StartActivity(mainActivityIntent);

                this.Finish();
            };
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // The dimming is only visual: the buttons can still be clicked, and their handlers
            // show the internet error instead of leaving.
            upgradeButton.Alpha = available ? 1.0f : 0.2f;
            continueButton.Alpha = available ? 1.0f : 0.2f;
        }
    }
}
