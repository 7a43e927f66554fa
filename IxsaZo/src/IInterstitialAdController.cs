/*
 * Ad display operations, each taking the AdManager: show, cache or play ads, and announce ads that
 * are imminent.
 */
using IxsaZo.Ads;

namespace IxsaZo
{
    public interface IInterstitialAdController
    {
        void ShowMidrollAd(AdManager manager);
        void CacheAudioAd(AdManager manager, bool forPreroll);
        void CacheVideoAd(AdManager manager);
        void PlayAudioAd(AdManager manager, bool preroll);
        void VideoMidrollImminent(AdManager manager);
        void AudioAdImminent(AdManager manager);
    }
}
