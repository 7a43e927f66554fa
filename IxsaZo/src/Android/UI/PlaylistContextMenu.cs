/*
 * Shows a bottom sheet of play, open, follow and share actions for one playlist, backed by a
 * PlaylistMenuViewModel built in OnCreate from the id stored in Arguments. After Init, a
 * PropertyChanged for Playlist runs PopulateInfo, which fills the header and sets the action rows
 * visible. Each tap calls the matching view model method and then closes the sheet. Follow and
 * unfollow results come back as view model events, shown as a toast or as an undo snackbar on the
 * host activity. The host reference is set in OnAttach and cleared in OnDetach, and the view model
 * is disposed in OnDestroy.
 */
using System;
using System.ComponentModel;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;
using IxsaZo.Android.ViewModels;
using IxsaZo.Api;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.Graphics.Drawable;
using Android.Views;
using Android.Widget;
using ProgressiveImageDownloader = IxsaZo.Android.ProgressiveImage.ProgressiveImageDownloader;

namespace IxsaZo.Android.UI
{
	/// <summary>
	/// Bottom sheet of actions for one playlist. The host must be a MainActivity, and the playlist
	/// id is passed through Arguments.
	/// </summary>
	public class PlaylistContextMenu : BottomSheetDialogFragment
	{
		/// <summary>
		/// Key for the playlist id in Arguments. Android restores Arguments when it recreates the
		/// fragment, so OnCreate can rebuild the view model from this key.
		/// </summary>
		const string PlaylistIdKey = "PlaylistContextMenu.playlistId";

		Views.FrescoProgressiveView playlistImageView;
		TextView playlistNameLabel;
		LinearLayout playPlaylistContainer;
		ImageView playPauseImageView;
		TextView playPauseTextView;
		LinearLayout goToPlaylistContainer;
		ViewGroup followContainer;
		ImageView followedImageView;
		TextView followTextView;
		LinearLayout shareContainer;

		/// <summary>
		/// Lives from OnCreate to OnDestroy, so it spans any recreation of the view in between.
		/// </summary>
		PlaylistMenuViewModel viewModel;
		/// <summary>
		/// Set in OnAttach and cleared in OnDetach; the toast, snackbar and share code read it, so
		/// they work only while the fragment is attached.
		/// </summary>
		MainActivity mainActivity;
		/// <summary>
		/// The last undo snackbar shown, kept so the next unfollow can dismiss it before showing
		/// its own.
		/// </summary>
		Snackbar undoSnackbar;

		/// <summary>
		/// Bundle.GetLong returns 0 for a missing key, so building the fragment without this
		/// factory makes OnCreate read playlist id 0.
		/// </summary>
		public static PlaylistContextMenu Create(long playlistId)
		{
			var args = new Bundle();
			args.PutLong(PlaylistIdKey, playlistId);

			return new PlaylistContextMenu
			{
				Arguments = args
			};
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			// The cast throws if the fragment is attached to any other activity type.
			mainActivity = (MainActivity)context;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			mainActivity = null;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Both providers are built from the application instance alone, so the view model gets
			// its data and actions without a reference to this fragment.
			viewModel = new PlaylistMenuViewModel(Arguments.GetLong(PlaylistIdKey),
				new PlaylistMenuViewModel.DataProvider(IxsaZoApplication.Instance), new PlaylistMenuViewModel.ActionProvider(IxsaZoApplication.Instance));
			// These subscriptions are made before Init runs in OnViewCreated, so the first
			// Playlist change already reaches OnPropertyChanged.
			viewModel.PropertyChanged += OnPropertyChanged;
			viewModel.PlaylistFollowed += HandlePlaylistFollowed;
			viewModel.PlaylistUnfollowed += HandlePlaylistUnfollowed;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = base.OnCreateDialog(savedInstanceState);

			// The design_bottom_sheet frame exists only once the dialog is shown, so the sheet is
			// expanded in ShowEvent to open at full height instead of peek height.
			dialog.ShowEvent += (sender, args) =>
			{
				var frameLayout = dialog.FindViewById<FrameLayout>(Resource.Id.design_bottom_sheet);
				BottomSheetBehavior.From(frameLayout).State = BottomSheetBehavior.StateExpanded;
			};

			return dialog;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.PlaylistContextMenu, container, false);

