/*
 * Bridges the IMA SDK's Java ads-loader callbacks to C# events. The constructor registers the
 * object for both the loaded and the error callbacks. Each callback raises the matching event with
 * the SDK's argument and does nothing when no handler is attached.
 */
using System;
using Com.Google.Ads.Interactivemedia.V3.Api;

namespace IxsaZo.Android.Ads
{
    /// <summary>
    /// Listens to an ads loader and raises its callbacks as .NET events.
    /// </summary>
    public class AdsLoaderListenerEvents : Java.Lang.Object, IAdsLoaderAdsLoadedListener, IAdErrorEventAdErrorListener
    {
        public AdsLoaderListenerEvents(IAdsLoader adsLoader)
        {
            adsLoader.AddAdsLoadedListener(this);
            adsLoader.AddAdErrorListener(this);
        }

        public event EventHandler<IAdsManagerLoadedEvent> AdsManagerLoaded;

        public event EventHandler<IAdErrorEvent> AdError;

        public void OnAdsManagerLoaded(IAdsManagerLoadedEvent adsManagerLoadedEvent) => AdsManagerLoaded?.Invoke(this, adsManagerLoadedEvent);

        public void OnAdError(IAdErrorEvent adErrorEvent) => AdError?.Invoke(this, adErrorEvent);
    }
}
