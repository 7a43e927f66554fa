/*
 * Hosts the channel list pages in a ViewPager with a TabLayout of four filter tabs placed in the
 * main activity's toolbar, and decides which tab to show. The starting tab comes from saved state
 * or constructor arguments when present; otherwise it is chosen after the application is ready,
 * Favorites if the view model reports favorite channels and Popular if not. The flag
 * haveCachedTabPositionFromBundle marks that a tab choice is already settled, so the later default
 * no longer overrides it. The nextTabSelectionIsFromCode flag separates code-driven selections (no
 * animation, no settled choice) from user taps. The view model is active only while the fragment
 * is resumed and the content area is visible.
 */
using System;
using System.ComponentModel;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Logging;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;

namespace IxsaZo.Android.Fragments
{
	public class ChannelsNavigatorFragment : ContentFragment
	{
		/// <summary>
		/// Tab order matches page positions, so values are cast to and from ViewPager and TabLayout
		/// positions directly.
		/// </summary>
		public enum ChannelsFiltersTabs
		{
			PopularChannels,
			AllChannels,
			Styles,
			Favorites
		}

		const string CachedTabKey = nameof(ChannelsNavigatorFragment) + ".CachedTab";

		readonly Logger logger = LogManager.GetLogger(nameof(ChannelsNavigatorFragment));

		TabLayout channelsFiltersTabLayout;
		ViewPager channelsViewpager;
		ChannelsNavigatorPagerAdapter pagerAdapter;
		ChannelsFiltersTabs? cachedTab;
		bool haveCachedTabPositionFromBundle;
	    ChannelsNavigatorViewModel viewModel;
        bool nextTabSelectionIsFromCode;

        public ChannelsNavigatorFragment() :
            base(Resource.Layout.fragment_channels_list, "channels-navigator")
        {
        }

		public ChannelsNavigatorFragment(ChannelsFiltersTabs initialTab) :
			base(Resource.Layout.fragment_channels_list, "channels-navigator")
		{
			Arguments = new Bundle();
			logger.Debug("Initial tab: {0}", initialTab.ToString());
			Arguments.PutInt(CachedTabKey, (int)initialTab);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = Resources.GetString(Resource.String.nav_channels);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			channelsViewpager = FindViewById<ViewPager>(Resource.Id.channels_list_content_pager);
			pagerAdapter = new ChannelsNavigatorPagerAdapter(MainActivity, ChildFragmentManager);
			channelsViewpager.Adapter = pagerAdapter;
			// Keeps every page alive offscreen so switching tabs never destroys a page's fragment.
			channelsViewpager.OffscreenPageLimit = pagerAdapter.Count;
			var view = inflater.Inflate(Resource.Layout.part_channels_filters_tab_layout, null, false);
			channelsFiltersTabLayout = view.FindViewById<TabLayout>(Resource.Id.channel_list_filters);
			channelsFiltersTabLayout.SetupWithViewPager(channelsViewpager);
			MainActivity.ToolbarTitle = Title;

			// When the tab layout ends up in a container other than the toolbar itself, it gets a
			// fixed width; reassigning LayoutParameters makes the view apply the changed width.
			if (MainActivity.AddToToolbar(channelsFiltersTabLayout, true) != MainActivity.Toolbar)
			{
				channelsFiltersTabLayout.LayoutParameters.Width = Resources.GetDimensionPixelSize(Resource.Dimension.channels_nav_tab_width);
				channelsFiltersTabLayout.LayoutParameters = channelsFiltersTabLayout.LayoutParameters;
			}

			channelsFiltersTabLayout.TabSelected += ChannelFiltersTabOnTabSelected;
			channelsFiltersTabLayout.TabUnselected += ChannelFiltersTabOnTabUnselected;

			_ = IxsaZoApplication.Instance;
			viewModel = new ChannelsNavigatorViewModel();
			viewModel.PropertyChanged += OnViewModelPropertyChanged;

			MainActivity.ContentVisibilityChanged += MainActivityOnContentVisibilityChanged;

			// Provisional default, used only if neither saved state nor Arguments carry a tab.
			cachedTab = cachedTab ?? (viewModel.HasFavoriteChannels ? ChannelsFiltersTabs.Favorites : ChannelsFiltersTabs.PopularChannels);

			if (savedInstanceState != null || Arguments != null)
			{
				// Saved state wins over constructor Arguments; a missing key falls back to the
				// pager's current item and leaves the settled flag false.
				var bundle = savedInstanceState ?? Arguments;
				haveCachedTabPositionFromBundle = bundle.ContainsKey(CachedTabKey);
				cachedTab = (ChannelsFiltersTabs)bundle.GetInt(CachedTabKey, channelsViewpager.CurrentItem);
			}
			return RootView;
		}

		public override void OnStart()
		{
			base.OnStart();
			channelsFiltersTabLayout.GetTabAt((int)cachedTab.GetValueOrDefault()).Select();
			if (cachedTab == ChannelsFiltersTabs.Favorites)
			{
				LogTabViewedFlurryEvent(cachedTab);
			}
		}

		/// <summary>
		/// async void lifecycle override: the code after the await may run after other lifecycle
		/// calls have already happened.
		/// </summary>
		public override async void OnResume()
		{
			base.OnResume();
			await SelectCachedTabAsync();

		    if (MainActivity?.ContentVisible ?? false)
		        viewModel.Active = true;
        }

