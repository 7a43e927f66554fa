/*
 * Plays a queue of VAST ads through Android MediaPlayer instances while presenting itself to
 * callers as an IMA ads manager. Init builds the playlist from the VAST model and starts
 * preloading the first ad on a second player. Start then fires the content-pause and break-start
 * events, starts a 250 ms polling timer and swaps the preloaded player in as the current one. Each
 * swap in PlayNextAd immediately preloads the following ad, so at most one ad plays while one more
 * prepares. Player callbacks, timer ticks and companion clicks all report through
 * NotifyAdEventListeners, and running out of ads ends in AllAdsCompleted and Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Views;
using IxsaZo.Ads.VAST;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using IxsaZo.Logging;
using IxsaZo.Support;
using Com.Google.Ads.Interactivemedia.V3.Api;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	/// <summary>
	/// Implements the IMA manager interface itself, so IMA-facing callers drive MediaPlayer
	/// playback directly; HavePreparedAd only tells whether a next ad has been dequeued, not
	/// whether its player finished preparing.
	/// </summary>
	public class AdsManager : AdErrorCallbackManager, global::Com.Google.Ads.Interactivemedia.V3.Api.IAdsManager, IHavePreparedAd
	{
		private global::Android.Content.Context context;
		private VASTModel vastModel;
		/// <summary>
		/// Kept free of duplicates by AddAdEventListener; an AdsEventTrackingReporter in this list
		/// is called with the current progress as well as the event.
		/// </summary>
		private readonly IList<global::Com.Google.Ads.Interactivemedia.V3.Api.IAdEventAdEventListener> adEventListeners;
		/// <summary>
		/// Holds only ads not yet given to a player, because PrepareNextAd dequeues them one at a
		/// time; the current and preloading ads are no longer counted.
		/// </summary>
		private Queue<global::Com.Google.Ads.Interactivemedia.V3.Api.IAd> adPlaylist;
		/// <summary>
		/// currentAd and adPlayer describe the playing ad, nextAd and nextAdPlayer the preloading
		/// one; PlayNextAd moves the next pair into the current pair, and the timer's thread-pool
		/// ticks read these too.
		/// </summary>
		private volatile IAd currentAd;
		private volatile IAd nextAd;
		private global::Com.Google.Ads.Interactivemedia.V3.Api.IAdDisplayContainer displayContainer;
		private AudioAdCompanionView audioAdCompanionView;
		private int adWidth;
		private int adHeight;
		private MediaPlayer adPlayer;
		private MediaPlayer nextAdPlayer;
		private volatile bool adPlayerPrepared;
		private volatile bool nextAdPlayerPrepared;
		/// <summary>
		/// Set when the swap happens before the preloaded player finished preparing, so
		/// AdPlayerOnPrepared starts it instead of PlayNextAd.
		/// </summary>
		private volatile bool playOnPrepared;
		private const int AdEventTimerPollRateMs = 250;
		private Timer adEventTimer;
		private AdsEventTrackingReporter adEventReporter;
		/// <summary>
		/// Compared with AdProgress on every tick to decide whether an AdProgress event is due.
		/// </summary>
		private VideoProgressUpdate lastFiredProgress = VideoProgressUpdate.VideoTimeNotReady;
		/// <summary>
		/// Reset to 0 in PlayNextAd so each new ad fires its own quartile events.
		/// </summary>
		private int lastFiredQuartile;
		private readonly Logger logger = LogManager.GetLogger("CustomVastAds.AdsManager");

		public AdsManager()
		{
			adEventListeners = new List<global::Com.Google.Ads.Interactivemedia.V3.Api.IAdEventAdEventListener>();
		}

		[Obsolete("Not used. We control ad breaks manually.")]
		public IList<Java.Lang.Float> AdCuePoints => throw new NotImplementedException();

		public IAd CurrentAd => currentAd;

		public bool IsCustomPlaybackUsed => false;

		public bool HavePreparedAd => nextAd != null;


		/// <summary>
		/// Position and duration are read only once the current player is prepared; a player that
		/// throws while read yields VideoTimeNotReady, so callers never get an exception from here.
		/// </summary>
		public VideoProgressUpdate AdProgress
		{
			get
			{
				if (!adPlayerPrepared)
				{
					logger.Debug("Ad player is not prepared, can't get video update progress yet.");
					return VideoProgressUpdate.VideoTimeNotReady;
				}

				if (adPlayer == null)
				{
					logger.Debug("Don't have ad player, can't get video update progress at the moment.");
					return VideoProgressUpdate.VideoTimeNotReady;
				}

				try
				{
					return new VideoProgressUpdate(adPlayer.CurrentPosition, adPlayer.Duration);
				}
				catch (Exception ex)
				{
					logger.WarnException("Ad player is in some invalid state while we think it is prepared, can't get video update progress.", ex);
					return VideoProgressUpdate.VideoTimeNotReady;
				}
			}
		}

		/// <summary>
		/// Only an AudioAdCompanionView is kept and any other ViewGroup becomes null. The click
		/// handler moves from the old view to the new one so a view is never subscribed twice, and
		/// an ad already playing gets its companion shown at once.
		/// </summary>
		public ViewGroup AdContainer
		{
			get => audioAdCompanionView;
			set
			{
				if (audioAdCompanionView != null)
				{
					audioAdCompanionView.CompanionImageClicked -= AudioAdCompanionViewOnCompanionImageClicked;
				}

				audioAdCompanionView = value as AudioAdCompanionView;
				if (audioAdCompanionView != null)
				{
					audioAdCompanionView.CompanionImageClicked += AudioAdCompanionViewOnCompanionImageClicked;
				}

				if (currentAd != null)
				{
					UpdateCompanionAdUIForCurrentAd();
				}
			}
		}

		public void Init()
		{
			// NOTE Don't need to do anything here now that VAST is received as its own object. In fact, this method can eventually go away.
		}

		[Obsolete("Not using custom render settings.")]
		public void Init(IAdsRenderingSettings renderSettings)
		{
			Init();
		}

		/// <summary>
		/// Must run before Start: it stores the model and the width and height used for companion
		/// lookups, registers the tracking reporter, fills the playlist and begins preloading the
		/// first ad. Failures are logged and rethrown.
		/// </summary>
		public void Init(VASTModel model, IAdDisplayContainer displayContainer, int adWidth, int adHeight, Context context)
		{
			try
			{
				logger.Info($"Initializing manager with {model?.GetAdList()?.Count} ads.");
				Init();

				vastModel = model;
				this.context = context;
				this.displayContainer = displayContainer;
				this.adWidth = adWidth;
				this.adHeight = adHeight;
				// Assigned through the setter so the companion click handler is attached.
				AdContainer = displayContainer?.AdContainer;

				adEventReporter = new AdsEventTrackingReporter(vastModel);
				AddAdEventListener(adEventReporter);

				adPlaylist = new Queue<IAd>(vastModel.GetAdList());

				PrepareNextAd();
			}
			catch (Exception ex)
			{
				logger.ErrorException("Error initializing manager.", ex);
				throw;
			}
		}

		/// <summary>
		/// Stops polling, tells listeners to resume content and end the break, then releases the
		/// current player and the timer; PlayNextAd calls this once the playlist is empty.
		/// </summary>
		public void Destroy()
		{
			logger.Debug("Destroying manager, requesting content resume...");
			StopAdTracking();
			NotifyAdEventListeners(AdEventAdEventType.ContentResumeRequested);
			NotifyAdEventListeners(AdEventAdEventType.AdBreakEnded);
			Dispose();
		}

		public void DiscardAdBreak()
		{
			// NOTE I think this is equivalent
			Destroy();
		}

		public void Pause()
		{
			logger.Debug("Pausing ad playback.");
			adPlayer?.Pause();
			NotifyAdEventListeners(AdEventAdEventType.Paused);
		}

		public void Resume()
		{
			logger.Debug("Resuming ad playback.");
			adPlayer?.Start();
			NotifyAdEventListeners(AdEventAdEventType.Resumed);
		}

		[Obsolete("Ad skipping not implemented.")]
		public void Skip()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Relies on Init having set nextAd; without one, PlayNextAd immediately sends
		/// AllAdsCompleted and destroys the manager.
		/// </summary>
		public void Start()
		{
			logger.Debug("Start ad playback.");
			// Counts only ads still queued, so the ad preloaded by Init is excluded; for example
			// three VAST ads give "2". With no playlist the value is null.
			var dict = new Dictionary<string, string> { { "NumAdsQueuedInManager", adPlaylist?.Count.ToString() } };
			NotifyAdEventListeners(new AdEvent(null, dict, AdEventAdEventType.ContentPauseRequested));
			NotifyAdEventListeners(new AdEvent(null, dict, AdEventAdEventType.AdBreakStarted));

			// NOTE IxsaZo code expects 'Started' event to fire before impression begins.
			// but since we don't have a delay to load the ad before playing it, start tracking
			// and playback instantly
			StartAdTracking();
			PlayNextAd();
		}

		public void AddAdEventListener(IAdEventAdEventListener listener)
		{
			if (!adEventListeners.Contains(listener))
			{
				adEventListeners.Add(listener);
			}
		}

		public void RemoveAdEventListener(IAdEventAdEventListener listener)
		{
			adEventListeners.Remove(listener);
		}

		#region IDisposable Support

		/// <summary>
		/// Hides the base Dispose; after base cleanup it releases the current player and the timer
		/// and detaches the companion click handler.
		/// </summary>
		public new void Dispose()
		{
			logger.Debug("Disposing manager.");

			base.Dispose();
			adPlayer?.Release();
			adEventTimer?.Close();
			adEventTimer?.Dispose();

			if (audioAdCompanionView != null)
			{
				audioAdCompanionView.CompanionImageClicked -= AudioAdCompanionViewOnCompanionImageClicked;
			}
		}
		#endregion

		/// <summary>
		/// One handler serves both players. The current player reaching here means it was swapped
		/// in before it finished preparing, so it starts if a play was requested; the preloading
		/// player reaching here announces Loaded.
		/// </summary>
		private void AdPlayerOnPrepared(object sender, EventArgs e)
		{
			if (sender == adPlayer)
			{
				logger.Debug("adPlayer prepared (probably syncronously).");
				adPlayerPrepared = true;
				if (playOnPrepared)
				{
					logger.Debug("adPlayer starting after being prepared.");
					adPlayer.Start();
					playOnPrepared = false;
				}
			}
			else if (sender == nextAdPlayer)
			{
				logger.Debug("Next ad player prepared.");
				nextAdPlayerPrepared = true;
				NotifyAdEventListeners(AdEventAdEventType.Loaded);
			}
		}

		/// <summary>
		/// Only the current player's completion advances the queue, so each Completed is followed
		/// by a swap to the next ad or by the end of the break.
		/// </summary>
		private void AdPlayerOnCompletion(object sender, EventArgs e)
		{
			if (sender == adPlayer)
			{
				logger.Debug("adPlayer completed.");
				NotifyAdEventListeners(AdEventAdEventType.Completed);
				PlayNextAd();
			}
			else if (sender == nextAdPlayer)
			{
				logger.Warn("nextAdPlayer completed... this shouldn't happen since the next player shouldn't play.");
			}
		}

		/// <summary>
		/// A failing current player is dropped and the next ad takes over; a failing preload is
		/// discarded and PrepareNextAd moves on to the following queued ad, so the failed ad is
		/// skipped.
		/// </summary>
		private void AdPlayerOnError(object sender, MediaPlayer.ErrorEventArgs e)
		{
			if (sender == adPlayer)
			{
				logger.Error($"adPlayer error: What[{e.What}] Extra[{e.Extra}]");
				adPlayer = null;
				PlayNextAd();
			}
			else if (sender == nextAdPlayer)
			{
				logger.Error($"Next ad player error: What[{e.What}] Extra[{e.Extra}]");
				nextAdPlayerPrepared = false;
				PrepareNextAd();
			}
		}

		private void AdPlayerOnInfo(object sender, MediaPlayer.InfoEventArgs e) => logger.Info($"adPlayer Info: What[{e.What}] Extra[{e.Extra}]");

		/// <summary>
		/// Advances the two-player pipeline. With no preloaded ad it ends the break. Otherwise the
		/// next player becomes current and either starts now or, if still preparing, from
		/// AdPlayerOnPrepared; Started is sent either way, then the companion is refreshed and the
		/// following ad preloaded.
		/// </summary>
		private void PlayNextAd()
		{
			adPlayer?.Stop();
			adPlayer?.Release();
			lastFiredQuartile = 0;

			if (nextAd == null)
			{
				logger.Debug("PlayNextAd called without ad (this is normal at the end of last ad), destroying.");
				NotifyAdEventListeners(AdEventAdEventType.AllAdsCompleted);
				Destroy();
				return;
			}

			playOnPrepared = false;
			if (!nextAdPlayerPrepared)
			{
				logger.Debug("nextAdPlayer not prepared, set flag to 'play when prepared' instead of playing now.");
				playOnPrepared = true;
			}

			currentAd = nextAd;
			adPlayer = nextAdPlayer;
			// Carries the preparation state across, so AdProgress stays not-ready until the
			// swapped-in player finishes preparing.
			adPlayerPrepared = nextAdPlayerPrepared;
			nextAd = null;
			nextAdPlayer = null;
			nextAdPlayerPrepared = false;
			if (!playOnPrepared)
			{
				adPlayer.Start();
			}

			NotifyAdEventListeners(AdEventAdEventType.Started);
			UpdateCompanionAdUIForCurrentAd();
			PrepareNextAd();
		}

		/// <summary>
		/// Runs on the UI thread through the Activity; with a context that is not an Activity
		/// nothing is shown and creativeview is not reported. An HTML companion for the current ad
		/// size is preferred, otherwise the image URL is used.
		/// </summary>
		private void UpdateCompanionAdUIForCurrentAd()
		{
			(context as global::Android.App.Activity)?.RunOnUiThread(() =>
			{
				if (audioAdCompanionView == null)
				{
					return;
				}

				if (currentAd == null)
				{
					logger.Error($"{nameof(UpdateCompanionAdUIForCurrentAd)}: currentAd is null.");
					audioAdCompanionView.CompanionImageUrl = null;
				}
				else
				{
					string htmlSnippet = vastModel.GetCompanionHtmlSnippet(currentAd.AdId, adWidth, adHeight);
					if (htmlSnippet != null)
					{
						logger.Debug($"{nameof(UpdateCompanionAdUIForCurrentAd)}: Loading html snippet...");
						audioAdCompanionView.CompanionHtmlSnippet = htmlSnippet;
					}
					else
					{
						logger.Debug($"{nameof(UpdateCompanionAdUIForCurrentAd)}: Loading static image from ad, or fallback...");
						string imageUrl = vastModel.GetCompanionDisplayUrl(currentAd.AdId, adWidth, adHeight);
						logger.Debug($"{nameof(UpdateCompanionAdUIForCurrentAd)}: ImageUrl: {imageUrl}");
						audioAdCompanionView.CompanionImageUrl = imageUrl;
					}
					adEventReporter.OnAdEvent(currentAd.AdId, "creativeview", AdProgress);  // NOTE Manually report creative view since MediaPlayer doesn't give us the preloaded info IMA does, so can't manage this differently easily.
				}
			});
		}

		/// <summary>
		/// Dequeues the next ad into a fresh MediaPlayer wired to the shared handlers. Being async
		/// void, it returns to its caller at the first await that does not finish at once, so
		/// nextAd is set before PlayNextAd continues but preparation ends later and is reported
		/// through AdPlayerOnPrepared.
		/// </summary>
		private async void PrepareNextAd()
		{
			logger.Debug("Preparing next ad if we have one.");
			nextAd = null;
			nextAdPlayerPrepared = false;

			if (adPlaylist.Count <= 0)
			{
				logger.Debug("No ads left, done preparing.");
				return;
			}

			nextAd = adPlaylist.Dequeue();

			// Releases a preload player left over from an attempt that failed.
			nextAdPlayer?.Release();
			nextAdPlayer = new MediaPlayer();
			nextAdPlayer.Completion += AdPlayerOnCompletion;
			nextAdPlayer.Prepared += AdPlayerOnPrepared;
			nextAdPlayer.Error += AdPlayerOnError;
			nextAdPlayer.Info += AdPlayerOnInfo;
			nextAdPlayer.Reset();
			nextAdPlayer.SetAudioStreamType(Stream.Music);
			try
			{
				string adMediaUrl = vastModel.GetLinearMediaFileUrl(nextAd.AdId);
				logger.Debug($"Setting next media player datasource:{adMediaUrl}");
				await nextAdPlayer.SetDataSourceAsync(adMediaUrl);
			}
			catch (Exception ex)
			{
				logger.ErrorException("Something went wrong setting ad data source.", ex);
				// Recursing moves to the following queued ad, so ads whose media URL cannot be set
				// are skipped until one works or the queue empties.
				PrepareNextAd();
				return;
			}

			try
			{
				nextAdPlayer.PrepareAsync();  // NOTE To avoid blocking UI thread since this call is blocking on the current thread.
			}
			catch (Exception ex)
			{
				logger.ErrorException("Something went wrong preparing next ad player.", ex);
			}
		}

		/// <summary>
		/// Reports Clicked and opens the companion click-through in another activity; NewTask is
		/// needed because the stored context may not be an Activity. With no click-through URL it
		/// navigates to the premium route.
		/// </summary>
		private void AudioAdCompanionViewOnCompanionImageClicked(object sender, EventArgs e)
		{
			NotifyAdEventListeners(AdEventAdEventType.Clicked);
			string clickThroughUrl = vastModel.GetCompanionClickThroughUrl(currentAd?.AdId, adWidth, adHeight);
			var uri = clickThroughUrl != null ? global::Android.Net.Uri.Parse(clickThroughUrl) : null;

			if (clickThroughUrl != null)
			{
				var intent = new Intent(Intent.ActionView, uri);
				intent.AddFlags(ActivityFlags.NewTask);
				context.StartActivity(intent);
			}
			else
			{
				logger.Error($"There was a problem parsing the click-through URL <{clickThroughUrl}>, using premium.");
				Support.Util.Go(Route.Premium);
			}
		}

		/// <summary>
		/// Stops any earlier timer first, so repeated calls never leave two timers polling; ticks
		/// arrive on a thread-pool thread every 250 ms.
		/// </summary>
		private void StartAdTracking()
		{
			StopAdTracking();

			adEventTimer = new Timer(AdEventTimerPollRateMs)
			{
				AutoReset = true
			};
			adEventTimer.Elapsed += AdEventTimerOnElapsed;
			adEventTimer.Start();
		}

		private void AdEventTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			TrackQuartileIfNeeded();
			NotifyProgressChangeIfNeeded();
		}

		/// <summary>
		/// Fires AdProgress on any tick where position or duration differs from lastFiredProgress.
		/// </summary>
		private void NotifyProgressChangeIfNeeded()
		{
			if (lastFiredProgress.Duration != AdProgress.Duration || lastFiredProgress.CurrentTime != AdProgress.CurrentTime)
			{
				NotifyAdEventListeners(AdEventAdEventType.AdProgress);
			}
		}

		/// <summary>
		/// Only a quartile above lastFiredQuartile fires, and just the event for the reached value:
		/// if a tick sees 2 right after 0, Midpoint fires and FirstQuartile is never sent for that
		/// ad.
		/// </summary>
		private void TrackQuartileIfNeeded()
		{
			if (adPlayer != null && adPlayer.QuartileReached() > lastFiredQuartile)
			{
				lastFiredQuartile = adPlayer.QuartileReached();
				logger.Debug($"Quartile {lastFiredQuartile} hit and firing.");

				switch (lastFiredQuartile)
				{
					case 1:
						NotifyAdEventListeners(AdEventAdEventType.FirstQuartile);
						break;
					case 2:
						NotifyAdEventListeners(AdEventAdEventType.Midpoint);
						break;
					case 3:
						NotifyAdEventListeners(AdEventAdEventType.ThirdQuartile);
						break;
				}
			}
		}

		/// <summary>
		/// Nulling the field lets StartAdTracking and Dispose treat the timer as absent.
		/// </summary>
		private void StopAdTracking()
		{
			adEventTimer?.Stop();
			adEventTimer?.Close();
			adEventTimer = null;
		}

		/// <summary>
		/// Each event carries whichever ad is current at the moment of the call.
		/// </summary>
		private void NotifyAdEventListeners(AdEventAdEventType adEventType)
		{
			var args = new AdEvent(CurrentAd, null, adEventType);
			NotifyAdEventListeners(args);
		}

		/// <summary>
		/// The tracking reporter receives the current progress with each event; every other
		/// listener gets the plain IMA callback.
		/// </summary>
		private void NotifyAdEventListeners(IAdEvent adEvent)
		{
			adEventListeners.ForEach(listener =>
			{
				if (listener is AdsEventTrackingReporter reporter)
				{
					reporter.OnAdEvent(adEvent, AdProgress);
				}
				else
				{
					listener.OnAdEvent(adEvent);
				}
			});
		}
	}
}
