/*
 * Shows a bottom-sheet menu for one channel with play/stop, go to channel, favorite and share
 * options. Create stores the channel id and a live flag in the fragment arguments. OnCreateView
 * binds the views. OnViewCreated looks up the channel in the application, shows the live label,
 * fills in the image, name, favorite state and play state, and wires the click handlers. Each
 * option closes the sheet before running its action. OnDestroyView detaches the same handlers.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.Graphics.Drawable;
using Android.Views;
using Android.Widget;
using IxsaZo.Playback;
using IxsaZo.Support;

namespace IxsaZo.Android.UI
{
	using Activities;
	using Api;
	using Playback;
	using ProgressiveImage;
	using Support;
	using Views;
	using AppsFlyer = Com.Appsflyer.AppsFlyerLib;

	public class ChannelCellContextMenu : BottomSheetDialogFragment
	{
		/// <summary>
		/// Bundle keys for the arguments written by Create and read back in OnViewCreated.
		/// </summary>
		const string ChannelIdKey = "ChannelCellContextMenu.channelId";
		const string IsLiveKey = "ChannelCellContextMenu.isLive";

		FrescoProgressiveView channelImageView;
		TextView channelNameLabel;
		LinearLayout playChannelContainer;
		ImageView playPauseImageView;
		TextView playPauseTextView;
		View onAirLabel;
		LinearLayout goToChannelContainer;
		LinearLayout favoritesContainer;
		ImageView favoritesImageView;
		TextView favoritesTextView;
		LinearLayout shareContainer;

		/// <summary>
		/// Stays null until OnViewCreated resolves it, and every property below that reads it
		/// depends on that lookup having succeeded.
		/// </summary>
		IxsaZoAPI.Channel channel;

		/// <summary>
		/// Values go into Arguments rather than fields because the framework restores Arguments
		/// when it recreates the fragment. isLive only controls the on-air label.
		/// </summary>
		public static ChannelCellContextMenu Create(long channelId, bool isLive = false)
		{
			var args = new Bundle();
			args.PutLong(ChannelIdKey, channelId);
			args.PutBoolean(IsLiveKey, isLive);

			return new ChannelCellContextMenu
			{
				Arguments = args
			};
		}

		/// <summary>
		/// Resolves channel.Key relative to the website base URI, using System.Uri's
		/// relative-resolution rules.
		/// </summary>
		public Uri ChannelUriToShare => new Uri(App.WebsiteUri, channel.Key);

		IxsaZoApplication App => ((Application)Activity.Application).App;

		AudioPlayer AudioPlayer => App.AudioPlayer;

		bool IsFavorite => App.ChannelIsFavorite(channel);

		/// <summary>
		/// True only when the current channel id matches, the player is in radio context and its
		/// state is anything but Idle. A null CurrentChannel makes the id comparison false.
		/// </summary>
		bool IsPlaying => AudioPlayer.CurrentChannel?.Id == channel.Id && AudioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio && AudioPlayer.State != BaseAudioPlayer.PlayerState.Idle;

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = base.OnCreateDialog(savedInstanceState);

			// Forces the sheet into the expanded state each time it is shown, so the whole menu is
			// visible at once.
			dialog.ShowEvent += (sender, args) =>
			{
				var frameLayout = dialog.FindViewById<FrameLayout>(Resource.Id.design_bottom_sheet);
				BottomSheetBehavior.From(frameLayout).State = BottomSheetBehavior.StateExpanded;
			};

			return dialog;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.ChannelCellContextMenu, container, false);

			channelImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.channel_image_view);
			channelNameLabel = view.FindViewById<TextView>(Resource.Id.channel_name_label);
			playChannelContainer = view.FindViewById<LinearLayout>(Resource.Id.play_channel_container);
			playPauseImageView = view.FindViewById<ImageView>(Resource.Id.play_pause_image_view);
			playPauseTextView = view.FindViewById<TextView>(Resource.Id.play_pause_text_view);
			onAirLabel = view.FindViewById(Resource.Id.on_air_label);
			goToChannelContainer = view.FindViewById<LinearLayout>(Resource.Id.go_to_channel_container);
			favoritesContainer = view.FindViewById<LinearLayout>(Resource.Id.favorites_container);
			favoritesImageView = view.FindViewById<ImageView>(Resource.Id.favorites_image_view);
			favoritesTextView = view.FindViewById<TextView>(Resource.Id.favorites_text_view);
			shareContainer = view.FindViewById<LinearLayout>(Resource.Id.share_container);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			var channelId = Arguments.GetLong(ChannelIdKey);
			channel = App.GetChannel(channelId);
			// An unknown id closes the menu before any handlers are attached. The later removals
			// in OnDestroyView are then harmless no-ops.
			if (channel == null)
			{
				Dismiss();
				return;
			}

			var isLive = Arguments.GetBoolean(IsLiveKey);

			onAirLabel.Visibility = isLive ? ViewStates.Visible : ViewStates.Gone;

			PopulateInfo();

			// The Dismiss handlers are added first, so on each click the sheet closes before the
			// action handler runs. Because the sheet closes, the icons are not refreshed after a
			// click.
			playChannelContainer.Click += Dismiss;
			goToChannelContainer.Click += Dismiss;
			favoritesContainer.Click += Dismiss;
			shareContainer.Click += Dismiss;

			playChannelContainer.Click += PlayPauseChannelClicked;
			goToChannelContainer.Click += GoToChannelClicked;
			favoritesContainer.Click += ToggleFavoritesClicked;
			shareContainer.Click += ShareClicked;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Method-group delegates compare equal to the ones added in OnViewCreated, so these
			// removals detach exactly those handlers.
			playChannelContainer.Click -= Dismiss;
			goToChannelContainer.Click -= Dismiss;
			favoritesContainer.Click -= Dismiss;
			shareContainer.Click -= Dismiss;

			playChannelContainer.Click -= PlayPauseChannelClicked;
			goToChannelContainer.Click -= GoToChannelClicked;
			favoritesContainer.Click -= ToggleFavoritesClicked;
			shareContainer.Click -= ShareClicked;
		}

		void PopulateInfo()
		{
			var imageSideLength = Resources.GetDimensionPixelSize(Resource.Dimension.channel_cell_context_menu_channel_image_size);
			// Prefers the label-less artwork and falls back to the default image, scaled to the
			// menu's pixel size.
			var imageUrl = IxsaZoAPI.GetProportionallyScaledImageUri(channel.LabelLessImageUrlString ?? channel.DefaultImageUrlString, imageSideLength).ToString();

			ProgressiveImageDownloader.Instance.QueueImageLoading(imageUrl, Com.Facebook.Imagepipeline.Common.Priority.Medium, channelImageView);
			channelNameLabel.Text = channel.Name;

			UpdateFavorites();
			UpdatePlayPause();
		}

		void UpdateFavorites()
		{
			// The heart icon and its text both follow App.ChannelIsFavorite for the current
			// channel.
			favoritesImageView.SetImageDrawable(VectorDrawableCompat.Create(Resources, IsFavorite ? Resource.Drawable.heart : Resource.Drawable.empty_heart, Activity.Theme));
			favoritesTextView.SetText(IsFavorite ? Resource.String.home_channel_indicator_on : Resource.String.channel_menu_favorite);
		}

		void UpdatePlayPause()
		{
			// Shows stop while IsPlaying is true and play otherwise, matching what
			// PlayPauseChannelClicked will do.
			playPauseImageView.SetImageDrawable(VectorDrawableCompat.Create(Resources, IsPlaying ? Resource.Drawable.stop_button : Resource.Drawable.play_button, Activity.Theme));
			playPauseTextView.SetText(IsPlaying ? Resource.String.context_menu_stop : Resource.String.context_menu_play);
		}

		void PlayPauseChannelClicked(object sender, EventArgs e)
		{
			if (IsPlaying)
			{
				AudioPlayer.Stop();
			}
			else
			{
				TuneIn();
			}
		}

		void TuneIn()
		{
			// Navigates to the play route, then tells MainActivity not to auto-expand the player,
			// then logs the tune-in to both analytics services.
			Support.Util.Go(Route.PlayChannel(channel.Id));
			((MainActivity)Activity).AutoExpandPlayer(false);

			FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.ChannelDetail, FlurryHelper.Items.Channel);
			AppsFlyer.Instance.TrackEvent(Context, "channel_tune_in", null);
		}

		void GoToChannelClicked(object sender, EventArgs e)
		{
			Support.Util.Go(Route.ChannelSearch(channel.Id));
		}

		void ToggleFavoritesClicked(object sender, EventArgs e)
		{
			// The message is chosen before ToggleFavorite runs, because IsFavorite flips
			// afterwards. A channel that is currently a favorite therefore gets the unfavorited
			// message.
			var message = Resources.GetString(IsFavorite ? Resource.String.channel_menu_unfavorited_message : Resource.String.channel_menu_favorited_message, channel.Name);

			App.ToggleFavorite(channel);

			Toast.MakeText(Activity, message, ToastLength.Short).Show();
		}

		void ShareClicked(object sender, EventArgs e)
		{
			// Passes BuildShareObject as the callback that produces the text for each share
			// target.
			ShareHelper.BuildShareIntents(BuildShareObject, Activity, "channel");
			ShareHelper.StartShareActivity();
		}

		ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
		{
			var urlString = ChannelUriToShare.AbsoluteUri;
			// The facebook target receives only the URL. Every other target gets the localized
			// message with the channel and network names, followed by the URL.
			var messageString = (shareTarget == "facebook") ? urlString : $"{Resources.GetString(Resource.String.share_default_message, channel.Name, networkName)} {urlString}";
			var subjectString = Resources.GetString(Resource.String.share_default_subject, channel.Name, networkName);

			return new ShareHelper.ShareObject(messageString, subjectString);
		}

		/// <summary>
		/// Matches the EventHandler signature so the parameterless Dismiss can be attached to
		/// Click.
		/// </summary>
		void Dismiss(object sender, EventArgs e)
		{
			Dismiss();
		}
	}
}