		public override void OnPause()
		{
			base.OnPause();
			// Marks the current page as settled so the next resume restores it at once instead of
			// waiting for readiness and picking a default.
			UpdateCachedTab();
		    viewModel.Active = false;
        }

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutInt(CachedTabKey, channelsViewpager.CurrentItem);
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			channelsFiltersTabLayout.TabSelected -= ChannelFiltersTabOnTabSelected;
			channelsFiltersTabLayout.TabUnselected -= ChannelFiltersTabOnTabUnselected;
			MainActivity.RemoveFromToolbar(channelsFiltersTabLayout);
			MainActivity.ContentVisibilityChanged -= MainActivityOnContentVisibilityChanged;
			viewModel.PropertyChanged -= OnViewModelPropertyChanged;
		    viewModel.Dispose();
        }

		void UpdateCachedTab()
		{
			haveCachedTabPositionFromBundle = true;
			cachedTab = (ChannelsFiltersTabs)channelsViewpager.CurrentItem;
		}

		/// <summary>
		/// With a settled tab it shows the views and selects it immediately. Otherwise it waits for
		/// the application, picks Favorites or Popular, and re-checks the flag, because a user tap
		/// during the wait sets it and must not be overridden.
		/// </summary>
		async System.Threading.Tasks.Task SelectCachedTabAsync()
		{
			if (haveCachedTabPositionFromBundle)
			{
				channelsViewpager.Visibility = ViewStates.Visible;
				channelsFiltersTabLayout.Visibility = ViewStates.Visible;
				SelectTab(cachedTab);
			}
			else
			{
				await IxsaZoApplication.Instance.WaitForReady();
				cachedTab = viewModel.HasFavoriteChannels ? ChannelsFiltersTabs.Favorites : ChannelsFiltersTabs.PopularChannels;
				if (Activity != null && !haveCachedTabPositionFromBundle)
				{
					// Posted to the tab layout's queue so the selection runs on the UI thread
					// after pending layout.
					channelsFiltersTabLayout.Post(() =>
					{
						channelsViewpager.Visibility = ViewStates.Visible;
						channelsFiltersTabLayout.Visibility = ViewStates.Visible;
						SelectTab(cachedTab);
					});
				}
			}
		}

		void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(viewModel.HasFavoriteChannels))
			{
				cachedTab = viewModel.HasFavoriteChannels ? ChannelsFiltersTabs.Favorites : ChannelsFiltersTabs.PopularChannels;
			}
		}

		/// <summary>
		/// A tap by the user settles the tab choice; a code-driven selection jumps without
		/// animation and then clears the flag, so only one selection is treated as from code.
		/// </summary>
		void ChannelFiltersTabOnTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			if (!haveCachedTabPositionFromBundle && !nextTabSelectionIsFromCode)
			{
				haveCachedTabPositionFromBundle = true;
			}

			if (nextTabSelectionIsFromCode)
			{
				channelsViewpager.SetCurrentItem(e.Tab.Position, false);
			}
			else
			{
				channelsViewpager.SetCurrentItem(e.Tab.Position, true);
			}

			pagerAdapter.UpdateSelectedPage(e.Tab.Position);
			nextTabSelectionIsFromCode = false;

			LogTabViewedFlurryEvent((ChannelsFiltersTabs)e.Tab.Position);

			if (MainActivity.IsTabletMode && !MainActivity.AvailableNetwork)
			{
				MainActivity.ShowInternetError();
			}
		}

		void ChannelFiltersTabOnTabUnselected(object sender, TabLayout.TabUnselectedEventArgs e)
		{
			pagerAdapter.UpdateUnselectedPage(e.Tab.Position);
		}

		void MainActivityOnContentVisibilityChanged(object sender, EventArgs e)
		{
		    if (MainActivity.ContentVisible)
		    {
		        logger.Debug("Content area visible, activating viewmodel");
                viewModel.Active = true;
		    }
		    else
		    {
                logger.Debug("Content area obscured by player, deactivating viewmodel");
                viewModel.Active = false;
            }
        }

		void SelectTab(ChannelsFiltersTabs? tab)
		{
			// A null tab falls back to AllChannels. The previously selected page is told it is
			// unselected only when the position actually changes.
			var position = tab != null ? (int)tab : (int)ChannelsFiltersTabs.AllChannels;
			var selectedPosition = channelsFiltersTabLayout.SelectedTabPosition;
			if (selectedPosition != position)
			{
				pagerAdapter.UpdateUnselectedPage(selectedPosition);
			}
            // Must be set before SetCurrentItem, because the page change raises TabSelected
            // through the tab layout's link to the pager.
            nextTabSelectionIsFromCode = true;
			channelsViewpager.SetCurrentItem(position, false);
			pagerAdapter.UpdateSelectedPage(position);
		}

		/// <summary>
		/// Logs a screen-open event for the given tab; null or unknown values log nothing.
		/// </summary>
		void LogTabViewedFlurryEvent(ChannelsFiltersTabs? tabPosition)
		{
			switch (tabPosition)
			{
				case ChannelsFiltersTabs.PopularChannels:
					OpenScreenEvent.LogEvent(ChannelsScreens.Popular);
					break;

				case ChannelsFiltersTabs.AllChannels:
					OpenScreenEvent.LogEvent(ChannelsScreens.All);
					break;

				case ChannelsFiltersTabs.Styles:
					OpenScreenEvent.LogEvent(ChannelsScreens.Styles);
					break;

				case ChannelsFiltersTabs.Favorites:
					OpenScreenEvent.LogEvent(ChannelsScreens.Favorites);
					break;
			}
		}
	}
}
