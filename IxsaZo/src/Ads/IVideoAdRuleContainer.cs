/*
 * Video ad rules as flat properties: switches for prerolls and midrolls, optional minimum spacing
 * and account age for each, and an optional session timeout.
 */
using System;

namespace IxsaZo.Ads
{
    public interface IVideoAdRuleContainer
    {
        TimeSpan? MinimumTimeBetweenPrerolls { get; }
        TimeSpan? MinimumTimeBetweenMidrolls { get; }
        TimeSpan? PrerollMinimumAccountAge { get; }
        TimeSpan? MidrollMinimumAccountAge { get; }
        bool PrerollsEnabled { get; }
        bool MidrollsEnabled { get; }
        TimeSpan? SessionTimeout { get; }
    }
}
