/*
 * Shows one curator's profile header above a list of their playlists. OnCreate reads the curator
 * slug and builds the view model; OnCreateView inflates the layout, wires the playlist adapter and
 * the header, then loads the details on a background task. Every UI update is marshalled to the UI
 * thread and skipped once OnDestroyView has cleared the adapter. When the view model's Loading
 * turns false, the playlists are pushed into the adapter and the adapter is set on the list again.
 * OnDestroy disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Facebook.Imagepipeline.Common;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.UI;
using IxsaZo.Android.Support;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.ViewModels;
using Java.Text;


namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Implements the adapter's proxy interface so the adapter can ask whether a playlist is
    /// playing and whether to offer deletion.
    /// </summary>
    public class CuratorDetailFragment : ContentFragment, 
        PlaylistAdapter.IPlaylistInfoProxy
    {
        /// <summary>
        /// Bundle key used both for the constructor's Arguments and for the savedInstanceState
        /// lookup in OnCreate.
        /// </summary>
        private const string CuratorSlugKey = "CuratorDetailFragment.CuratorSlug";

        private CuratorDetailViewModel viewModel;

        private Views.AdvancedRecyclerView listView;

        private View headerView;

        private ProgressBar loadingProgressBar;

        private RecyclerView.LayoutManager layoutManager;

        private Views.FrescoProgressiveView avatarImageView;

        private TextView curatorNameLabel;

        private View staffIndicatorView;

        private TextView playlistCountLabel;

        private TextView playCountLabel;

        private View shareButton;

        private TextView descriptionLabel;

        private PlaylistAdapter adapter;

        private readonly Logger logger = LogManager.GetLogger(nameof(CuratorDetailFragment));

        [Annotations.UsedImplicitly]
        public CuratorDetailFragment() : base(Resource.Layout.CuratorDetailLayout, "curator-detail")
        {
        }

        /// <summary>
        /// The slug goes into Arguments, which Android keeps across fragment re-creation, rather
        /// than into a field.
        /// </summary>
        public CuratorDetailFragment(string curatorSlug) : base(Resource.Layout.CuratorDetailLayout, "curator-detail")
        {
            Arguments = new Bundle();
            Arguments.PutString(CuratorSlugKey, curatorSlug);
        }

        public CuratorDetailFragment(IntPtr a, JniHandleOwnership b) : base(a, b)
        {
        }

        /// <summary>
        /// Playlists on this screen never offer a delete action.
        /// </summary>
        public bool ShowDeleteAction => false;

        public bool IsPlaying(IxsaZoAPI.Playlist playlist)
        {
            return viewModel.IsPlaying(playlist);
        }

        #region Fragment lifecycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Resources.GetString(Resource.String.tuneInProgramsPlaylists);

            // Saved state is preferred; when it is null or lacks the key, the slug from Arguments
            // is used.
            var curatorSlug = savedInstanceState?.GetString(CuratorSlugKey) ??
                              Arguments.GetString(CuratorSlugKey);
            viewModel = new CuratorDetailViewModel(IxsaZoApplication.Instance, curatorSlug);

            OpenScreenEvent.LogEvent(PlaylistsScreens.CuratorDetails);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            viewModel?.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call inflates the layout and sets RootView, so it has to run before any
            // FindViewById below.
            base.OnCreateView(inflater, container, savedInstanceState);

            // Subscribed for the lifetime of the view and removed in OnDestroyView, so a
            // re-created view does not subscribe twice.
            viewModel.PropertyChanged += OnViewModelPropertyChanged;

            loadingProgressBar = FindViewById<ProgressBar>(Resource.Id.loading_progress_bar);
            listView = FindViewById<Views.AdvancedRecyclerView>(Resource.Id.list_view);

            // The adapter starts with an empty list, and its Items are then replaced with whatever
            // playlists the view model already holds.
            adapter = new PlaylistAdapter(Activity, this, new List<IxsaZoAPI.Playlist>())
            {
                HasFilter = false,
                ShowPremium = false,
                Items = viewModel.Playlists
            };
            adapter.ItemClick += AdapterOnItemClick;
            adapter.PlayPauseClick += AdapterOnPlayPauseClick;

            // Inflating the header also caches its child views in fields that ApplyCuratorDetails
            // later fills.
            headerView = OnCreateHeaderView(inflater);

            // Must follow adapter creation, because the grid branch reads the adapter for its span
            // lookup and sets IsGrid on it.
            InitLayoutManager();

            // The list stays hidden behind the progress bar until ApplyCuratorDetails swaps their
            // visibility.
            listView.Visibility = ViewStates.Gone;
            listView.SetAdapter(adapter);

#pragma warning disable 4014
            // The load runs on the thread pool and is not awaited, since the 4014 warning is
            // suppressed; ApplyCuratorDetails posts its work back to the UI thread itself.
            Task.Run(async () =>
            {
                await viewModel.LoadingOfCuratorDetails();

                ApplyCuratorDetails();
            });
#pragma warning restore 4014

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            adapter.ItemClick -= AdapterOnItemClick;
            adapter.PlayPauseClick -= AdapterOnPlayPauseClick;
            // Cleared so a later UI callback cannot act on the old adapter; the callbacks return
            // when they find it cleared.
            adapter = null;

            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        #endregion

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var propertyName = propertyChangedEventArgs.PropertyName;
            // Only the transition of Loading to false triggers a refresh; all other property
            // changes are ignored.
            if (propertyName == nameof(CuratorDetailViewModel.Loading) && !viewModel.Loading)
            {
                ApplyPlaylists();

                ApplyListViewAdapter();
            }
        }

        private void ApplyCuratorDetails()
        {
            // If the fragment is detached, Activity is null and nothing is applied.
            Activity?.RunOnUiThread(() =>
            {
                if (adapter == null)
                {
                    return;
                }

                Title = viewModel.Name;

                loadingProgressBar.Visibility = ViewStates.Gone;
                listView.Visibility = ViewStates.Visible;
                adapter.CustomHeaderView = headerView;

                // The artwork URI is requested at the avatar's pixel size; a null URI leaves the
                // image view untouched.
                var avatarUri = viewModel.GetCuratorArtworkUri(Resources.GetDimensionPixelSize(Resource.Dimension.curator_detail_avatar_size));
                if (avatarUri != null)
                {
                    ProgressiveImageDownloader.Instance.QueueImageLoading(avatarUri.AbsoluteUri, Priority.Medium, avatarImageView);
                }
                curatorNameLabel.Text = viewModel.Name;
                // An unknown staff flag (null) is treated as not staff.
                staffIndicatorView.Visibility = (viewModel.IsStaff ?? false) ? ViewStates.Visible : ViewStates.Gone;
                var playlistCount = viewModel.PlaylistCount;
                // The count is boxed into a Java object for NumberFormat; an unknown count leaves
                // the label empty.
                playlistCountLabel.Text = playlistCount.HasValue ? NumberFormat.Instance.Format((Java.Lang.Object)playlistCount.Value) : string.Empty;
                var playCount = viewModel.PlayCount;
                playCountLabel.Text = playCount.HasValue ? NumberFormat.Instance.Format((Java.Lang.Object)playCount.Value) : string.Empty;
                descriptionLabel.Text = viewModel.Bio;

                // Prepares the share intents, passing BuildShareObject so ShareHelper can build
                // the text for each network.
                ShareHelper.BuildShareIntents(BuildShareObject, Activity, "curator");
            });
        }

        private void ApplyPlaylists()
        {
            Activity?.RunOnUiThread(() =>
            {
                if (adapter == null)
                {
                    return;
                }

                // Runs on the UI thread, so the adapter's data changes on the same thread that
                // draws it.
                adapter.Items = viewModel.Playlists;
            });
        }

        private void ApplyListViewAdapter()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Sets the updated adapter on the list again so it rebinds from the new Items.
                listView.SetAdapter(adapter);
            });
        }

        private void InitLayoutManager()
        {
            // Only an AdvancedGridRecyclerView gets the two-column grid; any other list view gets
            // a vertical linear layout.
            var recyclerView = listView as Views.AdvancedGridRecyclerView;
            if (recyclerView != null)
            {
                // Width 0 means the view has not been laid out yet, so this method registers
                // itself to run again once layout happens.
                if (recyclerView.Width == 0)
                {
                    listView.ViewTreeGlobalLayoutCallback = InitLayoutManager;
                }

                var gridLayoutManager = new GridLayoutManager(Activity, spanCount: 2);
                // Span sizes for each position come from the adapter's own lookup rather than a
                // fixed 1.
                gridLayoutManager.SetSpanSizeLookup(new PlaylistAdapter.SpanSizeLookup(adapter));
                layoutManager = gridLayoutManager;

                adapter.IsGrid = true;

                int horizontalGridPadding = Resources.GetDimensionPixelOffset(Resource.Dimension.card_horizontal_padding);
                listView.AddItemDecoration(new PlaylistAdapter.GridDecoration(horizontalGridPadding));
            }
            else
            {
                layoutManager = new LinearLayoutManager(Activity);
            }

            listView.SetLayoutManager(layoutManager);
        }

        private View OnCreateHeaderView(LayoutInflater inflater)
        {
            // Inflated with no parent because the adapter places it as CustomHeaderView later.
            View view = inflater.Inflate(Resource.Layout.CuratorHeaderLayout, null, false);
            avatarImageView = view.FindViewById<Views.FrescoProgressiveView>(Resource.Id.curator_avatar_image_view);
            curatorNameLabel = view.FindViewById<TextView>(Resource.Id.curator_name_label);
            staffIndicatorView = view.FindViewById<View>(Resource.Id.staff_indicator_view);
            playlistCountLabel = view.FindViewById<TextView>(Resource.Id.playlist_count_label);
            playCountLabel = view.FindViewById<TextView>(Resource.Id.play_count_label);
            shareButton = view.FindViewById<View>(Resource.Id.share_button);
            descriptionLabel = view.FindViewById<TextView>(Resource.Id.description_label);

            // The click only starts the share activity; the intents it uses are built in
            // ApplyCuratorDetails.
            shareButton.Click += ShareButtonOnClick;

            return view;
        }

        private void AdapterOnItemClick(object sender, PlaylistAdapter.PlaylistClickEventArgs args)
        {
            Util.Go(Route.Playlist(args.Playlist.Id));
        }

        private void AdapterOnPlayPauseClick(object sender, PlaylistAdapter.PlaylistClickEventArgs args)
        {
            // Playback is requested through the view model by playlist id, then the tune-in event
            // is logged.
            viewModel.Play(args.Playlist.Id);

            TuneInEvent.LogEvent(TuneInOrigins.CuratorDetail, Items.Playlist);

            MainActivity.AutoExpandPlayer(false);
        }

        private void ShareButtonOnClick(object sender, System.EventArgs args)
        {
            ShareHelper.StartShareActivity();
        }

        /// <summary>
        /// Called by ShareHelper for each network. With target "facebook" only the URI is shared;
        /// with "twitter" the text is the Twitter message (name plus configured account), a space
        /// and the URI; any other target or null gives the share_msg text, a space and the URI. The
        /// second argument is the share_msg text in every case.
        /// </summary>
        private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
            var text = Resources.GetString(Resource.String.share_msg, viewModel.Name, networkName);
            var uri = viewModel.UriToShare.AbsoluteUri;

            string textToShare;
            switch (shareTarget)
            {
                case "facebook": // Facebook
                    textToShare = uri;
                    break;
                case "twitter": // Twitter
                    textToShare = Resources.GetString(Resource.String.share_msg_twitter, viewModel.Name, Config.Instance.TwitterName) + " " + uri;
                    break;
                default:
                    textToShare = $"{text} {uri}";
                    break;
            }

            return new ShareHelper.ShareObject(textToShare, text);
        }
    }
}
