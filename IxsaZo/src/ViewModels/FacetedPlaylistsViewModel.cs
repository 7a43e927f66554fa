/*
 * Two playlist view models live here. FacetedPlaylistsViewModel pages through playlists fetched
 * from the API by a fixed ordering and an optional tag. It keeps the pages in an endless scrolling
 * list that can grow at either end, and reads the tags offered for filtering from the response
 * metadata. Loads run on the thread pool, share one cancellation source so a reset can abandon the
 * request in flight, and only the newest request clears Loading. FollowedPlaylistsViewModel
 * mirrors the application's followed-playlists model, rebuilding its list when that model reports
 * updates or the ordering changes, and forwards the model's Loading changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.ViewModels
{
    public class FacetedPlaylistsViewModel : BasePlaylistsViewModel, IDataLoader<Playlist>
    {
        /// <summary>
        /// Page size sent with every request; the failure log also reports it.
        /// </summary>
        private const int PlaylistsPerPage = 25;

        private readonly Logger logger = LogManager.GetLogger("FacetedPlaylistsViewModel");
        private readonly ResultOrdering order;

        /// <summary>
        /// Holds every loaded page and decides which page numbers come next or before; it is
        /// disposed and nulled in Dispose.
        /// </summary>
        private EndlessScrollingList<Playlist> playlistsEsl;

        private bool loading;
        private bool loadingPrepend;
        private Tag filterTag;
        private List<Tag> availableTags;
        private bool disposed;

        /// <summary>
        /// Always the source of the latest request. A reset cancels it, and the finally block
        /// compares against it to decide whether a finished request still owns the Loading flag.
        /// </summary>
        private CancellationTokenSource lifecycleCts = new CancellationTokenSource();

        public FacetedPlaylistsViewModel(IxsaZoApplication app, ResultOrdering order, Tag filterTag = null,
            int startPage = 1)
            : base(app)
        {
            this.order = order;
            this.filterTag = filterTag;

            playlistsEsl = new EndlessScrollingList<Playlist>(startPage);

            // The first page is fetched in the background and not awaited; LoadPlaylistsPage
            // catches its own failures.
            Task.Run(async () => await LoadPlaylistsPage(true));
        }

        public event EventHandler<DataLoadEventArgs> DataFinishedLoading;
        public event EventHandler<DataLoadEventArgs> DataStartedLoading;

        public override bool Loading
        {
            get { return loading; }
            protected set
            {
                if (loading == value)
                {
                    return;
                }

                loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public bool IsLoadingDataToPrepend
        {
            get { return loadingPrepend; }
            private set
            {
                if (loadingPrepend == value)
                {
                    return;
                }

                loadingPrepend = value;
                OnPropertyChanged(nameof(IsLoadingDataToPrepend));
            }
        }

        public int ItemCount
        {
            // Reports 0 while the scrolling list has no data yet.
            get { return playlistsEsl.Data?.Count ?? 0; }
        }

        public Tag FilterTag
        {
            get { return filterTag; }
            set
            {
                // Tags are compared by name, so a different instance with the same name causes no
                // reload; null to null also returns early.
                if (filterTag?.Name == value?.Name)
                {
                    return;
                }

                filterTag = value;

                // The field is assigned first so the reload queries the new tag, and the load
                // starts again from the first page.
                Task.Run(async () => await LoadPlaylistsPage(true));

                OnPropertyChanged(nameof(FilterTag));
            }
        }

        public List<Tag> AvailableTags
        {
            get { return availableTags; }
            private set
            {
                if (availableTags == value)
                {
                    return;
                }

                availableTags = value;
                OnPropertyChanged(nameof(AvailableTags));
            }
        }

        public override List<Playlist> Playlists
        {
            get { return playlistsEsl.Data; }
            // Ignored; the list always comes from the scrolling list.
            protected set { }
        }

        public bool HasNextPage
        {
            // False asks about the following page rather than the preceding one.
            get { return playlistsEsl.HasAnotherPage(false); }
        }

        public int GetIndexOnPageOf(Playlist item)
        {
            return playlistsEsl.GetIndexOnPageOf(item);
        }

        public int GetPageOf(Playlist item)
        {
            return playlistsEsl.GetPageOf(item);
        }

        /// <summary>
        /// Fetches one page after or before the loaded ones, or starts over when reset is set, and
        /// raises start and finish events around the fetch.
        /// </summary>
        public async Task LoadPlaylistsPage(bool reset = false, bool previous = false)
        {
            if (reset)
            {
                // Clearing and cancelling happen before the Loading check below, so an older
                // request is abandoned even though a load is running.
                playlistsEsl.Reset();
                lifecycleCts?.Cancel();

                OnPropertyChanged(nameof(Playlists));
            }

            if (!playlistsEsl.HasAnotherPage(previous))
            {
                logger.Warn($"{nameof(LoadPlaylistsPage)}(reset: {reset}, previous: {previous}):" +
                            $" No {(previous ? "previous" : "next")} page to load, aborting.");
                return;
            }

            // A reset that arrives mid-load cancels the request in flight and fetches the first
            // page itself; other loads wait for the current one to finish.
            if (Loading && !reset)
            {
                return;
            }

            // Set before the start event so listeners can read which end is being filled.
            IsLoadingDataToPrepend = previous;
            Loading = true;

            DataStartedLoading?.Invoke(this, new DataLoadEventArgs(previous));

            // Falls back to page 1 when the scrolling list reports no page number in that
            // direction.
            var page = previous
                ? playlistsEsl.PreviousPage ?? 1
                : playlistsEsl.NextPage ?? 1;

            // Retries the API call under the default policy. The same token reaches each attempt,
            // so a cancel stops retries as well.
            async Task<PaginatedResponse<Playlist, List<SearchFacet>>> GetPlaylists(CancellationToken token)
            {
                var result = await DefaultRetryPolicy.ExecuteAsync(async () =>
                    await Api.GetPlaylists(order, filterTag, page, PlaylistsPerPage, token));

                return result;
            }

            // Any previous source is either cancelled by a reset or belongs to a finished load,
            // because a non-reset load returns above while Loading is set.
            lifecycleCts?.Dispose();
            var requestCts = new CancellationTokenSource();
            lifecycleCts = requestCts;
            var requestToken = requestCts.Token;

            try
            {
                var response = await BackgroundableOperation.Perform(GetPlaylists, requestToken);
                // If a reset cancelled this request while it was awaited, the response is thrown
                // away here instead of being merged into the fresh list.
                requestToken.ThrowIfCancellationRequested();
                logger.Info("Retrieved {0} playlists. Ordered by {1}, filtering by tag: {2}. Page: {3} of {4}",
                    response.Data.Count, order, filterTag?.Name ?? "[None]", response.CurrentPage, response.TotalPages);

                // Filter tags are taken on the first load and after each reset; later pages keep
                // the existing list.
                if (AvailableTags == null || reset)
                {
                    AvailableTags = response.Metadata?.Select(Tag.FromSearchFacet).ToList();
                    logger.Info("...also retrieved {0} available tags to filter by.",
                        AvailableTags?.Count.ToString() ?? "[null]");
                }

                // A previous-page load is placed before the loaded data, and any other load after
                // it.
                if (previous)
                {
                    playlistsEsl.PrependPage(response);
                }
                else
                {
                    playlistsEsl.AppendPage(response);
                }

                OnPropertyChanged(nameof(Playlists));

                // The event carries the direction, the number of items received and the page
                // number the server returned.
                DataFinishedLoading?.Invoke(this, new DataLoadEventArgs(previous, response.Data.Count, response.CurrentPage));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // A failure is only logged; no finish event is raised, so listeners see a start
                // without a finish.
                var failureMessage = $"Exception while loading playlists. Order: {order}, " +
                                     $"Tag: {filterTag?.Name ?? "[None]"}, " +
                                     $"Page: {page}, PerPage: {PlaylistsPerPage}";
                logger.ErrorException(failureMessage, exception);
            }
            finally
            {
                // Runs on failure and cancellation too, so a failed page never blocks later loads;
                // a request replaced by a newer one leaves the flag to that request.
                // The prepend flag is left as it was until the next load sets it.
                if (lifecycleCts == requestCts)
                {
                    Loading = false;
                }
            }
        }

        /// <summary>
        /// Repeated calls return at once. Disposing cancels any request still running before its
        /// source is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            if (disposing)
            {
                playlistsEsl.Dispose();
                playlistsEsl = null;

                lifecycleCts.Cancel();
                lifecycleCts.Dispose();
                lifecycleCts = null;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Shows the playlists the user follows, ordered by follow date or name, taken from the model
    /// the application shares.
    /// </summary>
    public class FollowedPlaylistsViewModel : BasePlaylistsViewModel
    {
        private readonly FollowedItemsModel<Playlist> followedModel;

        private ResultOrdering resultOrder;

        private List<Playlist> playlists;
        private bool disposed;

        public FollowedPlaylistsViewModel(IxsaZoApplication app, ResultOrdering resultOrder = ResultOrdering.FollowDate)
            : base(app)
        {
            // The model belongs to the application, so only the event handlers are removed on
            // dispose, never the model itself.
            followedModel = app.FollowedPlaylistsModel;
            this.resultOrder = resultOrder;

            followedModel.FollowedItemsUpdate += FollowedModelOnFollowedItemsUpdate;
            followedModel.PropertyChanged += FollowedModelOnPropertyChanged;

            // An initial fetch is made only when the model is not already loading.
            if (!followedModel.Loading)
            {
                RefreshFollowedPlaylists();
            }
        }

        public ResultOrdering ResultOrder
        {
            get { return resultOrder; }
            set
            {
                // Orderings other than the two follow orderings become FollowDate before the
                // comparison, so setting one of them while FollowDate is active does nothing.
                var target = SanitizeOrder(value);
                if (resultOrder == target)
                {
                    return;
                }

                resultOrder = target;
                // Reorders the items the model already holds without fetching again.
                Task.Run(async () => await UpdatePlaylists());

                OnPropertyChanged(nameof(ResultOrder));
            }
        }

        public override List<Playlist> Playlists
        {
            get { return playlists; }
            protected set
            {
                // List does not override Equals, so this is a reference check; any new list
                // instance replaces the old one and raises a notification.
                if (Equals(value, playlists))
                {
                    return;
                }

                playlists = value;
                OnPropertyChanged(nameof(Playlists));
            }
        }

        public override bool Loading
        {
            get { return followedModel.Loading; }
            // Ignored; the value always comes from the model and changes reach listeners through
            // FollowedModelOnPropertyChanged.
            protected set { }
        }

        public bool IsListAvailable
        {
            // True while loading, so a list that is still being fetched counts as available.
            get { return (Playlists?.HasItems() ?? false) || Loading; }
        }

        public void RefreshFollowedPlaylists()
        {
            // Unlike a reorder, this asks the model to fetch followed items again.
            Task.Run(async () => await UpdatePlaylists(true));
        }

        public void UnfollowPlaylistWithIndex(int index)
        {
            // Out-of-range indexes, including negative ones, are ignored.
            if (index >= Playlists.Count || index < 0)
            {
                return;
            }

            var playlist = Playlists[index];
            // The item is removed from the shown list at once; no change notification is raised
            // for this removal, and the refetch after the unfollow replaces the list.
            Playlists.RemoveAt(index);

            Task.Run(async () =>
            {
                await followedModel.Unfollow(playlist);
                await UpdatePlaylists(true);
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            if (disposing)
            {
                // Clears the list before dropping the field, so any holder of the same list
                // instance also sees it empty.
                playlists?.Clear();
                playlists = null;

                followedModel.FollowedItemsUpdate -= FollowedModelOnFollowedItemsUpdate;
                followedModel.PropertyChanged -= FollowedModelOnPropertyChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// FollowDate and FollowName pass through; any other value, such as an API ordering, maps
        /// to FollowDate.
        /// </summary>
        private static ResultOrdering SanitizeOrder(ResultOrdering input)
        {
            switch (input)
            {
                case ResultOrdering.FollowDate:
                case ResultOrdering.FollowName:
                    return input;

                default:
                    return ResultOrdering.FollowDate;
            }
        }

        private void FollowedModelOnFollowedItemsUpdate(object sender, EventArgs e)
        {
            // The model signalled new items, so the list is rebuilt from its cached items without
            // fetching.
            Task.Run(async () => await UpdatePlaylists());
        }

        private async Task UpdatePlaylists(bool refresh = false)
        {
            if (refresh)
            {
                // Refresh waits for a fresh fetch from the model; otherwise the cached items are
                // sorted synchronously.
                Playlists = await followedModel.FetchFollowedItemsOrderedBy(resultOrder);
            }
            else
            {
                Playlists = followedModel.FollowedItemsOrderedBy(resultOrder);
            }
        }

        private void FollowedModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only the model's Loading change is forwarded, because this Loading reads
                // straight through to it.
                case nameof(followedModel.Loading):
                    OnPropertyChanged(nameof(Loading));
                    break;
            }
        }
    }
}
