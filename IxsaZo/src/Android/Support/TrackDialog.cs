/*
 * Shows an action dialog for a track, offering play, pause, like or unlike, and share. Create
 * first stores the track, channel, context and tracks view model in static fields, because the
 * share builder BuildShareObject and UriToShare are static and read only those fields. The
 * constructor also takes the tracks view model from that static field. Show inflates the layout,
 * picks which actions are visible and wires their click handlers. It also subscribes to the dialog
 * view model so the two like actions follow its Upvoted value. Every action dismisses the dialog
 * after running.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.ViewModels;
using Koush;
using Exception = System.Exception;
using Uri = System.Uri;

namespace IxsaZo.Android.Support {
	public class TrackDialog {
		[NotNull] private readonly IxsaZoAPI.Track track;
		[CanBeNull] private readonly IxsaZoAPI.Channel channel;
		/// <summary>
		/// Copied from the static field at construction, so it is the model Create received or
		/// made.
		/// </summary>
		[NotNull] private readonly TracksViewModel tracksViewModel;
		[NotNull] private readonly ShareHelper.ShareObjectBuilder shareObjectBuilder;
        [NotNull] private readonly Activity activity;
        /// <summary>
        /// Holds the vote state that Upvoted, CanVote and Play act on.
        /// </summary>
        [NotNull] private readonly TrackDialogViewModel viewModel;

        private AlertDialog dialog;
        private Intent shareIntent;

        /// <summary>
        /// These are fields rather than locals because UpdateVote toggles them after Show, whenever
        /// Upvoted changes.
        /// </summary>
        private ProgressBar likeProgressBar;
        private TextView actionLikeTextView;
        private TextView actionRemoveFromMyLikesTextView;

        /// <summary>
        /// Every Create overwrites these, so whenever the share builder runs it sees the track,
        /// channel and context from the most recent Create, not necessarily those of this dialog.
        /// </summary>
        private static TracksViewModel currentTracksViewModel;
        private static IxsaZoAPI.Track currentTrack;
        private static IxsaZoAPI.Channel currentChannel;
        private static Context currentContext;

        /// <summary>
        /// Private, so instances only come from Create, which must fill the static fields first.
        /// </summary>
        private TrackDialog([NotNull]Activity activity, [NotNull]IxsaZoAPI.Track track, IxsaZoAPI.Channel channel, [NotNull]ShareHelper.ShareObjectBuilder shareObjectBuilder) {
            this.activity = activity;
            this.track = track;
            this.channel = channel;
            this.shareObjectBuilder = shareObjectBuilder;
            this.tracksViewModel = currentTracksViewModel;
            this.viewModel = new TrackDialogViewModel(((Application)activity.ApplicationContext).App, channel, track);
        }

        public static TrackDialog Create(Activity activity, [NotNull]IxsaZoAPI.Track track, IxsaZoAPI.Channel channel, TracksViewModel tracksViewModel = null) {
            currentContext = activity;
            // Without a supplied model, a new TracksViewModel is built from the App with the
            // argument 1.
            currentTracksViewModel = tracksViewModel ?? new TracksViewModel(((Application)activity.ApplicationContext).App, 1);
            currentTrack = track;
            currentChannel = channel;
            // BuildShareObject is passed as the ShareObjectBuilder delegate.
            return new TrackDialog(activity, track, channel, BuildShareObject);
        }

        /// <summary>
        /// Assigns the like views before its first UpdateVote call, so UpdateVote must not run
        /// earlier. The Upvoted subscription is added only after that first call.
        /// </summary>
        public AlertDialog Show() {
            var inflater = LayoutInflater.From(activity);
            var view = inflater.Inflate(Resource.Layout.track_dialog, null);
            var trackTitle = view.FindViewById<TextView>(Resource.Id.trackTitle);
		    var channelName = view.FindViewById<TextView>(Resource.Id.channelName);
		    var artworkImageView = view.FindViewById<ImageView>(Resource.Id.trackArtwork);
            likeProgressBar = view.FindViewById<ProgressBar>(Resource.Id.likeProgressBar);
            var actionPlayTextView = view.FindViewById<TextView>(Resource.Id.actionPlay);
        	var actionPauseTextView = view.FindViewById<TextView>(Resource.Id.actionPause);
            actionLikeTextView = view.FindViewById<TextView>(Resource.Id.actionLike);
            actionRemoveFromMyLikesTextView = view.FindViewById<TextView>(Resource.Id.actionRemoveFromMyLikes);
            var actionShareTextView = view.FindViewById<TextView>(Resource.Id.actionShare);
            var actionShareView = view.FindViewById(Resource.Id.actionShareView);
            
            dialog = new AlertDialog.Builder(activity).SetView(view).Create();

            // A null share intent hides both the share action and its surrounding view.
            shareIntent = ShareHelper.BuildShareIntents(shareObjectBuilder, activity);

            // Play shows only for a track that can play on demand and isn't playing, and pause
            // only for one that is playing. A track that can't play on demand shows neither.
            actionPlayTextView.Visibility = tracksViewModel.CanPlayOnDemand(track) && !tracksViewModel.IsPlaying(track) ? ViewStates.Visible : ViewStates.Gone;
            actionPauseTextView.Visibility = tracksViewModel.CanPlayOnDemand(track) && tracksViewModel.IsPlaying(track) ? ViewStates.Visible : ViewStates.Gone;
            // Both like actions start hidden, and UpdateVote then shows exactly one of them.
            actionLikeTextView.Visibility = ViewStates.Gone;
            actionRemoveFromMyLikesTextView.Visibility = ViewStates.Gone;
            actionShareTextView.Visibility = shareIntent == null ? ViewStates.Gone : ViewStates.Visible;
            actionShareView.Visibility = shareIntent == null ? ViewStates.Gone : ViewStates.Visible;

            UpdateVote();

            actionPlayTextView.Click += ActionPlayTextViewOnClicked;
            actionPauseTextView.Click += ActionPauseTextViewOnClicked;
            actionLikeTextView.Click += ActionLikeTextViewOnClicked;
            // Remove shares the like handler, because that handler flips Upvoted whichever state
            // it is in.
            actionRemoveFromMyLikesTextView.Click += ActionLikeTextViewOnClicked;
            actionShareTextView.Click += ActionShareTextViewOnClicked;
            
            trackTitle.Text = track.Artist.Name;
            channelName.Text = track.DisplayTitle;

            // The "default" image is requested scaled proportionally to the dialog's artwork size
            // in pixels. Tracks without artwork fall back to the launcher icon.
            var artworkDimensionPixels = activity.Resources.GetDimensionPixelSize(Resource.Dimension.track_dialog_channel_artwork_dimensions);
            if (track.HasArtwork) {
                var artworkUri = IxsaZoAPI.GetProportionallyScaledImageUri(track.Images["default"], artworkDimensionPixels);
                UrlImageViewHelper.SetUrlDrawable(artworkImageView, artworkUri.AbsoluteUri);
            }
            else {
                artworkImageView.SetImageResource(Resource.Drawable.ic_launcher);
            }

            viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            dialog.Show();

            return dialog;
        }

        /// <summary>
        /// Builds the share payload for a target. No shareable URI, or neither a track nor a
        /// channel, gives null. Facebook gets the bare URL. For every other target the message text
        /// is followed by a space and the URL.
        /// </summary>
        static ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget=null)
        {
            var url = UriToShare();
            if (url == null) {
                return null;
            }
            // Facebook wants to pull the rest of the data necessary without the explicit user
            // contribution.
            if (shareTarget == LanribexHelper.NetworkFacebook) {
                return new ShareHelper.ShareObject(url.AbsoluteUri);
            }

            var msg = "";
            var title = "";
            if (currentTrack != null && currentChannel != null)
            {
                if (shareTarget == LanribexHelper.NetworkTwitter) {
                    // Only Twitter uses the networkName argument. Every other target uses the
                    // configured network name.
                    msg = ShareHelper.BuildTwitterShareMessage(currentContext, Resource.String.common_sms_on_channel_twitter, Resource.String.common_sms_on_channel_formatted, string.Format("{0} - {1}", currentTrack.DisplayTitle, currentTrack.DisplayArtist), currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track_formatted, currentTrack.DisplayTitle, currentTrack.DisplayArtist), currentChannel.Name, networkName);
                }
                else {
                    msg = currentContext.Resources.GetString(Resource.String.common_sms_on_channel, string.Format("{0} - {1}", currentTrack.DisplayArtist, currentTrack.DisplayTitle), currentChannel.Name, Config.Instance.NetworkName);
                }
                title = currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track, currentTrack.TrackTitle, Config.Instance.NetworkName);
                // A subject over 100 characters is rebuilt with the artist name in place of the
                // track title. The rebuilt subject is not checked again.
                if (title.Length > 100)
                {
                    title = currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track, currentTrack.Artist.Name, Config.Instance.NetworkName);
                }
            }
            else if (currentChannel != null)
            {
                // The literal "Android" fills a format argument of the listening message.
                msg = currentContext.Resources.GetString(Resource.String.common_sms_android_just_listening, currentChannel.Name, "Android");
                title = currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track, currentChannel.Name, Config.Instance.NetworkName);
            }
            else if (currentTrack != null)
            {
                if (shareTarget == LanribexHelper.NetworkTwitter) {
                    // With no channel, subject and message start identical. The length check below
                    // shortens only the subject, so the message keeps the full text.
                    title = msg = ShareHelper.BuildTwitterShareMessage(currentContext, Resource.String.common_sms_share_subject_track, Resource.String.common_sms_share_subject_track, string.Format("{0} - {1}", currentTrack.DisplayTitle, currentTrack.DisplayArtist), currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track_formatted, currentTrack.DisplayTitle, currentTrack.DisplayArtist), Config.Instance.NetworkName, null);
                }
                else {
                    title = msg = currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track, string.Format("{0} - {1}", currentTrack.DisplayArtist, currentTrack.DisplayTitle), Config.Instance.NetworkName);
                }
                if (title.Length > 100)
                {
                    title = currentContext.Resources.GetString(Resource.String.common_sms_share_subject_track, currentTrack.Artist.Name, Config.Instance.NetworkName);
                }
            }
            else
            {
                return null;
            }
            msg = String.Format("{0} {1}", msg, url.AbsoluteUri);
            return new ShareHelper.ShareObject(msg, title);
        }

        /// <summary>
        /// Returns a track-in-channel link when both are set and the track can play on demand,
        /// otherwise a channel link, otherwise a track link, and null when neither is set. This
        /// depends on currentTracksViewModel, which Create sets.
        /// </summary>
        [CanBeNull]
        static Uri UriToShare()
        {
            var context = IxsaZo.Android.Application.Instance;
            var app = context.App;
            
            if (currentTrack != null && currentChannel != null && currentTracksViewModel.CanPlayOnDemand(currentTrack))
            {
                return app.Api.TrackUriForChannelKey(currentTrack.Id, currentChannel.Key);
            }
            if (currentChannel != null)
            {
                return app.Api.ChannelUriForChannelKey(currentChannel.Key);
            }
            return currentTrack != null ? app.Api.TrackUriForTrack(currentTrack.Id) : null;
        }

        /// <summary>
        /// Only Upvoted changes affect the dialog.
        /// </summary>
        void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                case "Upvoted":
                    UpdateVote();
                    break;
            }
        }

        /// <summary>
        /// Hides the progress bar and shows exactly one like action: remove when upvoted, like
        /// otherwise.
        /// </summary>
        void UpdateVote() {
            bool upvoted = viewModel.Upvoted;

            likeProgressBar.Visibility = ViewStates.Gone;
            actionLikeTextView.Visibility = upvoted ? ViewStates.Gone : ViewStates.Visible;
            actionRemoveFromMyLikesTextView.Visibility = upvoted ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ActionPlayTextViewOnClicked(object sender, EventArgs args) {
            // When Play returns true, the activity must be a MainActivity or the cast throws.
            if (viewModel.Play(channel)) { ((MainActivity)activity).AutoExpandPlayer(); }
            this.dialog.Dismiss();
        }

        private void ActionPauseTextViewOnClicked(object sender, EventArgs args)
        {
            // Stops the app-wide audio player with a zero TimeSpan rather than acting on this
            // track.
            this.tracksViewModel.App.AudioPlayer.Stop(default(TimeSpan));
            this.dialog.Dismiss();
        }

        private void ActionLikeTextViewOnClicked(object sender, EventArgs args) {
            // A vote is toggled only when CanVote is true, but the dialog closes either way.
            if (viewModel.CanVote) { viewModel.Upvoted = !viewModel.Upvoted; }
            this.dialog.Dismiss();
        }

        private void ActionShareTextViewOnClicked(object sender, EventArgs args) {
            // Only reachable when shareIntent is non-null, because Show hides the share action
            // otherwise. The intent is wrapped in a chooser titled from a resource string.
            this.activity.StartActivity(Intent.CreateChooser(shareIntent, this.activity.Resources.GetText(Resource.String.common_sms_listen_intent)));
            this.dialog.Dismiss();
        }
    }
}
