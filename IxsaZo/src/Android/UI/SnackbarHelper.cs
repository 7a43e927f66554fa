/*
 * Extension method that recolors a Snackbar's action text, message text and background with the
 * app's snackbar color resources, resolved through the given context.
 */
using Android.Support.Design.Widget;
using Android.Widget;
using Android.Content;
using IxsaZo.Android.Support;

namespace IxsaZo.Android.UI
{
    public static class SnackbarHelper
    {
        public static void ApplyTheme(this Snackbar snackbar, Context context)
        {
            snackbar.SetActionTextColor(Util.GetColor(Resource.Color.snackbar_action_text_color, context));

            // The message view is reached through the support library's snackbar_text id.
            snackbar.View
                .FindViewById<TextView>(Resource.Id.snackbar_text)
                .SetTextColor(Util.GetColor(Resource.Color.snackbar_text_color, context));

            snackbar.View.SetBackgroundColor(Util.GetColor(Resource.Color.snackbar_background_color, context));
        }
    }
}
