/*
 * A layout that shows the companion content for an audio ad. The content is either an HTML snippet
 * in a WebView or a progressively loaded image, with a fallback image when either cannot be shown.
 * The view also has a remove-ads label, collapse and play/pause buttons, and a progress bar with
 * time labels. Initialize inflates the layout, finds the children and wires taps to log an
 * interaction and raise this view's events. The AdDuration, AdCurrentTime and IsPlaying setters go
 * through OnPropertyChanged, which refreshes either the progress display or the play/pause icon.
 * The two companion setters switch child visibility before loading, and any load failure ends in
 * DisplayFallbackImageView.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Support;
using Com.Facebook.Imagepipeline.Common;
using IxsaZo.Android.ProgressiveImage;
using static IxsaZo.Support.FlurryHelper;
using static IxsaZo.Support.ExtensionMethods;
using System.Runtime.CompilerServices;

#pragma warning disable 67

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.AudioAdCompanionView"), UsedImplicitly]
    public class AudioAdCompanionView: RelativeLayout
    {
        public event EventHandler RemoveAdsClicked;
        public event EventHandler FallbackAdClicked;
        public event EventHandler CollapseClicked;
        public event EventHandler PlayPauseClicked;
        public event EventHandler CompanionImageClicked;

        /// <summary>
        /// Stored before Initialize runs, because Initialize inflates the layout with it.
        /// </summary>
        private readonly Context context;
        private RelativeLayout adContainer;
        private WebView companionAdWebView;
        private FrescoProgressiveView companionAdImageView;
        private ImageView fallbackCompanionAdImageView;
        private TextView removeAdsLabel;
        private TextView currentTimeLabel, durationLabel;
        private ProgressBar progressBar;
        private ImageButton playPauseImageButton;
        private RelativeLayout collapsePlayerButtonContainer;
        /// <summary>
        /// Null means unknown. UpdateProgress hides all progress widgets until both this and the
        /// current time have values.
        /// </summary>
        private TimeSpan? adDuration;
        private TimeSpan? adCurrentTime;
        private bool isPlaying;

        private readonly Logger logger = LogManager.GetLogger("AudioAdCompanionView");

        public AudioAdCompanionView(Context context, IAttributeSet attributes): base(context, attributes)
        {
            this.context = context;
            Initialize();
        }

        public AudioAdCompanionView(Context context): base(context)
        {
            this.context = context;
            Initialize();
        }

        public TimeSpan? AdDuration
        {
            // The getter is private, so outside code can only push values in.
            private get => adDuration;
            set
            {
                // Nullable equality treats two nulls as equal, so clearing an already cleared
                // value triggers no refresh.
                if (adDuration == value) return;
                adDuration = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? AdCurrentTime
        {
            private get => adCurrentTime;
            set
            {
                if (adCurrentTime == value) return;
                adCurrentTime = value;
                OnPropertyChanged();
            }
        }

        public bool IsPlaying
        {
            private get => isPlaying;
            set
            {
                if (isPlaying == value) return;
                isPlaying = value;
                OnPropertyChanged();
            }
        }

        public ViewGroup AdContainer => adContainer;

        public string CompanionHtmlSnippet
        {
            set
            {
                // Shows the WebView and hides both image views first, so content from an earlier
                // image load does not stay on screen.
                adContainer.Visibility = ViewStates.Visible;
                fallbackCompanionAdImageView.Visibility = ViewStates.Gone;
                companionAdWebView.Visibility = ViewStates.Visible;
                companionAdImageView.Visibility = ViewStates.Gone;

                try
                {
                    // Only exceptions thrown by this call reach the catch below.
                    companionAdWebView.LoadDataWithBaseURL(null, value, "text/html", "UTF-8", null);
                } catch(Exception e)
                {
                    logger.ErrorException("Something went wrong loading the HTML snippet, using fallback.", e);
                    DisplayFallbackImageView();
                }
            }
        }

        public string CompanionImageUrl
        {
            set
            {
                adContainer.Visibility = ViewStates.Visible;
                fallbackCompanionAdImageView.Visibility = ViewStates.Gone;
                companionAdWebView.Visibility = ViewStates.Gone;
                companionAdImageView.Visibility = ViewStates.Visible;

                // Only absolute URIs are loaded. A null, relative or malformed string such as
                // "/ad.png" goes straight to the fallback image.
                if (Uri.TryCreate(value, UriKind.Absolute, out Uri uri))
                {
                    // DisplayFallbackImageView is passed as a callback for the downloader to
                    // invoke.
                    ProgressiveImageDownloader.Instance.QueueImageLoading(uri.AbsoluteUri, Priority.Medium,
                        companionAdImageView, null, DisplayFallbackImageView);
                }
                else
                {
                    DisplayFallbackImageView();
                }
            }
        }

        private void Initialize()
        {
            // Passing this as the root attaches the inflated layout to this view, so the lookups
            // below search its own children.
            var view = Inflate(context, Resource.Layout.AudioAdCompanionView, this);
            adContainer = view.FindViewById<RelativeLayout>(Resource.Id.audio_ad_container);
            companionAdWebView = view.FindViewById<WebView>(Resource.Id.companion_ad_webview);
            companionAdImageView = view.FindViewById<FrescoProgressiveView>(Resource.Id.companion_ad_imageview);
            fallbackCompanionAdImageView = view.FindViewById<ImageView>(Resource.Id.fallback_companion_ad_imageview);
            removeAdsLabel = view.FindViewById<TextView>(Resource.Id.remove_ads_label);
            currentTimeLabel = view.FindViewById<TextView>(Resource.Id.current_time_label);
            durationLabel = view.FindViewById<TextView>(Resource.Id.duration_label);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            playPauseImageButton = view.FindViewById<ImageButton>(Resource.Id.play_pause_button);
            collapsePlayerButtonContainer = view.FindViewById<RelativeLayout>(Resource.Id.collapse_player_button_container);

            // All three banner taps log the same TapCompanionBanner action but raise different
            // events, each with this view as sender and null args.
            removeAdsLabel.Click += (s, a) =>
            {
                AudioAdBlockInteractionEvent.LogEvent(UserActions.TapCompanionBanner);
                RemoveAdsClicked?.Invoke(this, null);
            };

            fallbackCompanionAdImageView.Click += (s, a) =>
            {
                AudioAdBlockInteractionEvent.LogEvent(UserActions.TapCompanionBanner);
                FallbackAdClicked?.Invoke(this, null);
            };

            companionAdImageView.Click += (s, a) =>
            {
                AudioAdBlockInteractionEvent.LogEvent(UserActions.TapCompanionBanner);
                CompanionImageClicked?.Invoke(this, null);
            };

            // These two lookups are null-checked, so the layout may omit these controls. Their
            // events forward the original sender and args.
            if (collapsePlayerButtonContainer != null)
                collapsePlayerButtonContainer.Click += (s, a) => { CollapseClicked?.Invoke(s, a); };
            if (playPauseImageButton != null)
                playPauseImageButton.Click += (s, a) => { PlayPauseClicked?.Invoke(s, a); };

            // At construction both times are null and IsPlaying is false, so the progress widgets
            // start hidden and the play icon is shown.
            UpdateProgress();
            UpdatePlayPauseButton();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The cases must match the property names exactly, because renaming a property without
            // updating its case silently stops its refresh.
            switch(propertyName)
            {
                case "AdDuration":
                case "AdCurrentTime":
                    UpdateProgress();
                    break;
                case "IsPlaying":
                    UpdatePlayPauseButton();
                    break;
            }
        }

        private void UpdateProgress()
        {
            // Returns quietly when the layout lacks any of the progress widgets.
            if (currentTimeLabel == null || durationLabel == null || progressBar == null)
                return;

            if (!AdDuration.HasValue || !AdCurrentTime.HasValue)
            {
                currentTimeLabel.Visibility = ViewStates.Gone;
                durationLabel.Visibility = ViewStates.Gone;
                progressBar.Visibility = ViewStates.Gone;
            }
            else
            {
                currentTimeLabel.Visibility = ViewStates.Visible;
                durationLabel.Visibility = ViewStates.Visible;
                progressBar.Visibility = ViewStates.Visible;

                currentTimeLabel.Text = AdCurrentTime.Value.FormatAsPlaybackTime();
                durationLabel.Text = AdDuration.Value.FormatAsPlaybackTime();

                // ProgressBar takes integers, so both values are in milliseconds. A 30 s ad at
                // 12.5 s gives Max 30000 and Progress 12500.
                progressBar.Max = (int)AdDuration.Value.TotalMilliseconds;
                progressBar.Progress = (int)AdCurrentTime.Value.TotalMilliseconds;
            }
        }

        private void UpdatePlayPauseButton()
        {
            // Shows the pause icon while playing and the play icon otherwise. Nothing happens if
            // the button is absent.
            playPauseImageButton?.SetImageResource(IsPlaying ? Resource.Drawable.icon_pause : Resource.Drawable.icon_play);
        }

        private void DisplayFallbackImageView()
        {
            // Hides the whole ad container, not only the WebView or image, before showing the
            // fallback image.
            adContainer.Visibility = ViewStates.Gone;
            fallbackCompanionAdImageView.Visibility = ViewStates.Visible;
        }
    }
}
