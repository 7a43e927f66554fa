/*
 * Audio ad rules: switches for prerolls and midrolls, plus optional spacing, block size, duration,
 * width and height for each ad position, each returned as a nullable value.
 */
using System;
using IxsaZo.Api;

namespace IxsaZo.Ads
{
    public interface IAudioAdRuleContainer
    {
        bool PrerollsEnabled { get; }
        bool MidrollsEnabled { get; }

        TimeSpan? MinimumTimeBetweenAudioAds(IxsaZoAPI.AdBlock.AdPosition adPosition);
        int? MaxAdsPerBlock(IxsaZoAPI.AdBlock.AdPosition adPosition);
        TimeSpan? Duration(IxsaZoAPI.AdBlock.AdPosition adPosition);
        int? Width(IxsaZoAPI.AdBlock.AdPosition adPosition);
        int? Height(IxsaZoAPI.AdBlock.AdPosition adPosition);
    }
}
