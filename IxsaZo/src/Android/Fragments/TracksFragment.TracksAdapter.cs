using System.Collections.Generic;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.ViewModels;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Android.Fragments
{
    public partial class TracksFragment
    {
        private partial class TracksAdapter
        {
            /// <summary>
            /// Its rows are the liked tracks of the view model; it keeps a copy of them to count.
            /// </summary>
            public TracksAdapter(TracksFragment context, TracksViewModel viewModel)
                : base(context.Activity, Resource.Layout.TracksListItem, new List<TrackVote>(viewModel.TrackLikes ?? new List<TrackVote>()))
            {
                this.context = context;
                this.viewModel = viewModel;
                androidApp = (Application)context.Activity.Application;
                app = androidApp.App;
                imageDownloader = ProgressiveImageDownloader.Instance;
            }
        }
    }
}
