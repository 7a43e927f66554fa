using System;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The page of one airing of a show: the show page (ShowDetailViewModel) with the event, given
    /// or loaded by its id.
    /// </summary>
    public class EventDetailViewModel : ShowDetailViewModel
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(EventDetailViewModel));
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        private UpcomingEvent upcomingEvent;

        /// <summary>
        /// Loads the event, then its show's episodes from startPage on.
        /// </summary>
        public EventDetailViewModel([NotNull] IxsaZoApplication app, long eventId, int startPage) : base(app, startPage)
        {
            Task.Run(async () =>
            {
                await LoadEvent(eventId);
                if (Show == null) return;
                if (string.IsNullOrEmpty(Show.DescriptionHtml) || Show.Artists == null)
                {
                    await LoadShow(Show.Id);
                }
                await LoadEpisodes();
            });
        }

        /// <summary>
        /// Loads the event's show where it lacks details, then its episodes from startPage on.
        /// </summary>
        public EventDetailViewModel([NotNull] IxsaZoApplication app, [NotNull] IxsaZoAPI.Event @event, int startPage)
            : base(app, @event.Show, startPage)
        {
            upcomingEvent = new UpcomingEvent(@event, app);
        }

        /// <summary>
        /// Null until the event is loaded. Set before Show, so that it is there when Show changes; its
        /// change is raised once Show is set too.
        /// </summary>
        [CanBeNull]
        public UpcomingEvent Event
        {
            get => upcomingEvent;
            private set
            {
                upcomingEvent = value;
                OnPropertyChanged();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        private async Task LoadEvent(long eventId)
        {
            try
            {
                LoadingShowData = true;
                var loaded = await BackgroundableOperation.Perform(token =>
                    IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetEvent(eventId, app.MemberSession?.Key, token)),
                    lifecycleCts.Token);
                upcomingEvent = new UpcomingEvent(loaded, app);
                Show = loaded.Show;
                OnPropertyChanged(nameof(Event));
                OnPropertyChanged(nameof(UriToShare));
                OnPropertyChanged(nameof(Channel));
                OnPropertyChanged(nameof(IsStillScheduled));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.ErrorException($"Couldn't load event {eventId}.", e);
                AnalyticsEventTrackerManager.Current.TrackException(e);
            }
            finally
            {
                LoadingShowData = false;
            }
        }
    }
}
