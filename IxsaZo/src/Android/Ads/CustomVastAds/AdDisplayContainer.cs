/*
 * A plain IMA display container whose player, view group and companion slots are settable
 * properties with no logic of their own.
 */
using Android.Views;

using Com.Google.Ads.Interactivemedia.V3.Api;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;

namespace IxsaZo.Android.Ads.CustomVastAds
{
    public class AdDisplayContainer :
        Java.Lang.Object,
        IAdDisplayContainer
    {
        public IVideoAdPlayer Player { get; set; }
        public ViewGroup AdContainer { get; set; }
        public System.Collections.Generic.ICollection<ICompanionAdSlot> CompanionSlots { get; set; }
    }
}
