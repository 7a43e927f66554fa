/*
 * Shows the channels belonging to one style, looked up by its style key among the view model's
 * channel filters. The title and style key come from the Arguments bundle; only the title is saved
 * to the instance state. The list is filled when the view is created and again whenever the view
 * model reports a ChannelFilters change, with a loading layout shown while filters or channels are
 * missing.
 */
namespace IxsaZo.Android.Fragments
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Api;
	using IxsaZo.Logging;
	using IxsaZo.Playback;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;
	
	public class StyleChannelListFragment : ChannelListFragment
	{
		private const string TitleKey = "StyleChannelListFragment.Title";
		private const string StyleKeyKey = "StyleChannelListFragment.StyleKey";
		private readonly Logger logger = LogManager.GetLogger("StyleChannelListFragment");
		
		private RelativeLayout loadingRelativeLayout;

		public StyleChannelListFragment()
			: base(Resource.Layout.channeldetail, "style", AudioPlayer.ChannelListContext.All)
		{
		}

		/// <summary>
		/// Title and style key are stored in Arguments so they survive re-creation of the fragment.
		/// </summary>
		public StyleChannelListFragment(string title, string style)
			: base(Resource.Layout.channeldetail, "style", AudioPlayer.ChannelListContext.All)
		{
			Arguments = new Bundle();
			Arguments.PutString(TitleKey, title);
			Arguments.PutString(StyleKeyKey, style);
		}

		private string StyleKey { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			RestoreBundleParams(Arguments);

			loadingRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.loadingrelativelayout);
			// The loading layout doubles as the list's empty view, so it shows while no channels
			// are populated.
			ChannelListView.EmptyView = loadingRelativeLayout;

			var channelFilter = GetFilter();
			StyleFilter = channelFilter;
			// The base constructor passes All; the context is switched to Style once the view
			// exists.
			ListContext = AudioPlayer.ChannelListContext.Style;
			if (channelFilter != null)
				InitList(channelFilter.Channels);

			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
			return RootView;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// Only the title is written by OnSaveInstanceState, so this restores just the title;
			// the style key stays as read from Arguments.
			RestoreBundleParams(savedInstanceState);
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutString(TitleKey, Title);
			base.OnSaveInstanceState(outState);
		}

		protected override void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.ViewModelOnPropertyChanged(sender, e);

			// Only a change to ChannelFilters can change which channels this style has.
			if (e.PropertyName != "ChannelFilters")
				return;

			var channelFilter = GetFilter();
			StyleFilter = channelFilter;
			if (channelFilter != null)
				InitList(channelFilter.Channels);
		}

		private void RestoreBundleParams(Bundle bundle)
		{
			if (bundle == null)
				return;

			// Defaults to "Channels" when the bundle has no title.
			Title = bundle.GetString(TitleKey, "Channels");
			if (bundle.ContainsKey(StyleKeyKey))
				StyleKey = bundle.GetString(StyleKeyKey);
		}

		private void InitList(List<IxsaZoAPI.Channel> channels)
		{
			// Missing channels hide the list and show the loading layout instead.
			if (channels == null)
			{
				ChannelListView.Visibility = ViewStates.Gone;
				loadingRelativeLayout.Visibility = ViewStates.Visible;
				return;
			}

			loadingRelativeLayout.Visibility = ViewStates.Gone;
			ChannelListView.Visibility = ViewStates.Visible;

			PopulateList(channels, null, true);
		}

		private IxsaZoAPI.ChannelFilter GetFilter()
		{
			// Null means the filters are not loaded yet; the ChannelFilters property change will
			// call this again.
			if (ViewModel.ChannelFilters == null)
			{
				logger.Info("GetChannels: Channel filters not loaded yet.");
				return null;
			}
			var channelFilter = ViewModel.ChannelFilters.Find(filter => filter.Key.Equals(StyleKey));
			if (channelFilter != null)
				return channelFilter;
			logger.Warn("GetChannels: Couldn't find channel filter for key {0}", StyleKey);
			return null;
		}
	}
}
