/*
 * Shows a list of channel styles (ChannelFilter items) and opens the route for a style when one of
 * its rows is tapped. A StylesViewModel built in OnCreate supplies the filters. OnCreateView
 * subscribes to the view model's PropertyChanged and builds the adapter at once if filters are
 * already there; otherwise the PropertyChanged handler builds it when ChannelFilters changes to a
 * non-empty list. The nested StyleListAdapter turns row taps into a StyleClicked event that the
 * fragment handles. The list's scroll position is read from saved state or fragment arguments and
 * applied in OnResume.
 */
namespace IxsaZo.Android.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Widget;

    using IxsaZo.Android.Activities;
    using IxsaZo.Api;
    using IxsaZo.Logging;
    using IxsaZo.Support;
    using IxsaZo.Android.Support;
    using IxsaZo.ViewModels;

    using static IxsaZo.Api.IxsaZoAPI;

    using Activity = global::Android.App.Activity;

    public class StylesListFragment : ContentFragment
    {
        /// <summary>
        /// Bundle keys for the list's scroll position, read back in OnCreateView.
        /// </summary>
        private const string CachedStyleListIndexKey = "StylesListFragment.CachedStyleListIndex";
        private const string CachedStyleListTopKey = "StylesListFragment.CachedStyleListTop";
        
        private readonly Logger logger = LogManager.GetLogger(nameof(StylesListFragment));

        private ListView styleListView;

        /// <summary>
        /// Adapter position of the first visible row, and the pixel offset of that row's top,
        /// passed to SetSelectionFromTop in OnResume; both stay 0, the top of the list, unless a
        /// bundle supplies them.
        /// </summary>
        private int cachedStyleListIndex;
        private int cachedStyleListTop;

        /// <summary>
        /// Default constructor uses the Styles layout and the key "style".
        /// </summary>
        public StylesListFragment()
            : this(Resource.Layout.Styles, "style")
        {
        }

        public StylesListFragment(int layoutId, string key)
            : base(layoutId, key)
        {
        }

        private StylesViewModel ViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model is created here, before any view exists, so that OnCreateView can
            // subscribe to it.
            this.ViewModel = new StylesViewModel(null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call runs first; FindViewById and RootView below are inherited from the
            // base class.
            base.OnCreateView(inflater, container, savedInstanceState);

            this.styleListView = this.FindViewById<ListView>(Resource.Id.styleListView);
            var loadingProgressBar = this.FindViewById<ProgressBar>(Resource.Id.stylesLoadingProgressBar);
            // While the list has no adapter, or an empty one, ListView shows this progress bar in
            // place of rows, so it serves as the loading indicator until InitStylesLayout sets an
            // adapter.
            this.styleListView.EmptyView = loadingProgressBar;

            // Subscribed on every view creation and removed in OnDestroyView, so each live view
            // holds one subscription.
            this.ViewModel.PropertyChanged += this.ViewModelOnPropertyChanged;

            // init styles
            this.InitStylesLayout();
                
            // With neither bundle present, the cached position keeps its current values.
            if (savedInstanceState == null && this.Arguments == null)
            {
                return this.RootView;
            }

            // Saved state takes precedence over the arguments; GetInt falls back to the current
            // field, so a bundle without the index key leaves the index at 0.
            var args = savedInstanceState ?? this.Arguments;
            
            this.cachedStyleListIndex = args.GetInt(CachedStyleListIndexKey, this.cachedStyleListIndex);
            this.cachedStyleListTop = args.GetInt(CachedStyleListTopKey, this.cachedStyleListTop);

            return this.RootView;
        }
        
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Unsubscribing here pairs with the subscription in OnCreateView.
            this.ViewModel.PropertyChanged -= this.ViewModelOnPropertyChanged;
        }

        public override void OnResume()
        {
            // reposition styles list view to cached position
            this.styleListView.SetSelectionFromTop(this.cachedStyleListIndex, this.cachedStyleListTop);
            
            // The stored position is applied before base.OnResume runs.
            base.OnResume();
        }

        private void InitStylesLayout()
        {
            // The list view's id is replaced, so lookups by Resource.Id.styleListView no longer
            // find it after this call.
            this.styleListView.Id = Resource.Id.stylesLayout;
            this.styleListView.Visibility = ViewStates.Visible;

            // Null or empty filters leave no adapter, so the progress-bar empty view stays visible
            // until the property-change handler calls back here.
            if (this.ViewModel.ChannelFilters == null || this.ViewModel.ChannelFilters.Count == 0)
            {
                return;
            }

            // The adapter receives the view model's list object itself, and the click handler is
            // attached to each new adapter.
            this.styleListView.Adapter = new StyleListAdapter(this, this.ViewModel.ChannelFilters);
            ((StyleListAdapter) this.styleListView.Adapter).StyleClicked += this.StyleOnClicked;
        }

        private void StyleOnClicked(object sender, StyleListAdapter.StyleClickEventArgs e)
        {
            var style = e.Style;
            this.logger.Info("Style {0} tapped, navigating to StyleChannelListFragment.", style.Key);
            // Navigation goes through a route built from the style's name and key.
            Util.Go(Route.SpecificStyle(style.Name, style.Key));
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(this.ViewModel.ChannelFilters):
                    // A null or empty filter list is ignored and leaves the current rows as they
                    // are.
                    if ((this.ViewModel.ChannelFilters?.Count ?? 0) != 0)
                    {
                        var style = this.styleListView.Adapter as StyleListAdapter;

                        // If the adapter already shows an equal sequence (compared item by item
                        // with the default equality), no rebuild happens; otherwise, for example
                        // going from 3 filters to 4, InitStylesLayout replaces the adapter.
                        if (style?.Items != null && style.Items.Count > 0 &&
                            this.ViewModel.ChannelFilters.SequenceEqual(style.Items))
                        {
                            break;
                        }

                        this.InitStylesLayout();
                    }
                    break;
            }
        }

        #region View Adapters

        /// <summary>
        /// Binds each ChannelFilter to a row showing its name and channel count, and raises
        /// StyleClicked when a row is tapped.
        /// </summary>
        private class StyleListAdapter : ArrayAdapter<ChannelFilter>
        {
            private readonly StylesListFragment context;
            /// <summary>
            /// The same list passed to the base adapter is kept so that GetView and Items read the
            /// same entries.
            /// </summary>
            private readonly List<ChannelFilter> items;

            public StyleListAdapter(StylesListFragment context, List<ChannelFilter> items)
                : base(context.Activity, Resource.Layout.StylesListItem, items)
            {
                this.context = context;
                this.items = items;
            }

            public event EventHandler<StyleClickEventArgs> StyleClicked;

            /// <summary>
            /// Exposed so the fragment can compare the shown list against the view model's filters.
            /// </summary>
            public List<ChannelFilter> Items => this.items;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                ViewHolder holder = null;
                var view = convertView;
                var style = this.items[position];

                if (view != null)
                {
                    // A recycled view is reused only if its Tag holds a ViewHolder; otherwise a
                    // new row is inflated.
                    holder = view.Tag as ViewHolder;
                }

                if (holder == null)
                {
                    view = ((Activity) this.context.Activity).LayoutInflater.Inflate(Resource.Layout.StylesListItem, null);
                    holder = new ViewHolder
                    {
                        StyleNameTextView = view.FindViewById<TextView>(Resource.Id.styleName),
                        StyleChannelCountTextView = view.FindViewById<TextView>(Resource.Id.channelCount)
                    };
                    view.Tag = holder;
                }

                holder.StyleNameTextView.Text = style.Name;
                // The count is wrapped in parentheses, e.g. a style with 12 channels shows "(12)".
                holder.StyleChannelCountTextView.Text = "(" + style.Channels.Count + ")";

                // event handlers
                view.SetOnClickListener(new StyleClickListener(style, this));

                // A new listener is set on every bind because a recycled row may now show a
                // different style.
                return view;
            }

            private void OnStyleClicked(StyleClickEventArgs e)
            {
                // With no subscribers the tap is dropped.
                this.StyleClicked?.Invoke(this, e);
            }

            public class StyleClickEventArgs : EventArgs
            {
                public StyleClickEventArgs(ChannelFilter style)
                {
                    this.Style = style;
                }

                public ChannelFilter Style { get; }
            }

            /// <summary>
            /// Java-backed click listener that remembers the style bound to its row and forwards
            /// taps to the adapter.
            /// </summary>
            private class StyleClickListener : Java.Lang.Object, View.IOnClickListener
            {
                private readonly ChannelFilter style;
                private readonly StyleListAdapter adapter;

                public StyleClickListener(ChannelFilter style, StyleListAdapter adapter)
                {
                    this.style = style;
                    this.adapter = adapter;
                }

                public void OnClick(View v)
                {
                    this.adapter.OnStyleClicked(new StyleClickEventArgs(this.style));
                }
            }

            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in View.Tag and skip repeated
            /// FindViewById calls.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public TextView StyleNameTextView { get; set; }
                public TextView StyleChannelCountTextView { get; set; }
            }
#endregion
        }
    }
}
