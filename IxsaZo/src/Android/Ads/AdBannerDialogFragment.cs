/*
 * Builds a dialog from the midroll layout that back or an outside tap can't close, so only its two
 * buttons dismiss it; the upgrade button also navigates to the premium route. However the dialog
 * closes, OnDismiss clears the dispatcher's midroll-shown flag, reports the midroll as finished to
 * the ad manager and resumes the audio player.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.UI;

namespace IxsaZo.Android.Ads
{
    /// <summary>
    /// Shown in place of the midroll dialog when no interstitial is ready: the listener goes back to
    /// the music, the midroll counting as done, or upgrades.
    /// </summary>
    public class AdBannerDialogFragment : BaseDialogFragment
    {
        public AdBannerDialogFragment() : base(nameof(AdBannerDialogFragment), DialogManager.DialogType.MidrollAd)
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_midroll, null);
            // Each button's Dismiss leads to OnDismiss, so the cleanup there runs the same way
            // whichever button was pressed.
            var dialog = new AlertDialog.Builder(MainActivity)
                .SetView(view)
                .SetCancelable(false)
                .Create();

            view.FindViewById<Button>(Resource.Id.midroll_is_ok).Click += (s, args) => dialog.Dismiss();
            view.FindViewById<Button>(Resource.Id.midroll_upgrade).Click += (s, args) =>
            {
                dialog.Dismiss();
                Support.Util.Go(Route.Premium);
            };
            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            // The cleanup is skipped when MainActivity is null or its Application is not this
            // app's Application type.
            if (MainActivity?.Application is Application application)
            {
                application.InterstitialAdDispatcher.MidrollDialogIsShown = false;
                application.App.AdManager.VideoMidrollFinished();
                application.App.AudioPlayer.Play();
            }
        }
    }
}
