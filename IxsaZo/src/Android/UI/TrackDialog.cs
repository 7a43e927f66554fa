/*
 * Shows a track action dialog offering play, pause, like or unlike and share, backed by a
 * TrackDialogViewModel created for each instance. Show inflates the layout, sets each action's
 * visibility from the view model and from share availability, wires the click handlers and queues
 * the artwork. It then subscribes to view model changes and shows the dialog. While the dialog is
 * open, vote and play-state changes re-run the matching visibility update. Every action handler
 * dismisses the dialog, and dismissal unsubscribes and disposes the view model, so its lifetime
 * ends with the dialog.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Apmem;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Annotations;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using System;
using System.ComponentModel;
using static IxsaZo.Support.FlurryHelper;
using Com.Facebook.Imagepipeline.Common;
using IxsaZo.Android.Activities;

namespace IxsaZo.Android.UI
{
    public class TrackDialog
    {
        /// <summary>
        /// Cast to MainActivity when a play succeeds, so playing from this dialog expects that
        /// activity type.
        /// </summary>
        private readonly Activity                activity;
        /// <summary>
        /// Set to null on dismissal; the Track, Channel and Playlist properties read through it.
        /// </summary>
        private          TrackDialogViewModel    viewModel;
        private ProgressBar likeProgressBar;
        private TextView actionLikeTextView;
        private TextView actionPlayTextView;
        private TextView actionPauseTextView;
        private TextView actionRemoveFromMyLikesTextView;

        public TrackDialog([NotNull] Activity activity, Track track, Channel channel = null,
            Playlist playlist = null)
        {
            this.activity = activity;
            // With Undefined, a successful play logs no tune-in event unless the caller sets an
            // origin.
            DialogOrigin  = TuneInOrigins.Undefined;

            // The application context is cast to this app's Application type to get the App the
            // view model needs.
            viewModel = new TrackDialogViewModel(((Application) activity.ApplicationContext).App, track, channel, playlist);
        }

        public TuneInOrigins DialogOrigin { get; set; }

        public AlertDialog BaseDialog { get; private set; }

        private Track Track => viewModel.CurrentTrack;
        
        private Channel Channel => viewModel.CurrentChannel;
        
        private Playlist Playlist => viewModel.CurrentPlaylist;

        public void Show()
        {
            // Without a track nothing is built or shown, and BaseDialog stays unset.
            if (Track == null)
            {
                return;
            }

            View                    dialogTrackView         = LayoutInflater.From(activity).Inflate(Resource.Layout.dialog_track, null);
            TextView                dialogTrackArtistText   = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_artist);
            TextView                dialogTrackTitleText    = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_title);
            FrescoProgressiveView   dialogTrackImage        = dialogTrackView.FindViewById<FrescoProgressiveView>(Resource.Id.FrescoProgressiveView_dt_trackImage);
            likeProgressBar                                 = dialogTrackView.FindViewById<ProgressBar>(Resource.Id.ProgressBar_Dialog_Track_Like);

            actionPlayTextView                              = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_play);
            actionPauseTextView                             = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_Pause);
            actionLikeTextView                              = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_like);
            actionRemoveFromMyLikesTextView                 = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_removeFromMyLikes);
            View  actionShareButton                                = dialogTrackView.FindViewById<TextView>(Resource.Id.TextView_dt_share);
            View  actionShareTextView                              = dialogTrackView.FindViewById(Resource.Id.TextView_dt_shareText);

            BaseDialog                                      = new AlertDialog.Builder(activity).SetView(dialogTrackView).Create();

            // Share intents are built before visibilities are set, because the share buttons are
            // hidden when ShareHelper.ShareIntent is still null afterwards. BuildShareObject is
            // passed in as the source of the share text.
            ShareHelper.BuildShareIntents(BuildShareObject, activity, "track");

            // Play and pause are mutually exclusive, and both are hidden when the track cannot be
            // played on demand; UpdatePlayPause repeats this rule on later changes.
            actionPlayTextView.Visibility                   = Track.CanPlayOnDemand() && !viewModel.TrackIsPlaying ? ViewStates.Visible : ViewStates.Gone;
            actionPauseTextView.Visibility                  = Track.CanPlayOnDemand() && viewModel.TrackIsPlaying ? ViewStates.Visible : ViewStates.Gone;
            // Both vote actions start hidden, and UpdateVote right below picks which one to show.
            actionLikeTextView.Visibility                   = ViewStates.Gone;
            actionRemoveFromMyLikesTextView.Visibility      = ViewStates.Gone;
            actionShareButton.Visibility                    = ShareHelper.ShareIntent == null ? ViewStates.Gone : ViewStates.Visible;
            actionShareTextView.Visibility                  = ShareHelper.ShareIntent == null ? ViewStates.Gone : ViewStates.Visible;
            
            UpdateVote();

            actionPlayTextView.Click                        += ActionPlayTextViewOnClicked;
            actionPauseTextView.Click                       += ActionPauseTextViewOnClicked;
            actionLikeTextView.Click                        += ActionLikeTextViewOnClicked;
            // Like and remove-from-likes share one handler, which toggles Upvoted either way.
            actionRemoveFromMyLikesTextView.Click           += ActionLikeTextViewOnClicked;
            actionShareButton.Click                         += ActionShareTextViewOnClicked;
            dialogTrackArtistText.Text                      = Track?.DisplayArtist;
            dialogTrackTitleText.Text                       = Track?.DisplayTitle;

            // Artwork is requested at the dialog's image size in pixels and loaded at medium
            // priority; without an image source a placeholder is shown.
            if (viewModel.ImageSource != null)
            {
                int size     = activity.Resources.GetDimensionPixelSize(Resource.Dimension.track_dialog_image_size);
                var imageUrl = viewModel.ImageSource.GetSizedImageUri(size).AbsoluteUri;

                ProgressiveImageDownloader.Instance.QueueImageLoading(
                    imageUrl,
                    Priority.Medium,
                    dialogTrackImage
                );
            }
            else
            {
                dialogTrackImage.SetImageResource(Resource.Drawable.no_art_dark);
            }

            // Subscriptions come last, so the handlers only run once every view they touch has
            // been assigned.
            viewModel.PropertyChanged  += ViewModelOnPropertyChanged;
            BaseDialog.DismissEvent    += DialogOnDismiss;
            BaseDialog.Show();
        }

        /// <summary>
        /// Builds the share text for a network, or returns null when the view model has no URI to
        /// share. Facebook gets only the link. Otherwise shareMessage names the track and its
        /// channel or playlist, and volatileMessage is a shorter variant. Twitter text goes through
        /// ShareHelper.BuildTwitterShareMessage, while other targets use plain resource formatting.
        /// </summary>
        private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
            Uri shareUri = viewModel.UriToShare;
            if (shareUri == null) return null;
            
            if (shareTarget == "facebook")
            {
                return new ShareHelper.ShareObject(shareUri.AbsoluteUri);
            }

            string shareMessage;
            string volatileMessage;

            if (Channel != null)
            {
                if (shareTarget == "twitter")
                {
                    shareMessage = ShareHelper.BuildTwitterShareMessage(
                        activity,
                        Resource.String.share_track_message_channel_twitter,
                        Track?.DisplayArtist + " - " + Track?.DisplayTitle,
                        Channel.Name,
                        networkName
                    );
                }
                else
                {
                    shareMessage = activity.Resources.GetString(
                        Resource.String.share_track_message_channel,
                        Track?.DisplayArtist + " - " + Track?.DisplayTitle,
                        Channel.Name,
                        networkName
                    );
                }

                // The volatile text has a 100-character limit. For example, if the text formatted
                // with artist and title comes to 130 characters, it is reformatted with the artist
                // alone. The result is not checked again, so it can still exceed 100.
                volatileMessage = activity.Resources.GetString(
                    Resource.String.share_track_message_channel_volatile,
                    Track?.DisplayArtist + " - " + Track?.DisplayTitle,
                    networkName
                );
                if (volatileMessage.Length > 100)
                {
                    // Replace with shorter one
                    volatileMessage = activity.Resources.GetString(
                        Resource.String.share_track_message_channel_volatile,
                        Track?.DisplayArtist,
                        networkName
                    );
                }
            }
            else if (Playlist != null)
            {
                // In the playlist case the volatile text names the playlist and the network, not
                // the track.
                string trackMessage = Track.DisplayArtist + " - " + Track.DisplayTitle;

                if (shareTarget == "twitter")
                {
                    shareMessage = ShareHelper.BuildTwitterShareMessage(
                        activity,
                        Resource.String.share_track_playlist_message_twitter,
                        trackMessage,
                        Playlist.Name,
                        networkName
                    );
                }
                else
                {
                    shareMessage = activity.Resources.GetString(
                        Resource.String.share_track_playlist_message,
                        trackMessage,
                        Playlist.Name,
                        networkName
                    );
                }

                volatileMessage = activity.Resources.GetString(
                    Resource.String.share_track_playlist_message_volatile,
                    Playlist.Name,
                    networkName
                );
            }
            else if (Channel != null)
            {
                shareMessage = activity.Resources.GetString(
                    Resource.String.share_channel_message_simple,
                    Channel.Name,
                    networkName
                );
                volatileMessage = activity.Resources.GetString(
                    Resource.String.share_channel_message_simple_volatile,
                    Channel.Name,
                    networkName
                );
            }
            else if (Playlist != null)
            {
                shareMessage = volatileMessage = activity.Resources.GetString(
                    Resource.String.share_playlist_message_simple,
                    Playlist.Name,
                    networkName
                );
            }
            else
            {
                // With neither a channel nor a playlist, both texts start out identical; only
                // volatileMessage may then be shortened below.
                if (shareTarget == "twitter")
                {
                    shareMessage = volatileMessage = ShareHelper.BuildTwitterShareMessage(
                        activity,
                        Resource.String.share_track_message_channel_volatile,
                        Track.DisplayArtist + " - " + Track.DisplayTitle,
                        networkName
                    );
                }
                else
                {
                    shareMessage = volatileMessage = activity.Resources.GetString(
                        Resource.String.share_track_message_channel_volatile,
                        Track.DisplayArtist + " - " + Track.DisplayTitle,
                        networkName
                    );
                }

                if (volatileMessage.Length > 100)
                {
                    // Replace with shorter one
                    volatileMessage = activity.Resources.GetString(
                        Resource.String.share_track_message_channel_volatile,
                        Track.DisplayArtist,
                        networkName
                    );
                }
            }
            
            // The link is appended after all branches, so every non-Facebook shareMessage includes
            // it and volatileMessage never does.
            shareMessage = shareMessage + " " + shareUri.AbsoluteUri;

            return new ShareHelper.ShareObject(shareMessage, volatileMessage);
        }

        /// <summary>
        /// Unsubscribes before disposing, so no later property change reaches the views of a closed
        /// dialog; clearing the field releases the view model.
        /// </summary>
        private void DialogOnDismiss(object sender, EventArgs e)
        {
            viewModel.PropertyChanged  -= ViewModelOnPropertyChanged;
            viewModel.Dispose();
            viewModel                  = null;
        }

        private void UpdatePlayPause()
        {
            actionPlayTextView.Visibility = Track.CanPlayOnDemand() && !viewModel.TrackIsPlaying ? ViewStates.Visible : ViewStates.Gone;
            actionPauseTextView.Visibility = Track.CanPlayOnDemand() && viewModel.TrackIsPlaying ? ViewStates.Visible : ViewStates.Gone;
        }
        
        /// <summary>
        /// Only Upvoted and TrackIsPlaying changes update the UI; any other property name is
        /// ignored.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(TrackDialogViewModel.Upvoted):
                    UpdateVote();
                    break;

                case nameof(TrackDialogViewModel.TrackIsPlaying):
                    UpdatePlayPause();
                    break;
            }
        }

        /// <summary>
        /// Hides the progress bar and shows like only when the track is not liked and voting is
        /// allowed. Remove-from-likes shows whenever the track is liked, even if voting is not
        /// allowed.
        /// </summary>
        private void UpdateVote()
        {
            var liked = viewModel.Upvoted;
            
            likeProgressBar.Visibility                 = ViewStates.Gone;
            actionLikeTextView.Visibility              = liked || !viewModel.CanVote ? ViewStates.Gone : ViewStates.Visible;
            actionRemoveFromMyLikesTextView.Visibility = liked ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Plays in the context of the dialog's channel, which may be null. On success the player
        /// is expanded and, if an origin was set, a tune-in event is logged; the dialog closes
        /// either way.
        /// </summary>
        private void ActionPlayTextViewOnClicked(object sender, EventArgs args)
        {
            var success = viewModel.Play(Channel);
            
            if (success)
            {
                ((MainActivity)activity).AutoExpandPlayer();

                if (DialogOrigin != TuneInOrigins.Undefined)
                {
                    TuneInEvent.LogEvent(DialogOrigin, Items.Track);
                }
            }
            
            BaseDialog.Dismiss();
        }

        private void ActionPauseTextViewOnClicked(object sender, EventArgs args)
        {
            viewModel.Pause();
            
            BaseDialog.Dismiss();
        }

        /// <summary>
        /// Flips the vote only when voting is allowed, so one handler serves both liking and
        /// unliking. A tap without voting rights just closes the dialog.
        /// </summary>
        private void ActionLikeTextViewOnClicked(object sender, EventArgs args)
        {
            if (viewModel.CanVote)
            {
                viewModel.Upvoted = !viewModel.Upvoted;
                LikeTapEvent.LogEvent();
            }
            BaseDialog.Dismiss();
        }

        /// <summary>
        /// Starts the share activity prepared by BuildShareIntents in Show, then closes the dialog.
        /// </summary>
        private void ActionShareTextViewOnClicked(object sender, EventArgs args)
        {
            ShareHelper.StartShareActivity();
        
            BaseDialog.Dismiss();
        }
    }
}
