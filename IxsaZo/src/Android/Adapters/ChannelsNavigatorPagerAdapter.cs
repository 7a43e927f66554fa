/*
 * Supplies the four fixed pages of a channel navigator pager: popular channels, all channels,
 * styles and favorites, each titled from string resources. InstantiateItem caches each live page
 * fragment by position and DestroyItem drops it. UpdateSelectedPage can then either act on that
 * fragment at once or remember the position. In the second case, InstantiateItem acts when it next
 * creates that page.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using IxsaZo.Android.Fragments;
using static IxsaZo.Android.Fragments.ChannelsNavigatorFragment;

namespace IxsaZo.Android.Adapters
{
	public class ChannelsNavigatorPagerAdapter : FragmentPagerAdapter
	{
		private Dictionary<int, string> tabsTitlesMap;
		private Dictionary<int, Fragment> fragmentsMap;
		private Context context;
		private int? tabToSelectWhenCreated;
		/// <summary>
		/// The page count is the number of ChannelsFiltersTabs values, while GetItem and the title
		/// map cover positions 0 to 3.
		/// </summary>
		private int tabsAmount = Enum.GetValues(typeof(ChannelsFiltersTabs)).Length;

		#region  Constructors 
		public ChannelsNavigatorPagerAdapter(Context context, FragmentManager fm) :
			base(fm)
		{
			this.context = context;
			InitTabs();
		}
		#endregion

		// The number of pages
		public override int Count
		{
			get { return tabsAmount; }

		}
		
		
		public override Fragment GetItem(int position)
		{
			switch (position)
			{
				case 0:
					return new ChannelsListFragment(null, "popular");
				case 1:
					return new ChannelsListFragment();
				case 2:
					return new StylesListFragment();
				case 3:
					return new FavoritesListFragment();
				default:
					return null;
			}
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
		{
			return new Java.Lang.String(tabsTitlesMap[position]);
		}

		/// <summary>
		/// PositionUnchanged keeps every existing page fragment in place when the data set is
		/// reported as changed.
		/// </summary>
		public override int GetItemPosition(Java.Lang.Object objectValue)
		{
			return PositionUnchanged;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a page that is not currently instantiated.
		/// </summary>
		public Fragment GetFragment(int position)
		{
			return fragmentsMap[position];
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			if (!fragmentsMap.TryGetValue(position, out Fragment frag) || frag == null)
			{
				// The base may return a fragment the FragmentManager already holds rather than
				// calling GetItem.
				frag = (Fragment)base.InstantiateItem(container, position);

				fragmentsMap.Add(position, frag);
			}

			// Runs the deferred selection once the requested page exists, then clears it so it
			// runs only once; pages that are not ChannelsListFragment are skipped by the casts.
			if (tabToSelectWhenCreated == position)
			{
				(frag as ChannelsListFragment)?.SelectFragmentPage();
				(fragmentsMap[position] as ChannelsListFragment)?.UpdateChannelsList();

				tabToSelectWhenCreated = null;
			}
			
			return frag;
		}
		
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object item)
		{
			// Dropping the cached fragment makes a later UpdateSelectedPage for this position
			// defer until the page is instantiated again.
			fragmentsMap.Remove(position);
			tabsTitlesMap.Remove(position);

			base.DestroyItem(container, position, item);
		}

		public void UpdateSelectedPage(int position)
		{
			if (fragmentsMap.ContainsKey(position))
			{
				(fragmentsMap[position] as ChannelsListFragment)?.SelectFragmentPage();
				(fragmentsMap[position] as ChannelsListFragment)?.UpdateChannelsList();
			}
			else
				tabToSelectWhenCreated = position;
		}

		/// <summary>
		/// Unlike selection, nothing is deferred here: a page that is not instantiated is ignored.
		/// </summary>
		public void UpdateUnselectedPage(int position)
		{
			if (fragmentsMap.ContainsKey(position))
			{
				(fragmentsMap[position] as ChannelsListFragment)?.UnselectFragmentPage();
			}
		}

		private void InitTabs()
		{
			tabsTitlesMap = new Dictionary<int, string>(tabsAmount)
			{
				{ 0, context.Resources.GetString(Resource.String.popular_channels_title)},
				{ 1, context.Resources.GetString(Resource.String.all_channels_title)},
				{ 2, context.Resources.GetString(Resource.String.search_tab_styles_title)},
				{ 3, context.Resources.GetString(Resource.String.favorites_title)},
			};

			fragmentsMap = new Dictionary<int, Fragment>(tabsAmount);
		}
	}
}
