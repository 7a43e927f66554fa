/*
 * Supplies the three-page playlist pager, with one page per PlaylistTab value and titles read from
 * string resources. Fragments are created lazily in GetItem and cached per tab, so each tab gets
 * one fragment for the life of this adapter. Popular and New get a FacetedPlaylistsFragment with a
 * sort order from ResultOrderingForTab, and Followed gets a FollowedPlaylistsFragment.
 * PreselectedTab and PreselectedTag have to be set before the matching fragment is first built,
 * because a cached fragment is never rebuilt.
 */
using System;
using System.Collections.Generic;

using static IxsaZo.Android.Fragments.PlaylistsFragment;
using IxsaZo.Api;

using Android.Content;
using Android.Support.V4.App;

using Java.Lang;

using PlaylistTab = IxsaZo.Android.Fragments.PlaylistsFragment.PlaylistTab;

namespace IxsaZo.Android.Adapters
{
    public class PlaylistPagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// The page count equals the number of PlaylistTab values, and page positions are cast
        /// straight to that enum.
        /// </summary>
        static readonly int NumTabs = System.Enum.GetValues(typeof(PlaylistTab)).Length;

        readonly Dictionary<PlaylistTab, string>       tabTitlesMap;
        readonly Dictionary<PlaylistTab, Fragment>     fragmentsMap;

        public PlaylistPagerAdapter(Context context, FragmentManager fragmentManager): base(fragmentManager)
        {   
            tabTitlesMap = new Dictionary<PlaylistTab, string>(NumTabs) {
                { PlaylistTab.Popular, context.Resources.GetString(Resource.String.playlist_tab_popular) },
                { PlaylistTab.New, context.Resources.GetString(Resource.String.playlist_tab_new) },
                { PlaylistTab.Followed, context.Resources.GetString(Resource.String.playlist_tab_followed) }
            };

            fragmentsMap = new Dictionary<PlaylistTab, Fragment>();
        }
        
        public PlaylistTab PreselectedTab { private get; set; }
        public string PreselectedTag { private get; set; }

        public override int Count => NumTabs;

        public override Fragment GetItem(int position)
        {
            // A cached fragment is returned as is, so later changes to PreselectedTag do not reach
            // it.
            var tab = (PlaylistTab)position;
            if (fragmentsMap.ContainsKey(tab)) {
                return fragmentsMap[tab];
            }
            var ret = MakePlaylistsFragment(tab);
            fragmentsMap[tab] = ret;

            return ret;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
		{
            var tab = (PlaylistTab)position;
            return new Java.Lang.String(tabTitlesMap[tab]);
        }

        static IxsaZoAPI.ResultOrdering ResultOrderingForTab(PlaylistTab tab)
        {
            switch (tab) {
                case PlaylistTab.Popular: return IxsaZoAPI.ResultOrdering.PopularityDescending;
                case PlaylistTab.New: return IxsaZoAPI.ResultOrdering.CreatedAtDescending;
                // Followed, and any tab not listed above, falls back to follow-date ordering.
                default: return IxsaZoAPI.ResultOrdering.FollowDate;
            }
        }

        Fragment MakePlaylistsFragment(PlaylistTab tabType)
        {
            switch (tabType) {
                case PlaylistTab.Popular:
                case PlaylistTab.New:
                    // The preselected tag goes only to the tab that matches PreselectedTab; the
                    // other faceted tab gets null.
                    return new FacetedPlaylistsFragment(tabType.ToString(), ResultOrderingForTab(tabType),
                                                            tabType == PreselectedTab ? PreselectedTag : null);
                case PlaylistTab.Followed:
                    return new FollowedPlaylistsFragment();
            }

            // Returns null for a tab value the switch does not handle.
            return null;
        }
    }
}
