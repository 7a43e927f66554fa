/*
 * Caches, from the application's AdBlocks list, the preroll and midroll blocks whose Network is
 * "dfp", and answers per-position rule queries from them. Both fields are filled in the
 * constructor. They are filled again whenever the application raises PropertyChanged for AdBlocks,
 * so each query reads the blocks found at the last change. A position with no matching block gives
 * null from every query and false from its enabled flag.
 */
using System;
using System.ComponentModel;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Ads
{
    public class AudioAdRuleContainer : IAudioAdRuleContainer
    {
        readonly IxsaZoApplication app;

        /// <summary>
        /// Null when AdBlocks is null or holds no "dfp" block for this position; List.Find keeps
        /// only the first match, so later duplicates are ignored.
        /// </summary>
        private AdBlock prerollAdBlock;
        private AdBlock midrollAdBlock;

        public AudioAdRuleContainer(IxsaZoApplication app)
        {
            this.app = app;
            app.PropertyChanged += AppOnPropertyChanged;

            prerollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Preroll && network.Network == "dfp");
            midrollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Midroll && network.Network == "dfp");
        }

        public TimeSpan? MinimumTimeBetweenAudioAds(AdBlock.AdPosition adPosition)
        {
            return BlockForPosition(adPosition)?.MinimumInterval;
        }

        public int? MaxAdsPerBlock(AdBlock.AdPosition adPosition)
        {
            return BlockForPosition(adPosition)?.MaxAdsPerBlock;
        }

        public TimeSpan? Duration(AdBlock.AdPosition adPosition)
        {
            int? duration = BlockForPosition(adPosition)?.Duration;
            // Duration is stored as whole seconds, so 30 becomes 00:00:30; a missing block or a
            // null duration stays null rather than becoming zero.
            return duration == null ? default(TimeSpan?) : TimeSpan.FromSeconds(duration.Value);
        }

        public int? Width(AdBlock.AdPosition adPosition)
        {
            return BlockForPosition(adPosition)?.Width;
        }

        public int? Height(AdBlock.AdPosition adPosition)
        {
            return BlockForPosition(adPosition)?.Height;
        }

        public bool PrerollsEnabled => prerollAdBlock != null;

        public bool MidrollsEnabled => midrollAdBlock != null;

        /// <summary>
        /// Only Preroll and Midroll map to a cached block; any other position returns null, which
        /// makes every public query return null.
        /// </summary>
        AdBlock BlockForPosition(AdBlock.AdPosition adPosition)
        {
            if (adPosition == AdBlock.AdPosition.Preroll)
            {
                return prerollAdBlock;
            }
            if (adPosition == AdBlock.AdPosition.Midroll)
            {
                return midrollAdBlock;
            }
            return null;
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other property changes are ignored, so the cache is recomputed only when the block
            // list itself changes.
            if (args.PropertyName != nameof(IxsaZoApplication.AdBlocks))
            {
                return;
            }

            if (app.AdBlocks != null)
            {
                prerollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Preroll && network.Network == "dfp");

                midrollAdBlock = app.AdBlocks?.Find(network => network.Position == AdBlock.AdPosition.Midroll && network.Network == "dfp");
            }
            else
            {
                // A null list clears both blocks, turning PrerollsEnabled and MidrollsEnabled
                // false.
                prerollAdBlock = null;
                midrollAdBlock = null;
            }
        }
    }
}
