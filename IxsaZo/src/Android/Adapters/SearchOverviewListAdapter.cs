/*
 * Builds a summary of search results in which channels, playlists, shows and tracks each get a
 * header row, up to maxSummaryResults item rows and, when the view model reports more results than
 * that cap, a "view all" footer row. GenerateViewTypes writes this layout into viewTypes. It runs
 * only from the NotifyDataSetChanged override, so Count stays zero until that is first called. The
 * indexer and GetView read viewTypes to decide what each position holds, and they map item rows
 * back into the view model's lists by offset. Clicking a footer raises ViewMoreClicked with that
 * footer's category.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.ViewModels;
using Java.Lang;
using Exception = System.Exception;
using Math = System.Math;
using Enum = System.Enum;
using Object = Java.Lang.Object;

namespace IxsaZo.Android.Adapters
{
    public class SearchOverviewListAdapter : BaseAdapter<object>
    {
        private readonly SearchViewHelper searchViewHelper;
        private readonly int maxSummaryResults;
        private readonly Context context;
        private readonly SearchViewModel viewModel;
        /// <summary>
        /// Holds one entry per list row, in display order. GenerateViewTypes rebuilds it, and
        /// Count, the indexer and every view builder read it.
        /// </summary>
        private readonly List<ViewType> viewTypes = new List<ViewType>();

        public SearchOverviewListAdapter(Context context, SearchViewHelper searchViewHelper, SearchViewModel viewModel, int maxSummaryResults)
        {
            this.context = context;
            this.searchViewHelper = searchViewHelper;
            this.viewModel = viewModel;
            this.maxSummaryResults = maxSummaryResults;
        }

        /// <summary>
        /// Carries the category whose footer was tapped, so a listener can open the full list for
        /// it.
        /// </summary>
        public class ViewMoreClickEventArgs : EventArgs
        {
            public ViewMoreClickEventArgs(SearchViewModel.ResultType resultType)
            {
                ResultType = resultType;
            }
            public SearchViewModel.ResultType ResultType { get; }
        }

        public event EventHandler<ViewMoreClickEventArgs> ViewMoreClicked;
        /// <summary>
        /// Raised through ViewMoreClickListener when a footer row is clicked.
        /// </summary>
        private void OnViewMoreClicked(ViewMoreClickEventArgs args)
        {
            ViewMoreClicked?.Invoke(this, args);
        }

        private enum ViewType
        {
            Channel,
            Playlist,
            Show,
            Track,
            Header,
            Footer
        }

        /// <summary>
        /// Counts the enum's names, which gives six declared layouts. Adding a member to ViewType
        /// raises this number automatically.
        /// </summary>
        public override int ViewTypeCount => Enum.GetNames(typeof (ViewType)).Length;

        public override int Count => viewTypes.Count;

        public override object? this[int position]
        {
            get
            {
                // Header and footer rows carry no data item.
                if (viewTypes[position] == ViewType.Header || viewTypes[position] == ViewType.Footer)
                {
                    return null;
                }

                switch (viewTypes[position])
                {
                    case ViewType.Channel:
                        // When channels are present they always start at row 1, right after the
                        // first header, so subtracting one gives the list index.
                        return viewModel.Channels?[position - 1];

                    case ViewType.Playlist:
                        // The first Playlist row's index marks list index 0. Example: with three
                        // channels and a channel footer, the rows are header 0, channels 1 to 3,
                        // footer 4 and header 5, so playlist row 7 maps to Playlists[1].
                        var playlistBeginIndex = viewTypes.FindIndex(vt => vt == ViewType.Playlist);

                        return viewModel.Playlists?[position - playlistBeginIndex];

                    case ViewType.Show:
                        var showBeginIndex = viewTypes.FindIndex(vt => vt == ViewType.Show);

                        return viewModel.Shows?[position - showBeginIndex];

                    case ViewType.Track:
                        var trackBeginIndex = viewTypes.FindIndex(vt => vt == ViewType.Track);

                        return viewModel.Tracks?[position - trackBeginIndex];

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Rebuilding viewTypes before the base call makes the list read the new Count and row
        /// layout when it refreshes.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            GenerateViewTypes();
            base.NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View? GetView(int position, View? convertView, ViewGroup? parent)
        {
            var viewType = viewTypes[position];
            var inflater = LayoutInflater.FromContext(context);

            switch (viewType)
            {
                case ViewType.Channel:
                    var channel = this[position] as Channel;
                    // A row is last in its group when it is the final row, or when the next row
                    // has another type such as a footer or the next category's header. Checking
                    // the final row first keeps position + 1 inside the list.
                    var isChannelLast = viewTypes.Count - 1 == position || viewTypes[position + 1] != ViewType.Channel;

                    return searchViewHelper.GetChannelView(channel, isChannelLast, convertView, inflater);

                case ViewType.Playlist:
                    var playlist = this[position] as Playlist;
                    var isPlaylistLast = viewTypes.Count - 1 == position || viewTypes[position + 1] != ViewType.Playlist;

                    return searchViewHelper.GetPlaylistView(playlist, isPlaylistLast, convertView, inflater);

                case ViewType.Show:
                    var show = this[position] as Show;
                    var isShowLast = viewTypes.Count - 1 == position || viewTypes[position + 1] != ViewType.Show;

                    return searchViewHelper.GetShowView(show, isShowLast, convertView, inflater);

                case ViewType.Track:
                    var track = this[position] as Track;
                    var isTrackLast = viewTypes.Count - 1 == position || viewTypes[position + 1] != ViewType.Track;

                    return searchViewHelper.GetTrackView(track, isTrackLast, convertView, inflater);

                case ViewType.Header:
                    return GetHeaderView(position, convertView, inflater);

                case ViewType.Footer:
                    return GetFooterView(position, convertView, inflater);

                default:
                    // Any ViewType value not listed above lands here.
                    throw new IllegalStateException($"No valid type at position {position}");
            }
        }

        private View GetHeaderView(int position, View? convertView, LayoutInflater inflater)
        {
            var view = convertView;
            // A header is added only when its category has at least one item, so the row after it
            // is always an item row, and that row's type picks the title.
            var type = viewTypes[position + 1];

            int stringId;
            switch (type)
            {
                case ViewType.Channel:
                    stringId = Resource.String.search_results_channels;
                    break;

                case ViewType.Playlist:
                    stringId = Resource.String.search_results_playlists;
                    break;

                case ViewType.Show:
                    stringId = Resource.String.search_results_shows;
                    break;

                case ViewType.Track:
                    stringId = Resource.String.search_results_tracks;
                    break;

                default:
                    throw new Exception($"Invalid type right after header: {type}");
            }

            SearchViewHelper.HeaderHolder? viewHolder = null;
            // A recycled view is reused only when its Tag is a HeaderHolder. A view left over from
            // another row type falls through to a fresh inflate.
            if (view != null)
            {
                viewHolder = view.Tag as SearchViewHelper.HeaderHolder;
            }

            if (viewHolder == null)
            {
                // The holder keeps the TextView lookup, so later reuse of this view skips
                // FindViewById.
                view = inflater.Inflate(Resource.Layout.search_header, null);
                viewHolder = new SearchViewHelper.HeaderHolder
                {
                    SearchHeaderTextView = view.FindViewById<TextView>(Resource.Id.search_header_textview)
                };
                view.Tag = viewHolder;
            }

            viewHolder.SearchHeaderTextView.SetText(stringId);

            return view;
        }

        private View GetFooterView(int position, View? convertView, LayoutInflater inflater)
        {
            var view = convertView;
            // The row before a footer is the last item row of its category, and its type picks the
            // text, the total and the category to open.
            var type = viewTypes[position - 1];

            int stringId;
            int count;
            SearchViewModel.ResultType searchTypeToView;

            switch (type)
            {
                case ViewType.Channel:
                    stringId = Resource.String.search_results_view_all_channels;
                    count = viewModel.TotalChannels;
                    searchTypeToView = SearchViewModel.ResultType.Channels;
                    break;

                case ViewType.Playlist:
                    stringId = Resource.String.search_results_view_all_playlists;
                    count = viewModel.TotalPlaylists;
                    searchTypeToView = SearchViewModel.ResultType.Playlists;
                    break;

                case ViewType.Show:
                    stringId = Resource.String.search_results_view_all_shows;
                    searchTypeToView = SearchViewModel.ResultType.Shows;
                    count = viewModel.TotalShows;
                    break;

                case ViewType.Track:
                    stringId = Resource.String.search_results_view_all_tracks;
                    searchTypeToView = SearchViewModel.ResultType.Tracks;
                    count = viewModel.TotalTracks;
                    break;

                default:
                    throw new Exception($"Invalid type right before footer: {type}");
            }

            SearchViewHelper.FooterHolder? viewHolder = null;
            if (view != null)
            {
                // The same Tag check as for headers keeps an item or header view from being reused
                // as a footer.
                viewHolder = view.Tag as SearchViewHelper.FooterHolder;
            }

            if (viewHolder == null)
            {
                view = inflater.Inflate(Resource.Layout.search_footer, null);
                viewHolder = new SearchViewHelper.FooterHolder
                {
                    SearchFooterTextView = view.FindViewById<TextView>(Resource.Id.search_footer_textview)
                };
                view.Tag = viewHolder;
            }

            // The format string receives the category's total from the view model, not the number
            // of rows shown, passed as a string.
            viewHolder.SearchFooterTextView.SetText(context.Resources.GetString(stringId, count.ToString()), TextView.BufferType.Normal);
            // A new listener is attached on every bind, so a recycled footer view reports the
            // category it now shows.
            view.SetOnClickListener(new ViewMoreClickListener(this, searchTypeToView));

            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the instance can be handed to Android as a Java click
        /// listener.
        /// </summary>
        private class ViewMoreClickListener : Object, View.IOnClickListener
        {
            private readonly SearchOverviewListAdapter adapter;
            private readonly SearchViewModel.ResultType resultType;

            public ViewMoreClickListener(SearchOverviewListAdapter adapter, SearchViewModel.ResultType resultType)
            {
                this.adapter = adapter;
                this.resultType = resultType;
            }

            public void OnClick(View? v)
            {
                adapter.OnViewMoreClicked(new ViewMoreClickEventArgs(resultType));
            }
        }

        private void GenerateViewTypes()
        {
            // Clearing first keeps repeated refreshes from appending a second copy of every row.
            viewTypes.Clear();

            // Each category shows at most maxSummaryResults items, and a null list counts as zero.
            var numberOfChannelsToShow = Math.Min(viewModel.Channels?.Count ?? 0, maxSummaryResults);
            var numberOfPlaylistsToShow = Math.Min(viewModel.Playlists?.Count ?? 0, maxSummaryResults);
            var numberOfShowsToShow = Math.Min(viewModel.Shows?.Count ?? 0, maxSummaryResults);
            var numberOfTracksToShow = Math.Min(viewModel.Tracks?.Count ?? 0, maxSummaryResults);

            // With nothing to show, viewTypes stays empty and Count is zero.
            if (numberOfChannelsToShow + numberOfPlaylistsToShow + numberOfShowsToShow + numberOfTracksToShow == 0)
            {
                return;
            }

            if (numberOfChannelsToShow > 0)
            {
                viewTypes.Add(ViewType.Header);

                for (var i = 0; i < numberOfChannelsToShow; i++)
                {
                    viewTypes.Add(ViewType.Channel);
                }

                // The footer depends on the view model's total, not on the size of the loaded
                // list. Example: with a cap of 3, TotalChannels 10 and three loaded channels, the
                // group is a header, three channel rows and a footer, five rows in all.
                if (viewModel.TotalChannels > maxSummaryResults)
                {
                    viewTypes.Add(ViewType.Footer);
                }
            }

            if (numberOfPlaylistsToShow > 0)
            {
                // Groups are always appended in the order channels, playlists, shows, tracks. The
                // indexer's FindIndex offsets depend on each type's rows being contiguous.
                viewTypes.Add(ViewType.Header);

                for (var i = 0; i < numberOfPlaylistsToShow; i++)
                {
                    viewTypes.Add(ViewType.Playlist);
                }

                if (viewModel.TotalPlaylists > maxSummaryResults)
                {
                    viewTypes.Add(ViewType.Footer);
                }
            }

            if (numberOfShowsToShow > 0)
            {
                viewTypes.Add(ViewType.Header);

                for (var i = 0; i < numberOfShowsToShow; i++)
                {
                    viewTypes.Add(ViewType.Show);
                }

                if (viewModel.TotalShows > maxSummaryResults)
                {
                    viewTypes.Add(ViewType.Footer);
                }
            }

            if (numberOfTracksToShow > 0)
            {
                viewTypes.Add(ViewType.Header);

                for (var i = 0; i < numberOfTracksToShow; i++)
                {
                    viewTypes.Add(ViewType.Track);
                }

                if (viewModel.TotalTracks > maxSummaryResults)
                {
                    viewTypes.Add(ViewType.Footer);
                }
            }
        }
    }
}
