/*
 * Shows a list or grid of channels with a premium upsell header and a favorites context menu, and
 * keeps the scroll position each time the list is rebuilt. OnCreate gets the app and view model,
 * and OnCreateView then finds the views, inflates both header variants and reads the member's
 * premium and trial state. Subclasses call PopulateList, which records the scroll position and
 * then posts a rebuild of the adapter, layout manager and sizing to the view's queue. The nested
 * observer watches each new adapter and, after a short debounce, repopulates with that adapter's
 * current items. A long-press records the channel and position that the context menu handlers read
 * later.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

using IxsaZo.Api;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using IxsaZo.Logging;
using IxsaZo.ViewModels;

using Channel = IxsaZo.Api.IxsaZoAPI.Channel;
using ChannelFilter = IxsaZo.Api.IxsaZoAPI.ChannelFilter;
using ChannelListContext = IxsaZo.Playback.AudioPlayer.ChannelListContext;


namespace IxsaZo.Android.Fragments
{
	public class ChannelListFragment : ContentFragment, View.IOnCreateContextMenuListener
	{
		protected View PremiumHeader;
		protected RelativeLayout LoadingRelativeLayout;
		/// <summary>
		/// Lists shorter than this, in portrait and outside a grid, get the slim dummy header
		/// instead of the expanded banner.
		/// </summary>
		const int MinimumLengthForExpandedBanner = 7;

		/// <summary>
		/// Header used when the expanded banner is swapped out; TopItemVisible compares against
		/// this instance to decide how to show the contracted label.
		/// </summary>
		View premiumDummyHeader;
		readonly Logger logger = LogManager.GetLogger("ChannelListFragment");
		IxsaZoApplication app;
		bool memberHasPremium;
		/// <summary>
		/// Stays null until the first PopulateList run, so the first SaveListPosition resets the
		/// position to the top.
		/// </summary>
		RecyclerView.LayoutManager layoutManager;
		bool allowFreeTrial;
		/// <summary>
		/// Set by ChannelOnLongClicked; both context menu handlers depend on it being set before
		/// the menu opens.
		/// </summary>
		Channel longClickedChannel;
		int longClickedPosition;

		TextView upsellHeaderLabel;
		TextView upsellMainLabel;
		TextView contractedPremiumBannerLabel;
		Button expandedUpgradeButton;

		CaptureChangeContents captureChangeContents;

		/// <summary>
		/// First visible adapter index and its pixel offset below the padding, captured before a
		/// rebuild and reapplied after it.
		/// </summary>
		int savedIndex;
		int savedTopPosition;

		protected ChannelsViewModel ViewModel { get; set; }

		protected AdvancedRecyclerView ChannelListView { get; set; }

		protected ChannelListContext ListContext { get; set; }

		protected ChannelFilter StyleFilter { get; set; }

		public ChannelListAdapter ChannelListAdapter { get; private set; }

		/// <summary>
		/// listContext and the style filter's key are later passed to the play route when a channel
		/// is tapped.
		/// </summary>
		protected ChannelListFragment (int layoutId, string key, ChannelListContext listContext = ChannelListContext.All, ChannelFilter styleFilter = null) : base (layoutId, key)
		{
			ListContext = listContext;
			StyleFilter = styleFilter;
		}

		public override void OnCreateContextMenu (IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu (menu, v, menuInfo);
			Activity.MenuInflater.Inflate (Resource.Menu.MenuContext, menu);
			// Only one of the add and remove items is shown, and its title includes the channel
			// name.
			bool channelIsFavorite = app.ChannelIsFavorite (longClickedChannel);
			IMenuItem removeFavoriteMenuItem = menu.FindItem (Resource.Id.contextMenuFavoriteRemove);
			IMenuItem addFavoriteMenuItem = menu.FindItem (Resource.Id.contextMenuFavoriteAdd);

			removeFavoriteMenuItem.SetVisible (channelIsFavorite);
			addFavoriteMenuItem.SetVisible (!channelIsFavorite);

			if (channelIsFavorite) {
				removeFavoriteMenuItem.SetTitle (Resources.GetString (Resource.String.contextMenuItemFavoriteTitleRemove, longClickedChannel.Name));
			} else {
				addFavoriteMenuItem.SetTitle (Resources.GetString (Resource.String.contextMenuItemFavoriteTitleAdd, longClickedChannel.Name));
			}
		}

		public override bool OnContextItemSelected (IMenuItem item)
		{
			// Read before the toggle, so every branch below uses the state the channel had before
			// this selection.
			bool channelIsFavorite = app.ChannelIsFavorite (longClickedChannel);
			((Application)Activity.Application).App.ToggleFavorite (longClickedChannel);

			// Show / Hide Favorite Icon on Channel View
			View childView = ChannelListView.FindViewHolderForAdapterPosition (longClickedPosition + (ChannelListAdapter.ShowPremium ? 1 : 0))?.ItemView;
			// The row exists only if it is currently laid out; off-screen rows pick up the new
			// state when they are bound again.
			if (childView != null) {
				ImageView favoriteIcon = childView.FindViewById<ImageView> (Resource.Id.favoriteIcon);
				favoriteIcon.Visibility = channelIsFavorite ? ViewStates.Gone : ViewStates.Visible;
			}

			string statusMessage = Resources.GetString (channelIsFavorite ? Resource.String.contextMenuOptionStatusMessageFavoriteRemove : Resource.String.contextMenuOptionStatusMessageFavoriteAdd, longClickedChannel.Name);

			Toast.MakeText (Activity, statusMessage, ToastLength.Short).Show ();
			return true;
		}

		/// <summary>
		/// app and ViewModel must exist before OnCreateView, which reads both.
		/// </summary>
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			app = ((Application)Activity.Application).App;
			ViewModel = new ChannelsViewModel (app);
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
			ViewModel.Dispose ();
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			ChannelListView = this.FindViewById<AdvancedRecyclerView> (Resource.Id.channelList);
			// Temporary linear layout; PopulateList replaces it and chooses the real manager.
			ChannelListView.SetLayoutManager (new LinearLayoutManager (Activity));
			ChannelListView.AddOnScrollListener (new AdvancedRecyclerView.AdvancedOnScrollListener ());
			ChannelListView.TopItemVisibleEvent += TopItemVisible;

			captureChangeContents = new CaptureChangeContents (this);

			contractedPremiumBannerLabel = this.FindViewById<TextView> (Resource.Id.premiumUpgradeLabel);
			contractedPremiumBannerLabel.Click += (sender, args) => MainActivity.NavigateTo ("premium");

			LoadingRelativeLayout = this.FindViewById<RelativeLayout> (Resource.Id.loadingRelativeLayout);

			// Load "header view" from premium_header.axml
			PremiumHeader = LayoutInflater.From (Activity).Inflate (Resource.Layout.premium_header, ChannelListView, false);

			// Setup "header view" properties
			PremiumHeader.Click += (sender, args) => MainActivity.NavigateTo ("premium");
			upsellHeaderLabel = PremiumHeader.FindViewById<TextView> (Resource.Id.premiumHeaderText1);
			upsellMainLabel = PremiumHeader.FindViewById<TextView> (Resource.Id.premiumHeaderText2);
			expandedUpgradeButton = PremiumHeader.FindViewById<Button> (Resource.Id.upgradeButton);
			expandedUpgradeButton.Click += (sender, args) => MainActivity.NavigateTo ("premium");

			// Load "dummy header view" from premium_header_dummy.axml
			premiumDummyHeader = LayoutInflater.From (Activity).Inflate (Resource.Layout.premium_header_dummy, ChannelListView, false);

			// Counts as not premium when there is no session.
			memberHasPremium = app.MemberSession?.Member.PremiumIsActive () ?? false;
			allowFreeTrial = false;
			FindTrialStatus ();

			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;

			return RootView;
		}

		public override void OnDestroyView ()
		{
			// OnCreateView subscribes again each time the view is recreated, so these removals
			// keep the handlers from being attached twice.
			ChannelListView.TopItemVisibleEvent -= TopItemVisible;
			ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
			base.OnDestroyView ();
		}

		public override void OnResume ()
		{
			base.OnResume ();

			// Calling the observer directly schedules a debounced PopulateList with the current
			// adapter items, which refreshes the whole list on return.
			ChannelListAdapter?.NotifyDataSetChanged ();
			captureChangeContents?.OnChanged ();
		}

		protected virtual void ViewModelOnPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
			case "TrialAllowed":
				FindTrialStatus ();
				break;
			}
		}

		protected void PopulateList (List<Channel> channels, View header, bool indicateFavorites)
		{
			// Must run before the posted rebuild replaces the adapter and layout manager, while
			// the old layout still shows the user's position.
			SaveListPosition ();

			ChannelListView.Post (() => {
				// The fragment may already be detached when this runs; there's nothing to render then.
				if (Activity == null) {
					return;
				}

				AdvancedGridRecyclerView gridView = ChannelListView as AdvancedGridRecyclerView;

				// For example, five channels in portrait on a plain list give the dummy header,
				// because 5 is below 7; style lists and grids keep the header they were given.
				if (!(this is StyleChannelListFragment) && gridView == null && (Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape || channels.Count < MinimumLengthForExpandedBanner)) {
					header = premiumDummyHeader;
				}
				// ShowPremium is false for premium members and whenever no header is supplied.
				ChannelListAdapter = new ChannelListAdapter (this, channels, header, null, indicateFavorites, true) {
					ShowPremium = !memberHasPremium && header != null
				};

				if (ChannelListAdapter.HasObservers) {
					ChannelListAdapter.UnregisterAdapterDataObserver (captureChangeContents);
				}

				ChannelListAdapter.HasStableIds = true;
				// Each new adapter gets the same observer, so later data changes on it trigger
				// another debounced repopulation.
				ChannelListAdapter.RegisterAdapterDataObserver (captureChangeContents);

				// Runs with the new adapter already assigned, so the banner label reflects the new
				// header before the scroll position is restored.
				TopItemVisible (null, true);

				if (gridView != null) {
					int minChannelSize = Resources.GetDimensionPixelSize (Resource.Dimension.minimum_channel_size);
					int maxChannelSize = Resources.GetDimensionPixelSize (Resource.Dimension.maximum_channel_size);

					// The width is zero before layout; the method then stops early, so the adapter
					// is not attached and the loading overlay stays visible.
					if (ChannelListView.MeasuredWidth == 0) {
						logger.Warn ("Error if List View Width zero!");
						return;
					}

					// Worked example: a width of 1080 with a minimum of 300 gives 3 columns and
					// 360-pixel cells; the padding is 28.8, and the image is 360 − 57.6 − 57.6/3 =
					// 283.2 if the maximum allows it.
					int desiredChannelsInARow = Math.Max (1, ChannelListView.MeasuredWidth / minChannelSize);
					int actualChannelSize = ChannelListView.MeasuredWidth / desiredChannelsInARow;
					double tilePadding = (actualChannelSize * 0.08);
					double channelSizedImage = actualChannelSize - (tilePadding * 2);
					double channelSizedImagePadding = tilePadding * 2;

					channelSizedImage = channelSizedImage - (channelSizedImagePadding / desiredChannelsInARow);
					channelSizedImage = Math.Min (channelSizedImage, maxChannelSize);
					// Continuing the example, 1080 − 3 × 283.2 = 230.4 pixels are left over and
					// split into (3 × 2) + 2 = 8 equal gaps of 28.8, used both as list padding and
					// as the adapter's image padding.
					double leftoverWidth = ChannelListView.MeasuredWidth - (channelSizedImage * desiredChannelsInARow);
					tilePadding = leftoverWidth / ((desiredChannelsInARow * 2) + 2);

					gridView.SetPadding ((int)tilePadding, (int)tilePadding, (int)tilePadding, (int)tilePadding);

					ChannelListAdapter.ImageSize = (int)channelSizedImage;
					ChannelListAdapter.ImagePadding = (int)tilePadding;
					layoutManager = new GridLayoutManager (Activity, desiredChannelsInARow);
					GridLayoutManager gridLayoutManager = (GridLayoutManager)layoutManager;
					gridLayoutManager.SetSpanSizeLookup (new AdvancedSpanSizeLookup (ChannelListAdapter, desiredChannelsInARow));
				} else {
					layoutManager = new LinearLayoutManager (Activity);
				}

				ChannelListView.SetAdapter (ChannelListAdapter);
				ChannelListView.SetLayoutManager (layoutManager);

				ChannelListAdapter.ChannelClicked += ChannelOnClicked;
				ChannelListAdapter.ChannelLongClicked += ChannelOnLongClicked;

				if (indicateFavorites) {
					RegisterForContextMenu (ChannelListView);
				} else {
					UnregisterForContextMenu (ChannelListView);
				}

				if (gridView != null) {
					GridLayoutManager gridLayoutManager = (GridLayoutManager)layoutManager;
					// Restores the position saved before the rebuild; the offset keeps a partly
					// scrolled first item at the same height.
					gridLayoutManager.ScrollToPositionWithOffset (savedIndex, savedTopPosition);
				} else {
					LinearLayoutManager linearLayoutManager = (LinearLayoutManager)layoutManager;
					linearLayoutManager.ScrollToPositionWithOffset (savedIndex, savedTopPosition);
				}

				// Index 0, or −1 when nothing was visible, counts as the top being shown.
				TopItemVisible (null, savedIndex < 1);

				LoadingRelativeLayout.Visibility = ViewStates.Gone;
			});
		}

		void SaveListPosition ()
		{
			if (layoutManager == null) {
				savedTopPosition = 0;
				savedIndex = 0;
				return;
			}

			// The first attached child gives the pixel offset, measured from the top padding.
			View child = layoutManager.GetChildAt (0);
			savedTopPosition = 0;
			if (child != null) {
				savedTopPosition = child.Top - layoutManager.PaddingTop;
			}

			if (layoutManager is GridLayoutManager) {
				GridLayoutManager gridLayoutManager = (GridLayoutManager)layoutManager;
				savedIndex = gridLayoutManager.FindFirstVisibleItemPosition ();
			} else {
				LinearLayoutManager linearLayoutManager = (LinearLayoutManager)layoutManager;
				savedIndex = linearLayoutManager.FindFirstVisibleItemPosition ();
			}
		}

		void TopItemVisible (object sender, bool e)
		{
			View headerView = ChannelListAdapter?.HeaderView;

			// A member who already has premium, or a style list, never sees the contracted label.
			if (memberHasPremium || (this is StyleChannelListFragment)) {
				contractedPremiumBannerLabel.Visibility = ViewStates.Gone;
			} else if (headerView == premiumDummyHeader) {
				// If member don't have Premium membership , and screen is Landscape or today's channellist are less than 7, show the contractedPremiumBaneerLabel
				contractedPremiumBannerLabel.Visibility = ViewStates.Visible;
			} else {
				// Invisible rather than Gone while the top is visible, so the label keeps its
				// layout space while the expanded header is on screen.
				contractedPremiumBannerLabel.Visibility = e ? ViewStates.Invisible : ViewStates.Visible;
			}
		}

		void FindTrialStatus ()
		{
			// Runs from OnCreateView and again when TrialAllowed changes, and switches every
			// upsell text between its trial and standard wording.
			allowFreeTrial = ViewModel.TrialAllowed;
			if (allowFreeTrial) {
				upsellHeaderLabel.Text = GetString (Resource.String.premiumHeaderTextTrialHeading);
				upsellMainLabel.Text = GetString (Resource.String.premiumHeaderTextTrialMessage);
				expandedUpgradeButton.Text = GetString (Resource.String.premiumHeaderTextTrialActionLabel);
				contractedPremiumBannerLabel.Text = GetString(Resource.String.premiumHeaderTextTrialActionLabel);
			} else {
				upsellHeaderLabel.Text = GetString (Resource.String.premiumHeaderTextHeading);
				upsellMainLabel.Text = GetString (Resource.String.premiumHeaderTextMessage);
				expandedUpgradeButton.Text = GetString (Resource.String.premiumHeaderTextActionLabel);
				contractedPremiumBannerLabel.Text = GetString(Resource.String.premiumHeaderTextActionLabel);
			}
		}

		void ChannelOnClicked (object sender, ChannelListAdapter.ChannelClickEventArgs e)
		{
			// Info marks a tap on the info icon, which opens the channel's detail search; any
			// other tap starts playback.
			if (e.Info) {
				logger.Info ("Channel {0} info icon tapped. Navigating to channel detail", e.Channel.Key);
				Support.Util.Go (Route.ChannelSearch (e.Channel.Id));
			} else {
				logger.Info ("Channel {0} tapped. Tuning in.", e.Channel.Key);
				// StyleFilter may be null, and then no style key is passed.
				Support.Util.Go (Route.PlayChannel (e.Channel.Id, ListContext, StyleFilter?.Key));
			}
		}

		void ChannelOnLongClicked (object sender, ChannelListAdapter.ChannelLongClickEventArgs e)
		{
			// Only records the target; the context menu registered for this list is what acts on
			// it.
			logger.Info ("Channel {0} long-pressed, position is {1}", e.Channel.Key, e.Position);
			longClickedChannel = e.Channel;
			longClickedPosition = e.Position;
		}

		/// <summary>
		/// Debounces adapter change notifications into a single repopulation of the owning
		/// fragment.
		/// </summary>
		class CaptureChangeContents : RecyclerView.AdapterDataObserver
		{
			readonly ChannelListFragment fragment;
			readonly Handler handler;

			public CaptureChangeContents (ChannelListFragment fragment)
			{
				this.fragment = fragment;
				// The Handler binds to the looper of the thread that creates it, which is
				// OnCreateView's thread, so the delayed repopulation runs there.
				handler = new Handler ();
			}

			public override void OnChanged ()
			{
				base.OnChanged ();

				// This can be white hot when changing styles frequently
				if (fragment?.ChannelListAdapter?.Items == null) {
					return;
				}

				// Debounce so the UI thread isn't repopulated on every rapid change
				Action contentsChanged = () => {
					View header = fragment.ChannelListAdapter.HeaderView;
					fragment.PopulateList (fragment.ChannelListAdapter.Items, header, fragment.ChannelListAdapter.GetShowFavorites ());
				};

				// Dropping any pending run means a burst of changes within 100 ms leads to only
				// one PopulateList, using the latest items.
				handler.RemoveCallbacksAndMessages (null);
				handler.PostDelayed (contentsChanged, 100);
			}
		}
	}
}
