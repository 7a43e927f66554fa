/*
 * Keeps a screen's list of followed shows in step with the shared followed-items model, the
 * reminder service and the audio player. The constructor shows the model's current list at once,
 * subscribes to all three sources, then starts a fetch whose result arrives through the model's
 * update event, which rebuilds FollowedShows in the chosen order. Player changes are reduced to
 * the id of the show playing, and PlayingShow is announced only when that id changes. Dispose must
 * be called to remove the four handlers, or the shared objects keep holding this view model and
 * keep raising its events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The shows the member follows, in a chosen order, reloaded when the view model is made;
    /// their reminders, whether they air or play now, tuning in to them and unfollowing them.
    /// </summary>
    public class FollowedShowsViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(FollowedShowsViewModel));
        private readonly IxsaZoApplication app;
        private readonly AudioPlayer audioPlayer;
        private readonly FollowedItemsModel<Show> model;
        /// <summary>
        /// The id last announced as PlayingShow; each player change is compared with it, so
        /// PlayingShow is raised only when the show really changes and not on every state or track
        /// update.
        /// </summary>
        private long? playingShowId;

        public FollowedShowsViewModel(IxsaZoApplication app)
        {
            this.app = app;
            audioPlayer = app.AudioPlayer;
            model = app.FollowedShowsModel;
            // The list the model already holds is shown before the fetch below finishes, so the
            // screen has content while loading.
            FollowedShows = model.FollowedItemsOrderedBy(ShowOrder);
            playingShowId = PlayingShow?.Id;

            // Subscribed only after the first values are read; each handler turns a change in its
            // source into a change of this view model's own properties.
            model.FollowedItemsUpdate += ModelOnFollowedItemsUpdate;
            model.PropertyChanged += ModelOnPropertyChanged;
            app.EventReminder.PropertyChanged += EventReminderOnPropertyChanged;
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;

            // The fetch is not awaited; its result reaches FollowedShows only through
            // ModelOnFollowedItemsUpdate.
            _ = model.FetchFollowedItemsOrderedBy(ShowOrder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new list on each change, in ShowOrder.
        /// </summary>
        [NotNull]
        public List<Show> FollowedShows { get; private set; }

        public ResultOrdering ShowOrder { get; private set; } = ResultOrdering.NameAscending;

        public bool Loading => model.Loading;

        /// <summary>
        /// The show the player plays: live on its channel (unless skipped) or an episode of it.
        /// </summary>
        [CanBeNull]
        public Show PlayingShow =>
            audioPlayer.State == BaseAudioPlayer.PlayerState.Idle || audioPlayer.CurrentEvent?.Skipped == true
                ? null
                : audioPlayer.CurrentShow;

        public bool IsGlobalShowReminderEnabled => app.EventReminder.IsGlobalShowReminderEnabled;

        /// <summary>
        /// The order is announced first, then FollowedShows is rebuilt from the items the model
        /// holds, without a new fetch.
        /// </summary>
        public void FollowedShowsOrderedBy(ResultOrdering order)
        {
            ShowOrder = order;
            OnPropertyChanged(nameof(ShowOrder));
            UpdateFollowedShows();
        }

        public bool IsEventReminderEnabled(Show show) => app.EventReminder.IsSubscribedToShow(show);

        /// <summary>
        /// Only forwards to the reminder service; no property change is raised here, so the screen
        /// must call IsEventReminderEnabled again to see the new state.
        /// </summary>
        public void ToggleEventReminders(Show show, bool on)
        {
            if (on)
            {
                app.EventReminder.SubscribeToShow(show);
            }
            else
            {
                app.EventReminder.UnsubscribeFromShow(show);
            }
        }

        /// <summary>
        /// The show airs live now on its channel.
        /// </summary>
        public bool IsLive(Show show) =>
            show.Channel != null && app.ScheduledEventMonitor.GetEventInProgress(show.Channel)?.Show?.Id == show.Id;

        /// <summary>
        /// Ids are compared, so a show object loaded separately still matches the player's show;
        /// with nothing playing, the null id never equals the show's id.
        /// </summary>
        public bool IsPlaying(Show show) => PlayingShow?.Id == show.Id;

        /// <summary>
        /// Tunes in to the show's channel, where it airs live.
        /// </summary>
        public void TuneIn(Show show)
        {
            if (show.Channel == null)
            {
                logger.Warn("Show {0} has no channel to tune in to.", show.Id);
                return;
            }
            // The app's own channel object for that id is preferred, and the one carried by the
            // show is used when the app has none.
            audioPlayer.PlayChannel(app.GetChannel(show.Channel.Id) ?? show.Channel);
        }

        public void Stop()
        {
            audioPlayer.Stop();
        }

        /// <summary>
        /// Following and unfollowing go through the shared model; FollowedShows here changes only
        /// when the model raises its update event.
        /// </summary>
        public Task<AsyncOperationResult<Show>> FollowShow(Show show) => model.Follow(show);

        public Task<AsyncOperationResult<Show>> UnfollowShow(Show show) => model.Unfollow(show);

        /// <summary>
        /// Removes exactly the handlers the constructor added; the fetch started there is not
        /// cancelled.
        /// </summary>
        public void Dispose()
        {
            model.FollowedItemsUpdate -= ModelOnFollowedItemsUpdate;
            model.PropertyChanged -= ModelOnPropertyChanged;
            app.EventReminder.PropertyChanged -= EventReminderOnPropertyChanged;
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateFollowedShows()
        {
            FollowedShows = model.FollowedItemsOrderedBy(ShowOrder);
            OnPropertyChanged(nameof(FollowedShows));
        }

        private void ModelOnFollowedItemsUpdate(object sender, EventArgs args)
        {
            UpdateFollowedShows();
        }

        /// <summary>
        /// Only the model's Loading change is forwarded, since Loading here reads straight through
        /// to the model.
        /// </summary>
        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(FollowedItemsModel<Show>.Loading))
            {
                OnPropertyChanged(nameof(Loading));
            }
        }

        private void EventReminderOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(EventReminder.IsGlobalShowReminderEnabled))
            {
                OnPropertyChanged(nameof(IsGlobalShowReminderEnabled));
            }
        }

        /// <summary>
        /// Any of these player properties can change which show plays, so the playing show is
        /// recomputed; e.g. State going to Idle turns show 42 into null and is announced, while a
        /// Track change within show 42 keeps the id and raises nothing.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudioPlayer.State):
                case nameof(AudioPlayer.Context):
                case nameof(AudioPlayer.CurrentChannel):
                case nameof(AudioPlayer.CurrentEvent):
                case nameof(AudioPlayer.CurrentShow):
                case nameof(AudioPlayer.Track):
                    var showId = PlayingShow?.Id;
                    if (showId == playingShowId) return;
                    playingShowId = showId;
                    OnPropertyChanged(nameof(PlayingShow));
                    break;
            }
        }
    }
}
