/*
 * Runs the searches of the search screen and keeps its result lists, totals and player state.
 * Every query or filter change goes through StartSearch, which cancels the previous search's token
 * and either publishes what is already known or starts Load. Load fetches either the overview or
 * one page of the filtered kind, and both publish into the same four lists, so the screen reads
 * the same properties in both modes. Every search token is linked to a lifetime token source, so
 * Dispose stops them all. The player's changes are mirrored into ResumableTrack and PlayingTrack
 * so result rows can show their play state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The search screen. With the All filter it shows the overview search: a few results of each
    /// kind and their totals. With any other filter it pages through the results of that kind.
    /// Result kinds the network does not offer (shows, on-demand tracks, playlists) stay empty.
    /// </summary>
    public sealed class SearchViewModel : IDataLoader<object>, INotifyPropertyChanged, IDisposable
    {
        public enum ResultType
        {
            All,
            Channels,
            Playlists,
            Tracks,
            Shows
        }

        /// <summary>
        /// Shorter queries are not searched; the screen shows its info panel for them.
        /// </summary>
        private const int MinimumQueryLength = 3;
        private const int ItemsPerPage = 25;
        /// <summary>
        /// Wait used by SetQuery while typing; a query changed again within it cancels the waiting
        /// search.
        /// </summary>
        private static readonly TimeSpan PublishingDelay = TimeSpan.FromMilliseconds(500);

        private readonly Logger logger = LogManager.GetLogger(nameof(SearchViewModel));
        private readonly IxsaZoApplication app;
        private readonly AudioPlayer audioPlayer;
        /// <summary>
        /// When a flag is off, that kind's overview results and total are replaced by an empty list
        /// and 0.
        /// </summary>
        private readonly bool showsEnabled;
        private readonly bool onDemandEnabled;
        private readonly bool playlistsEnabled;
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();

        /// <summary>
        /// Replaced on every StartSearch; its token cancels both the delay and the requests of the
        /// search it belongs to, including pages loaded through LoadMore.
        /// </summary>
        private CancellationTokenSource searchCts;
        private ResultType filter;
        /// <summary>
        /// Used only by the first load of a filtered list and set to 1 once a page arrives, so
        /// later filter changes start at page 1.
        /// </summary>
        private int startPage;
        private EndlessScrollingList<object> pages;
        /// <summary>
        /// The last overview and the query it was fetched for; together they let StartSearch show
        /// the overview again without a request.
        /// </summary>
        private SearchOverviewResultSet overview;
        private string overviewQuery;
        private List<Channel> channels = new List<Channel>();
        private List<Playlist> playlists = new List<Playlist>();
        private List<Track> tracks = new List<Track>();
        private List<Show> shows = new List<Show>();
        private int totalChannels;
        private int totalPlaylists;
        private int totalTracks;
        private int totalShows;
        private bool loading;
        private Track resumableTrack;
        private Track playingTrack;

        /// <param name="page">The first page to load of a filtered list, so that a restored screen
        /// shows where it was.</param>
        public SearchViewModel(IxsaZoApplication app, string query, ResultType filter, int page,
            bool showsEnabled, bool onDemandEnabled, bool playlistsEnabled)
        {
            this.app = app;
            audioPlayer = app.AudioPlayer;
            this.filter = filter;
            // With All there is no paging, so the page is ignored; otherwise e.g. page 0 or -2
            // becomes 1.
            startPage = filter == ResultType.All ? 1 : Math.Max(page, 1);
            this.showsEnabled = showsEnabled;
            this.onDemandEnabled = onDemandEnabled;
            this.playlistsEnabled = playlistsEnabled;
            // Trimmed here and in SetQuery alike, so " abc " and "abc" count as the same query.
            Query = query?.Trim() ?? string.Empty;

            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            // Reads the player's state once, since the handler above only reacts to later changes.
            UpdatePlayerTracks();

            StartSearch(TimeSpan.Zero);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataLoadEventArgs> DataFinishedLoading;
        public event EventHandler<DataLoadEventArgs> DataStartedLoading;

        [NotNull]
        public string Query { get; private set; }

        /// <summary>
        /// Changing it shows the overview, or the first page of the chosen kind, for the query.
        /// </summary>
        public ResultType Filter
        {
            get => filter;
            set
            {
                if (filter == value) return;
                filter = value;
                OnPropertyChanged();
                // The old pages belong to the previous kind; clearing them stops LoadMore until
                // the new first page arrives.
                pages = null;
                if (value != ResultType.All)
                {
                    // Empties the list of the new kind at once while keeping its known total, so
                    // stale items of that kind are not shown during the load; e.g. moving from All
                    // to Tracks keeps TotalTracks from the overview.
                    PublishResults(value, new List<object>(), TotalOf(value));
                }
                StartSearch(TimeSpan.Zero);
            }
        }

        public List<Channel> Channels
        {
            get => channels;
            // Unlike the totals, the lists have no equality check: every assignment is announced.
            private set { channels = value; OnPropertyChanged(); }
        }

        public List<Playlist> Playlists
        {
            get => playlists;
            private set { playlists = value; OnPropertyChanged(); }
        }

        public List<Track> Tracks
        {
            get => tracks;
            private set { tracks = value; OnPropertyChanged(); }
        }

        public List<Show> Shows
        {
            get => shows;
            private set { shows = value; OnPropertyChanged(); }
        }

        public int TotalChannels
        {
            get => totalChannels;
            private set => SetTotal(ref totalChannels, value);
        }

        public int TotalPlaylists
        {
            get => totalPlaylists;
            private set => SetTotal(ref totalPlaylists, value);
        }

        public int TotalTracks
        {
            get => totalTracks;
            private set => SetTotal(ref totalTracks, value);
        }

        public int TotalShows
        {
            get => totalShows;
            private set => SetTotal(ref totalShows, value);
        }

        /// <summary>
        /// Whether the filter shows anything; changes are announced after every search, so that
        /// the screen can word its notice for the new query.
        /// </summary>
        public bool HasResults => filter == ResultType.All
            ? Channels.Count + Playlists.Count + Tracks.Count + Shows.Count > 0
            : ItemCount > 0;

        public bool Loading
        {
            get => loading;
            private set
            {
                if (loading == value) return;
                loading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tells the screen, while a page loads, whether it will be placed before the loaded items;
        /// it is not announced.
        /// </summary>
        public bool IsLoadingDataToPrepend { get; private set; }

        /// <summary>
        /// The loaded items of the filtered list; 0 with the All filter.
        /// </summary>
        public int ItemCount => pages?.ItemCount ?? 0;

        /// <summary>
        /// The on-demand track in the player, playing or not.
        /// </summary>
        public Track ResumableTrack
        {
            get => resumableTrack;
            private set
            {
                if (Equals(value, resumableTrack)) return;
                resumableTrack = value;
                OnPropertyChanged();
            }
        }

        public Track PlayingTrack
        {
            get => playingTrack;
            private set
            {
                if (Equals(value, playingTrack)) return;
                playingTrack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With deferPublishing, the search waits until the query has stayed the same for a
        /// moment, so that typing does not search every letter.
        /// </summary>
        public void SetQuery(string query, bool deferPublishing)
        {
            // After Dispose the lifetime source is cancelled and no new search may start.
            if (lifecycleCts.IsCancellationRequested) return;
            query = query?.Trim() ?? string.Empty;
            // Compared after trimming, so typing a trailing space starts no search.
            if (query == Query) return;
            Query = query;
            OnPropertyChanged(nameof(Query));
            StartSearch(deferPublishing ? PublishingDelay : TimeSpan.Zero);
        }

        /// <summary>
        /// Loads the page before or after the loaded ones of the filtered list.
        /// </summary>
        public void LoadMore(bool previous)
        {
            // Only one load runs at a time, the overview has no pages, and the list is asked
            // whether a page remains on that side.
            if (Loading || filter == ResultType.All || pages == null || !pages.HasAnotherPage(previous)) return;
            // The current search's token is used, so a new query cancels the page load too; reset
            // is false so the page joins the loaded ones.
            Load(searchCts.Token, TimeSpan.Zero, false, previous);
        }

        /// <summary>
        /// With no pages, an item counts as being on page 1 at index 0.
        /// </summary>
        public int GetPageOf(object item) => pages?.GetPageOf(item) ?? 1;

        public int GetIndexOnPageOf(object item) => pages?.GetIndexOnPageOf(item) ?? 0;

        /// <summary>
        /// Buffering counts as playing.
        /// </summary>
        public bool IsPlaying(Track track) => IsInPlayer(track) && (audioPlayer.IsPlaying || audioPlayer.IsBuffering);

        /// <summary>
        /// Resumes the track when it is in the player, otherwise starts it; false when nothing
        /// starts: no member signed in, not playable on demand, or already playing.
        /// </summary>
        public bool PlayOnDemandTrack(Track track)
        {
            // IsPlaying covers buffering, so a track that is still buffering is not started again
            // and false is returned.
            if (track == null || app.MemberSession == null || !track.CanPlayOnDemand() || IsPlaying(track))
            {
                logger.Warn("Not playing track {0}.", track?.Id.ToString() ?? "[null]");
                return false;
            }

            // A track already in the player is resumed rather than started over.
            if (IsInPlayer(track))
            {
                audioPlayer.Play();
            }
            else
            {
                audioPlayer.PlayTrack(track.Id, null);
            }
            return true;
        }

        public void PauseOnDemandTrack(Track track)
        {
            if (IsPlaying(track))
            {
                // Stopping serves as the pause; ResumableTrack stays set as long as the player's
                // context is not None.
                audioPlayer.Stop();
            }
        }

        /// <summary>
        /// Next and previous in the player then move through the playlists found.
        /// </summary>
        public void Play(Playlist playlist)
        {
            if (playlist == null || app.MemberSession == null) return;

            // The context is the list shown now, e.g. the overview's few playlists or the loaded
            // pages of the Playlists filter.
            audioPlayer.PlaylistsContext = Playlists;
            // Started on a pool thread, so the caller does not wait for playback to begin.
            Task.Run(() => audioPlayer.PlayPlaylist(playlist));
        }

        public void Dispose()
        {
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            // Both sources are cancelled before disposal, so a Load still awaiting ends through
            // its cancellation catch and publishes nothing.
            searchCts?.Cancel();
            searchCts?.Dispose();
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// Cancels the search under way and starts the one for the query and filter. The overview
        /// of the query is kept, so that going back to All shows it again without a request.
        /// </summary>
        private void StartSearch(TimeSpan delay)
        {
            // The old source is cancelled before being disposed so a Load holding its token stops;
            // the new one is linked to lifecycleCts so Dispose cancels it too.
            searchCts?.Cancel();
            searchCts?.Dispose();
            searchCts = CancellationTokenSource.CreateLinkedTokenSource(lifecycleCts.Token);

            // e.g. the query "ab" publishes empty lists; "abc" with All after an earlier overview
            // for "abc" publishes that overview again without a request.
            if (Query.Length < MinimumQueryLength || (filter == ResultType.All && overviewQuery == Query))
            {
                pages = null;
                PublishOverview(Query.Length < MinimumQueryLength ? null : overview);
                Loading = false;
                // Announced here because this path skips Load, which otherwise announces
                // HasResults.
                OnPropertyChanged(nameof(HasResults));
                return;
            }

            Load(searchCts.Token, delay, true, false);
        }

        /// <summary>
        /// A search that a newer one cancels ends silently; the newer one reports the loading.
        /// </summary>
        private async void Load(CancellationToken token, TimeSpan delay, bool reset, bool previous)
        {
            // Query and filter are copied first, since either may change while the requests are
            // awaited.
            var query = Query;
            var type = filter;
            var paged = type != ResultType.All;
            var page = 0;
            var itemCount = 0;

            Loading = true;
            IsLoadingDataToPrepend = previous;
            if (paged) DataStartedLoading?.Invoke(this, new DataLoadEventArgs(previous));

            try
            {
                // The delay runs on the search's token, so a newer keystroke cancels it before any
                // request is sent.
                await Task.Delay(delay, token);
                if (!paged)
                {
                    var result = await BackgroundableOperation.Perform(t =>
                        InteractiveRetryPolicy.ExecuteAsync(() => app.Api.SearchOverview(query, t)), token);
                    // Checked again after the await, so a result that arrives just after
                    // cancellation is dropped instead of overwriting newer results.
                    token.ThrowIfCancellationRequested();
                    overview = result;
                    overviewQuery = query;
                    PublishOverview(result);
                }
                else
                {
                    // A reset starts a new list at startPage, e.g. page 4 for a restored screen;
                    // otherwise the loaded pages continue, and when the list names no page on that
                    // side, page 1 is fetched.
                    var list = reset ? new EndlessScrollingList<object>(startPage) : pages;
                    page = (previous ? list.PreviousPage : list.NextPage) ?? 1;
                    var response = await SearchPage(type, query, page, token);
                    token.ThrowIfCancellationRequested();
                    if (previous) list.PrependPage(response);
                    else list.AppendPage(response);
                    pages = list;
                    startPage = 1;
                    // Reported with the page in DataFinishedLoading; it stays 0 when the load
                    // fails.
                    itemCount = response.Data.Count;
                    // Publishes every loaded item, not only the new page, together with the
                    // service's total.
                    PublishResults(type, list.Data, response.TotalRecords);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled search returns without clearing Loading or raising
                // DataFinishedLoading; the search that replaced it does that.
                return;
            }
            catch (Exception e)
            {
                // A failure is only logged; Loading still goes false and the screen gets
                // DataFinishedLoading with 0 items.
                logger.ErrorException($"Search failed ({type}, page {page}).", e);
            }

            Loading = false;
            if (paged) DataFinishedLoading?.Invoke(this, new DataLoadEventArgs(previous, itemCount, page));
            OnPropertyChanged(nameof(HasResults));
        }

        private Task<PaginatedResponse<object>> SearchPage(ResultType type, string query, int page, CancellationToken token)
        {
            switch (type)
            {
                case ResultType.Channels: return SearchPage<Channel>(query, page, token);
                case ResultType.Playlists: return SearchPage<Playlist>(query, page, token);
                case ResultType.Shows: return SearchPage<Show>(query, page, token);
                // Load never pages with All, so only Tracks reaches this in practice.
                default: return SearchPage<Track>(query, page, token);
            }
        }

        private async Task<PaginatedResponse<object>> SearchPage<T>(string query, int page, CancellationToken token)
            where T : ISearchable, new()
        {
            var response = await BackgroundableOperation.Perform(t =>
                InteractiveRetryPolicy.ExecuteAsync(() => app.Api.Search<T>(query, page, ItemsPerPage, t)), token);
            // Missing data becomes an empty page, and items are cast to object so one paging list
            // serves every kind.
            return new PaginatedResponse<object>(response, (response.Data ?? new List<T>()).Cast<object>().ToList());
        }

        /// <summary>
        /// Null clears every list.
        /// </summary>
        private void PublishOverview(SearchOverviewResultSet result)
        {
            Channels = ResultsOf(result?.ChannelResultSet, true);
            TotalChannels = TotalOf(result?.ChannelResultSet, true);
            Playlists = ResultsOf(result?.PlaylistResultSet, playlistsEnabled);
            TotalPlaylists = TotalOf(result?.PlaylistResultSet, playlistsEnabled);
            Shows = ResultsOf(result?.ShowResultSet, showsEnabled);
            TotalShows = TotalOf(result?.ShowResultSet, showsEnabled);
            Tracks = ResultsOf(result?.TrackResultSet, onDemandEnabled);
            TotalTracks = TotalOf(result?.TrackResultSet, onDemandEnabled);
        }

        /// <summary>
        /// A disabled kind yields an empty list even when the service returned results for it.
        /// </summary>
        private static List<T> ResultsOf<T>(SearchResultSet<T> set, bool enabled) =>
            enabled && set?.Results != null ? set.Results : new List<T>();

        private static int TotalOf<T>(SearchResultSet<T> set, bool enabled) => enabled ? set?.Total ?? 0 : 0;

        private void PublishResults(ResultType type, List<object> items, int total)
        {
            switch (type)
            {
                case ResultType.Channels:
                    // OfType keeps only items of this kind, so a list holding other items leaves
                    // this kind empty rather than throwing.
                    Channels = items.OfType<Channel>().ToList();
                    TotalChannels = total;
                    break;
                case ResultType.Playlists:
                    Playlists = items.OfType<Playlist>().ToList();
                    TotalPlaylists = total;
                    break;
                case ResultType.Tracks:
                    Tracks = items.OfType<Track>().ToList();
                    TotalTracks = total;
                    break;
                case ResultType.Shows:
                    Shows = items.OfType<Show>().ToList();
                    TotalShows = total;
                    break;
            }
        }

        /// <summary>
        /// Reads the last published total of a kind; All has none and gives 0.
        /// </summary>
        private int TotalOf(ResultType type)
        {
            switch (type)
            {
                case ResultType.Channels: return TotalChannels;
                case ResultType.Playlists: return TotalPlaylists;
                case ResultType.Tracks: return TotalTracks;
                case ResultType.Shows: return TotalShows;
                default: return 0;
            }
        }

        /// <summary>
        /// Announced only on change, under the name of the setter that called it.
        /// </summary>
        private void SetTotal(ref int field, int value, [CallerMemberName] string propertyName = null)
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// A context of None means the player holds nothing to resume.
        /// </summary>
        private bool IsInPlayer(Track track) =>
            track != null && track.Id == audioPlayer.Track?.Id && audioPlayer.Context != BaseAudioPlayer.PlayerContext.None;

        /// <summary>
        /// Only state, track and context changes can change ResumableTrack and PlayingTrack.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudioPlayer.State):
                case nameof(AudioPlayer.Track):
                case nameof(AudioPlayer.Context):
                    UpdatePlayerTracks();
                    break;
            }
        }

        private void UpdatePlayerTracks()
        {
            if (audioPlayer.Context == BaseAudioPlayer.PlayerContext.None)
            {
                ResumableTrack = null;
                PlayingTrack = null;
                return;
            }

            ResumableTrack = audioPlayer.Track;
            // Unlike IsPlaying, buffering counts here as not playing; e.g. a paused track is the
            // ResumableTrack while PlayingTrack is null.
            PlayingTrack = audioPlayer.State == BaseAudioPlayer.PlayerState.Playing ? audioPlayer.Track : null;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
