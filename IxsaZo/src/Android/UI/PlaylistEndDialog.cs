/*
 * Dialog shown when a playlist ends, offering play, follow and share for it. Create stores the
 * playlist id in the arguments. OnCreate creates a cancellation source, and OnDestroy cancels and
 * disposes it. OnViewCreated wires the buttons and starts an asynchronous load of the playlist
 * detail. When the load completes, it builds the view model, queues the artwork and syncs the
 * follow button. Until then, the play, share and follow handlers do nothing.
 */
using System;
using System.Threading;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ProgressiveImageDownloader = IxsaZo.Android.ProgressiveImage.ProgressiveImageDownloader;

namespace IxsaZo.Android.UI
{
	public class PlaylistEndDialog : BaseDialogFragment
	{
		const string PlaylistIdKey = "PlaylistIdKey";

		Views.FrescoProgressiveView artworkImageView;
		TextView descriptionLabel;
		ViewGroup playContainer;
		Views.FollowButton followButton;
		Button shareButton;
		ImageButton closeButton;

		/// <summary>
		/// Its token is captured by LoadPlaylistDetails, so a load that finishes after OnDestroy is
		/// dropped instead of touching the views.
		/// </summary>
		CancellationTokenSource lifecycleCts;

		PlaylistEndViewModel viewModel;

		IxsaZoAPI Api => IxsaZoApplication.Instance.Api;

		public static PlaylistEndDialog Create(long playlistId)
		{
			var args = new Bundle();
			args.PutLong(PlaylistIdKey, playlistId);

			return new PlaylistEndDialog
			{
				Arguments = args
			};
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			lifecycleCts = new CancellationTokenSource();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			lifecycleCts.Cancel();
			lifecycleCts.Dispose();
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = base.OnCreateDialog(savedInstanceState);
			// Removes the dialog window's title bar so only the inflated layout is shown.
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			return dialog;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.playlist_end_view, container, false);

			artworkImageView = view.FindViewById<Views.FrescoProgressiveView>(Resource.Id.artwork_image_view);
			descriptionLabel = view.FindViewById<TextView>(Resource.Id.description_label);
			playContainer = view.FindViewById<ViewGroup>(Resource.Id.play_container);
			followButton = view.FindViewById<Views.FollowButton>(Resource.Id.follow_button);
			shareButton = view.FindViewById<Button>(Resource.Id.share_button);
			closeButton = view.FindViewById<ImageButton>(Resource.Id.close_button);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			closeButton.Click += (sender, args) =>
			{
				Dismiss();
			};
			shareButton.Click += (sender, e) =>
			{
				// Clicks that arrive before the playlist has loaded are ignored.
				if (viewModel == null)
				{
					return;
				}

				ShareHelper.BuildShareIntents(BuildShareObject, Activity, "playlist");
				ShareHelper.StartShareActivity();
			};
			playContainer.Click += (sender, e) =>
			{
				if (viewModel == null)
				{
					return;
				}

				viewModel.Play();
				// The play action runs before the dialog closes.
				Dismiss();
			};
			followButton.CheckedChange += (sender, e) =>
			{
				// Setting Checked from code at the end of LoadPlaylistDetails also raises this
				// event. In that case the new value equals IsFollowing, so no toggle happens; only
				// a user change that differs from the model toggles following.
				if (viewModel == null || viewModel.IsFollowing == e.IsChecked)
				{
					return;
				}

				viewModel.ToggleFollowing();
			};
			LoadPlaylistDetails();
		}

		ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
		{
			// Returns null while the playlist has not loaded yet.
			if (viewModel?.Playlist == null)
			{
				return null;
			}

			var urlString = viewModel.Playlist?.ShareUri.AbsoluteUri;
			// As with channel sharing, facebook gets the bare URL while other targets get the
			// localized message followed by the URL.
			var messageString = (shareTarget == "facebook") ? urlString : $"{Resources.GetString(Resource.String.share_playlist_message, viewModel.Playlist.Name, networkName)} {urlString}";
			var subject = Resources.GetString(Resource.String.share_playlist_subject, viewModel.Playlist.Name, networkName);
			return new ShareHelper.ShareObject(messageString, subject);
		}

		async void LoadPlaylistDetails()
		{
			var playlistId = Arguments.GetLong(PlaylistIdKey);
			// The token is read before the await so it stays valid even after OnDestroy disposes
			// the source.
			var lifecycleToken = lifecycleCts.Token;

			try
			{
				// The same token is handed to the API call inside the retry policy and to
				// BackgroundableOperation.Perform.
				var playlist = await BackgroundableOperation.Perform(
					token => IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => Api.GetPlaylistDetail(playlistId, token)),
					lifecycleToken);

				// Even when the call succeeds, a cancelled token means the dialog is already
				// destroyed, so its views are left alone.
				if (lifecycleToken.IsCancellationRequested)
				{
					return;
				}

				viewModel = new PlaylistEndViewModel(playlist);

				var imageSideLength = Resources.GetDimensionPixelSize(Resource.Dimension.playlist_end_search_artwork_image_size);
				// Requests the "default" image variant at the artwork's pixel size. The
				// null-conditional leaves imageUrl null when no URI is returned.
				var imageUrl = playlist.GetSizedImageUri(imageSideLength, "default")?.ToString();
				ProgressiveImageDownloader.Instance.QueueImageLoading(imageUrl, Com.Facebook.Imagepipeline.Common.Priority.Medium, artworkImageView);

				// Syncs the button to the loaded state. The guard in the CheckedChange handler
				// keeps this from toggling following.
				followButton.Checked = viewModel.IsFollowing;
			}
			catch (OperationCanceledException)
			{
			}
		}
	}
}