			playlistImageView = view.FindViewById<Views.FrescoProgressiveView>(Resource.Id.playlist_artwork_image_view);
			playlistNameLabel = view.FindViewById<TextView>(Resource.Id.playlist_name_label);
			playPlaylistContainer = view.FindViewById<LinearLayout>(Resource.Id.playback_container);
			playPauseImageView = view.FindViewById<ImageView>(Resource.Id.play_pause_image_view);
			playPauseTextView = view.FindViewById<TextView>(Resource.Id.play_pause_text_view);
			goToPlaylistContainer = view.FindViewById<LinearLayout>(Resource.Id.go_to_playlist_container);
			followContainer = view.FindViewById<ViewGroup>(Resource.Id.follow_container);
			followedImageView = view.FindViewById<ImageView>(Resource.Id.follow_image_view);
			followTextView = view.FindViewById<TextView>(Resource.Id.follow_text_view);
			shareContainer = view.FindViewById<LinearLayout>(Resource.Id.share_container);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Action handlers are subscribed before Dismiss here, so each action runs before the
			// sheet closes.
			playPlaylistContainer.Click += PlayPausePlaylistClicked;
			goToPlaylistContainer.Click += GoToPlaylistClicked;
			followContainer.Click += ToggleFollowedClicked;
			shareContainer.Click += ShareClicked;

			playPlaylistContainer.Click += Dismiss;
			goToPlaylistContainer.Click += Dismiss;
			followContainer.Click += Dismiss;
			shareContainer.Click += Dismiss;

			// Init runs after the click handlers are wired.
			viewModel.Init();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Each removal matches an addition in OnViewCreated, detaching both the actions and
			// Dismiss from containers that belong to the view being torn down.
			playPlaylistContainer.Click -= PlayPausePlaylistClicked;
			goToPlaylistContainer.Click -= GoToPlaylistClicked;
			followContainer.Click -= ToggleFollowedClicked;
			shareContainer.Click -= ShareClicked;

			playPlaylistContainer.Click -= Dismiss;
			goToPlaylistContainer.Click -= Dismiss;
			followContainer.Click -= Dismiss;
			shareContainer.Click -= Dismiss;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			viewModel.Dispose();
		}

		void Dismiss(object sender, EventArgs e)
		{
			// Allowing state loss keeps a tap that arrives after the activity saved its state from
			// throwing.
			DismissAllowingStateLoss();
		}

		void PopulateInfo()
		{
			// The action rows become visible only once playlist data has arrived and populated the
			// sheet.
			playPlaylistContainer.Visibility = ViewStates.Visible;
			goToPlaylistContainer.Visibility = ViewStates.Visible;
			followContainer.Visibility = ViewStates.Visible;
			shareContainer.Visibility = ViewStates.Visible;

			// The artwork is requested scaled to this pixel size, using only
			// DefaultImageUrlString, with no label-less image to prefer.
			var imageSideLength = Resources.GetDimensionPixelSize(Resource.Dimension.playlist_cell_context_menu_playlist_image_size);
			var imageUrl = IxsaZoAPI.GetProportionallyScaledImageUri(viewModel.Playlist.DefaultImageUrlString, imageSideLength).ToString();

			ProgressiveImageDownloader.Instance.QueueImageLoading(imageUrl, Com.Facebook.Imagepipeline.Common.Priority.Medium, playlistImageView);
			playlistNameLabel.Text = viewModel.Playlist.Name;

			UpdateFollowed();
			UpdatePlayPause();
		}

		/// <summary>
		/// Icon and label show the action a tap would take: while followed, the unfollow icon and
		/// the unfollow text; otherwise the follow pair.
		/// </summary>
		void UpdateFollowed()
		{
			followedImageView.SetImageDrawable(VectorDrawableCompat.Create(Resources, viewModel.IsFollowed ? Resource.Drawable.library_unfollow_normal : Resource.Drawable.library_follow_normal, Activity.Theme));
			followTextView.SetText(viewModel.IsFollowed ? Resource.String.playlist_unfollow : Resource.String.playlist_follow);
		}

