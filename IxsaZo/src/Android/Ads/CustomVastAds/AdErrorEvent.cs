/*
 * An immutable IMA ad-error event that holds an AdError and the caller's request context. One
 * constructor takes a ready AdError, and the other builds one from a type, a code and a message.
 */
using Android.Runtime;
using Com.Google.Ads.Interactivemedia.V3.Api;

namespace IxsaZo.Android.Ads.CustomVastAds
{
    public class AdErrorEvent :
        Java.Lang.Object,
        IAdErrorEvent
    {
        private AdError error;

        public AdErrorEvent(AdError error, Java.Lang.Object userRequestContext)
        {
            this.error = error;
            UserRequestContext = userRequestContext;
        }

        public AdErrorEvent(AdError.AdErrorType adErrorType, AdError.AdErrorCode adErrorCode, string adErrorMessage, Java.Lang.Object userRequestContext)
        {
            this.error = new AdError(adErrorType, adErrorCode, adErrorMessage);
            UserRequestContext = userRequestContext;
        }

        public AdError Error => error;

        /// <summary>
        /// Getter-only, so it is set once by whichever constructor runs.
        /// </summary>
        public Java.Lang.Object UserRequestContext { get; }
    }
}
