/*
 * Caches the preroll and midroll blocks whose Network is "mopub" and exposes each position's
 * minimum interval and minimum account age. It also exposes the ad session lifetime from the
 * mobile network settings. Blocks are looked up at construction and again each time the
 * application reports an AdBlocks change. The resulting settings are logged both times. A position
 * without a block gives null values and a false enabled flag.
 */
using System;
using System.ComponentModel;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;

namespace IxsaZo.Ads
{
    public class VideoAdRuleContainer : IVideoAdRuleContainer
    {
        readonly IxsaZoApplication app;
        private readonly Logger logger = LogManager.GetLogger("AdManager.VideoAdRuleContainer");

        private AdBlock prerollAdBlock;
        private AdBlock midrollAdBlock;

        public VideoAdRuleContainer(IxsaZoApplication app)
        {
            this.app = app;
            app.PropertyChanged += AppOnPropertyChanged;

            prerollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Preroll && network.Network == "mopub");
            midrollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Midroll && network.Network == "mopub");

            // A null interval or account age appears as an empty value in these interpolated
            // messages.
            logger.Info($"PrerollsEnabled: {PrerollsEnabled}, MinInterval: {MinimumTimeBetweenPrerolls}, MinAccountAge: {PrerollMinimumAccountAge}");
            logger.Info($"MidrollsEnabled: {MidrollsEnabled}, MinInterval: {MinimumTimeBetweenMidrolls}, MinAccountAge: {MidrollMinimumAccountAge}");
        }

        public TimeSpan? MinimumTimeBetweenPrerolls => prerollAdBlock?.MinimumInterval;

        public TimeSpan? MinimumTimeBetweenMidrolls => midrollAdBlock?.MinimumInterval;

        public TimeSpan? PrerollMinimumAccountAge => prerollAdBlock?.MinimumAccountAge;

        public TimeSpan? MidrollMinimumAccountAge => midrollAdBlock?.MinimumAccountAge;

        public bool PrerollsEnabled => prerollAdBlock != null;

        public bool MidrollsEnabled => midrollAdBlock != null;

        /// <summary>
        /// Read from the application on every call rather than cached; null when Mobile is null.
        /// </summary>
        public TimeSpan? SessionTimeout => app.NetworkSettings.Mobile?.AdSessionLifetime;

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change to AdBlocks triggers a new lookup.
            if (args.PropertyName != nameof(IxsaZoApplication.AdBlocks))
            {
                return;
            }

            if (app.AdBlocks != null)
            {
                // Find keeps the first matching block per position, so later duplicates are
                // ignored.
                prerollAdBlock = app.AdBlocks.Find(network => network.Position == AdBlock.AdPosition.Preroll && network.Network == "mopub");
                midrollAdBlock = app.AdBlocks.Find(network => network.Position == AdBlock.AdPosition.Midroll && network.Network == "mopub");

                logger.Info($"PrerollsEnabled: {PrerollsEnabled}, MinInterval: {MinimumTimeBetweenPrerolls}, MinAccountAge: {PrerollMinimumAccountAge}");
                logger.Info($"MidrollsEnabled: {MidrollsEnabled}, MinInterval: {MinimumTimeBetweenMidrolls}, MinAccountAge: {MidrollMinimumAccountAge}");
            }
            else
            {
                // A null list disables both positions, and the fixed messages record that.
                prerollAdBlock = null;
                midrollAdBlock = null;

                logger.Info("PrerollsEnabled: False");
                logger.Info("MidrollsEnabled: False");
            }
        }
    }
}
