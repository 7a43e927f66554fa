/*
 * Keeps a list of IMA ad-error listeners that subclasses share. Adding skips a listener already
 * present, removing drops one, and NotifyAdErrorEventListeners passes a single error event to each
 * listener in the order they were added.
 */
using System.Collections.Generic;

using Android.Runtime;
using Com.Google.Ads.Interactivemedia.V3.Api;

using IxsaZo.Support;

namespace IxsaZo.Android.Ads.CustomVastAds
{
    public abstract class AdErrorCallbackManager : Java.Lang.Object
    {
        private IList<IAdErrorEventAdErrorListener> adErrorEventListeners;

        protected AdErrorCallbackManager()
        {
            adErrorEventListeners = new List<IAdErrorEventAdErrorListener>();
        }

        public void AddAdErrorListener(IAdErrorEventAdErrorListener listener)
        {
            // Contains compares by equality, so registering the same listener twice leaves one
            // entry, and that listener is notified once per event.
            if (!adErrorEventListeners.Contains(listener))
            {
                adErrorEventListeners.Add(listener);
            }
        }

        public void RemoveAdErrorListener(IAdErrorEventAdErrorListener listener)
        {
            adErrorEventListeners.Remove(listener);
        }
        
        public void NotifyAdErrorEventListeners(IAdErrorEvent adErrorEvent)
        {
            adErrorEventListeners.ForEach((IAdErrorEventAdErrorListener listener) =>
            {
                listener.OnAdError(adErrorEvent);
            });
        }
    }
}