		/// <summary>
		/// Like UpdateFollowed, it shows the next action, pause while the view model reports
		/// playing and play otherwise. It is called only from PopulateInfo, so it refreshes only
		/// when Playlist changes.
		/// </summary>
		void UpdatePlayPause()
		{
			playPauseImageView.SetImageDrawable(VectorDrawableCompat.Create(Resources, viewModel.IsPlaying ? Resource.Drawable.library_pause_normal : Resource.Drawable.library_play_normal, Activity.Theme));
			playPauseTextView.SetText(viewModel.IsPlaying ? Resource.String.playlist_context_menu_pause : Resource.String.playlist_context_menu_play);
		}

		void PlayPausePlaylistClicked(object sender, EventArgs e)
		{
			viewModel.TogglePlayback();
		}

		void GoToPlaylistClicked(object sender, EventArgs e)
		{
			// Routes by the loaded playlist's id. This row becomes visible only in PopulateInfo,
			// after Playlist has been set.
			Support.Util.Go(Route.Playlist(viewModel.Playlist.Id));
		}

		void ToggleFollowedClicked(object sender, EventArgs e)
		{
			// The follow row is not redrawn here; HandlePlaylistFollowed and
			// HandlePlaylistUnfollowed respond to the view model's events instead.
			viewModel.ToggleFollow();
		}

		/// <summary>
		/// A follow is confirmed with a short toast that carries the playlist name and offers no
		/// undo, unlike an unfollow.
		/// </summary>
		void HandlePlaylistFollowed(IxsaZoAPI.Playlist playlist)
		{
			var message = Resources.GetString(Resource.String.playlist_followed_message, playlist.Name);
			Toast.MakeText(mainActivity, message, ToastLength.Short).Show();
		}

		public void HandlePlaylistUnfollowed(IxsaZoAPI.Playlist playlist)
		{
			var rootView = mainActivity.FindViewById(global::Android.Resource.Id.Content);

			// Only one undo snackbar is kept; a new unfollow replaces the previous one.
			undoSnackbar?.Dismiss();

			// The snackbar is attached to the activity's content view rather than this sheet,
			// which has already been dismissed by the tap.
			undoSnackbar = Snackbar.Make(rootView, Resources.GetString(Resource.String.playlist_unfollowed_message, playlist.Name), Snackbar.LengthShort);
			// Undo follows the same playlist again through viewModel.Follow, passing false as its
			// argument.
			undoSnackbar.SetAction(Resource.String.undo_delete, _ =>
			{
				viewModel.Follow(false);
			});
			SnackbarHelper.ApplyTheme(undoSnackbar, Activity);
			undoSnackbar.Show();
		}

		void ShareClicked(object sender, EventArgs e)
		{
			// BuildShareObject is passed uncalled, as a delegate, so a message can be built for
			// each network name and optional target.
			ShareHelper.BuildShareIntents(BuildShareObject, mainActivity, "playlist");
			ShareHelper.StartShareActivity();
		}

		ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
		{
			// For shareTarget "facebook" the message is the bare URL. For any other value, null
			// included, it is share_playlist_message filled with the playlist name and network
			// name, then a space, then the URL.
			var urlString = viewModel.PlaylistUriToShare.AbsoluteUri;
			var messageString = (shareTarget == "facebook") ? urlString : $"{Resources.GetString(Resource.String.share_playlist_message, viewModel.Playlist.Name, networkName)} {urlString}";
			var subjectString = Resources.GetString(Resource.String.share_playlist_subject, viewModel.Playlist.Name, networkName);
			return new ShareHelper.ShareObject(messageString, subjectString);
		}

		void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// Only a change to Playlist refills the sheet; other property changes are ignored
				// here.
				case nameof(viewModel.Playlist):
					PopulateInfo();
					break;
			}
		}

		void Finish()
		{
			mainActivity.AutoExpandPlayer(false);
		}
	}
}
