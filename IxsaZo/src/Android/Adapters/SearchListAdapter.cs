/*
 * Presents a single category of search results, chosen by the view model's Filter, as rows in an
 * Android list. Count, the indexer and GetView all switch on that same Filter value, so changing
 * Filter changes which list each of them reads. Row views are built by the shared helper, which is
 * told whether each row is the last one.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.ViewModels;

namespace IxsaZo.Android.Adapters
{
    public class SearchListAdapter : BaseAdapter<object>
    {
        private readonly Context context;
        private readonly SearchViewHelper searchViewHelper;
        private readonly SearchViewModel viewModel;

        public SearchListAdapter(Context context, SearchViewHelper searchViewHelper, SearchViewModel viewModel)
        {
            this.context = context;
            this.searchViewHelper = searchViewHelper;
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Reports the size of the list for the current Filter. A null list or a Filter that
        /// matches no case gives zero rows, so the list shows nothing.
        /// </summary>
        public override int Count
        {
            get
            {
                switch (viewModel.Filter)
                {
                    case SearchViewModel.ResultType.Channels:
                        return viewModel.Channels?.Count ?? 0;

                    case SearchViewModel.ResultType.Playlists:
                        return viewModel.Playlists?.Count ?? 0;

                    case SearchViewModel.ResultType.Tracks:
                        return viewModel.Tracks?.Count ?? 0;

                    case SearchViewModel.ResultType.Shows:
                        return viewModel.Shows?.Count ?? 0;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Returns the item at that position in the filtered list. It returns null when that list
        /// is null or when the Filter matches no case.
        /// </summary>
        public override object this[int position]
        {
            get
            {
                switch (viewModel.Filter)
                {
                    case SearchViewModel.ResultType.Channels:
                        return viewModel.Channels?[position];

                    case SearchViewModel.ResultType.Playlists:
                        return viewModel.Playlists?[position];

                    case SearchViewModel.ResultType.Tracks:
                        return viewModel.Tracks?[position];

                    case SearchViewModel.ResultType.Shows:
                        return viewModel.Shows?[position];

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The row position serves as its id, so an id follows the position rather than the item.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View? GetView(int position, View? convertView, ViewGroup? parent)
        {
            var inflater = LayoutInflater.FromContext(context);
            // isLast is true only for the final row. For example, with Count 5 only position 4 is
            // last.
            var isLast = position == Count - 1;

            switch (viewModel.Filter)
            {
                case SearchViewModel.ResultType.Channels:
                    // Each case casts the item to the type that matches the Filter. If the lookup
                    // or the cast fails, the helper receives null.
                    return searchViewHelper.GetChannelView(this[position] as Channel, isLast, convertView, inflater);

                case SearchViewModel.ResultType.Playlists:
                    return searchViewHelper.GetPlaylistView(this[position] as Playlist, isLast, convertView, inflater);

                case SearchViewModel.ResultType.Tracks:
                    return searchViewHelper.GetTrackView(this[position] as Track, isLast, convertView, inflater);

                case SearchViewModel.ResultType.Shows:
                    return searchViewHelper.GetShowView(this[position] as Show, isLast, convertView, inflater);

                default:
                    // A Filter that matches no case hands back convertView unchanged.
                    return convertView;
            }
        }
    }
}
