/*
 * Decides whether a video preroll or midroll ad may play, and signals when a midroll should start
 * or be cached. The decision uses the member's premium state, ad rules taken from the app's ad
 * blocks, and the time since the last ad ended. The in-progress flags and last end time are
 * written into a settings dictionary and read back by LoadSettings once the app's settings are
 * ready. Player property changes drive the signals: track changes can raise MidrollTriggered, and
 * playback time near a track's end raises ShouldCacheAd. Callers bracket each ad with the Initiate
 * and Finished methods so the end time gets stamped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.Playback;

namespace IxsaZo.Ads
{
	public class VideoAdManager : IDisposable
	{
		private const string DateFormat = "o";

		/// <summary>
		/// Keys in the settings dictionary. The flags are stored as their bool text and the end
		/// time in the round-trip "o" format, and LoadSettings parses both back.
		/// </summary>
		private const string PrerollInProgressKey = "VideoAdManager.PrerollInProgress";
		private const string MidrollInProgressKey = "VideoAdManager.MidrollInProgress";
		private const string LastAdEndTimeKey = "VideoAdManager.LastAdEndTime";

		/// <summary>
		/// A midroll is cached once fewer than 60 s of the current track remain, and none is
		/// triggered within 60 s of the player leaving Idle.
		/// </summary>
		private const int MidRollPreloadTimeSeconds = 60;
		private const int MidrollTuneInGraceTimeSeconds = 60;

		public event EventHandler MidrollTriggered;
		public event EventHandler ShouldCacheAd;

		/// <summary>
		/// Assigning replaces the dictionary and immediately reloads the stored ad state from it.
		/// The flag and end-time setters write into this dictionary, so it must be non-null before
		/// they run.
		/// </summary>
		public IDictionary<string, object> Settings
		{
			private get { return settings; }
			set
			{
				settings = value;
				LoadSettings();
			}
		}

		public bool PrerollInProgress
		{
			get { return prerollInProgress; }
			private set
			{
				// The no-change check stops repeated calls from restamping the end time or
				// rewriting settings. Only a change from true to false records the moment the ad
				// ended.
				if (prerollInProgress == value) return;
				prerollInProgress = value;
				if (!prerollInProgress)
					LastAdEndTime = DateTimeOffset.Now;
				Settings [PrerollInProgressKey] = prerollInProgress.ToString ();
			}
		}

		public bool MidrollInProgress
		{
			get { return midrollInProgress; }
			private set
			{
				if (midrollInProgress == value) return;
				midrollInProgress = value;
				if (!midrollInProgress)
					LastAdEndTime = DateTimeOffset.Now;
				Settings [MidrollInProgressKey] = MidrollInProgress.ToString ();
			}
		}

		public bool ShouldPreloadMidroll
		{
			get { return shouldPreloadMidroll; }
			set
			{
				// ShouldCacheAd is raised only on a change from false to true, so the frequent
				// playback-time updates ask for caching once per approach to a track's end.
				if (shouldPreloadMidroll == value) return;
				shouldPreloadMidroll = value;
				if (shouldPreloadMidroll)
					ShouldCacheAd?.Invoke (this, null);
			}
		}

		public bool ShouldPlayPreroll
		{
			get
			{
				// Premium members never get ads. A null member is not treated as premium here.
				if (member?.PremiumIsActive () == true)
					return false;

				// A midroll flag that is still set, including one reloaded from settings, makes a
				// preroll due before any rule or interval is checked; PrerollFinished then clears
				// both flags.
				if (MidrollInProgress)
				{
					logger.Info ("ShouldPlayPreroll: We have unfinished midroll ad business, so yes");
					return true;
				}

				// A null interval or account age means the rules are not loaded yet, and a null
				// container gives the same result, so no ad plays.
				if (adRuleContainer?.MinimumTimeBetweenPrerolls == null || 
					adRuleContainer?.PrerollMinimumAccountAge == null)
				{
					logger.Warn ("Missing one or more network settings to determine ad timing (might still be loading), don't play preroll");
					return false;
				}

				if (!adRuleContainer.PrerollsEnabled)
					return false;

				// Example: with a 15 min minimum interval and the last ad ending 10 min ago, 10 <
				// 15, so no preroll; at 16 min the check passes.
				if (adRuleContainer.MinimumTimeBetweenPrerolls != null &&
				    (DateTimeOffset.Now - LastAdEndTime) < adRuleContainer.MinimumTimeBetweenPrerolls)
					return false;

				// With no member, the signup date falls back to MinValue, which makes the age very
				// large and passes this check.
				if (AccountAge < adRuleContainer?.PrerollMinimumAccountAge)
					return false;

				return true;
			}
		}

		/// <summary>
		/// Applies the same checks as ShouldPlayPreroll, but without the shortcut for an ad already
		/// in progress.
		/// </summary>
		public bool ShouldPlayMidroll
		{
			get
			{
				if (member?.PremiumIsActive () == true)
					return false;
				
				if (adRuleContainer?.MinimumTimeBetweenMidrolls == null || 
					adRuleContainer?.MidrollMinimumAccountAge == null)
				{
					logger.Warn ("Missing one or more network settings to determine ad timing (might still be loading), don't play midroll");
					return false;
				}

				if (!adRuleContainer.MidrollsEnabled)
					return false;

				if (adRuleContainer.MinimumTimeBetweenMidrolls != null &&
				    (DateTimeOffset.Now - LastAdEndTime) < adRuleContainer.MinimumTimeBetweenMidrolls)
					return false;

				if (AccountAge < adRuleContainer?.MidrollMinimumAccountAge)
					return false;
				
				return true;
			}
		}

		private TimeSpan AccountAge { get { return DateTimeOffset.Now - (member?.SignupDate ?? DateTimeOffset.MinValue); } }

		private DateTimeOffset LastAdEndTime
		{
			get
			{
				// A stored end time later than now, such as after the device clock is set back, is
				// reset to MinValue in memory so that it cannot block ads. The value stored in
				// settings is left unchanged.
				if (lastAdEndTime > DateTimeOffset.Now)
				{
					lastAdEndTime = DateTimeOffset.MinValue;
				}

				return lastAdEndTime;
			}
			set
			{
				if (lastAdEndTime == value) return;
				lastAdEndTime = value;
				Settings [LastAdEndTimeKey] = lastAdEndTime.ToString (DateFormat, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A null value means that rule has not been supplied, and ShouldPlayPreroll and
		/// ShouldPlayMidroll then refuse ads. Tests pass their own implementation through
		/// CreateTestInstance.
		/// </summary>
		public interface IAdRuleContainer
		{
			TimeSpan? MinimumTimeBetweenPrerolls { get; }
			TimeSpan? MinimumTimeBetweenMidrolls { get; }
			TimeSpan? PrerollMinimumAccountAge { get; }
			TimeSpan? MidrollMinimumAccountAge { get; }
			bool PrerollsEnabled { get; }
			bool MidrollsEnabled { get; }
		}

		/// <summary>
		/// Takes its rules from the first ad block at each position in app.AdBlocks. A position is
		/// enabled exactly when such a block exists, and its interval and minimum account age come
		/// from that block. The class subscribes to app changes until it is disposed.
		/// </summary>
		private class AdRuleContainer : IAdRuleContainer, IDisposable
		{
			private readonly IxsaZoApplication app;

			private readonly Logger logger = LogManager.GetLogger (String.Format ("{0}.{1}", "VideoAdManager", "AdRuleContainer"));
	
			private IxsaZoAPI.AdBlock prerollAdBlock;
			private IxsaZoAPI.AdBlock midrollAdBlock;

			public AdRuleContainer (IxsaZoApplication app)
			{
				this.app = app;
				app.PropertyChanged += AppOnPropertyChanged;

				// Find returns the first match or null, and a null AdBlocks list leaves both
				// blocks null.
				prerollAdBlock = app.AdBlocks?.Find (network => network.Position == IxsaZoAPI.AdBlock.AdPosition.Preroll);
				midrollAdBlock = app.AdBlocks?.Find (network => network.Position == IxsaZoAPI.AdBlock.AdPosition.Midroll);

				logger.Info ("PrerollsEnabled: {0}, MinInterval: {1}, MinAccountAge: {2}",
					PrerollsEnabled, MinimumTimeBetweenPrerolls, PrerollMinimumAccountAge);
				logger.Info ("MidrollsEnabled: {0}, MinInterval: {1}, MinAccountAge: {2}",
					MidrollsEnabled, MinimumTimeBetweenMidrolls, MidrollMinimumAccountAge);
			}

			public TimeSpan? MinimumTimeBetweenPrerolls { get { return prerollAdBlock?.MinimumInterval; } }
			public TimeSpan? MinimumTimeBetweenMidrolls { get { return midrollAdBlock?.MinimumInterval; } }
			public TimeSpan? PrerollMinimumAccountAge { get { return prerollAdBlock?.MinimumAccountAge; } }
			public TimeSpan? MidrollMinimumAccountAge { get { return midrollAdBlock?.MinimumAccountAge; } }
			public bool PrerollsEnabled { get { return prerollAdBlock != null; } }
			public bool MidrollsEnabled { get { return midrollAdBlock != null; } }

			public void Dispose ()
			{
				app.PropertyChanged -= AppOnPropertyChanged;
			}

			private void AppOnPropertyChanged (object sender, PropertyChangedEventArgs args)
			{
				// Only an AdBlocks change matters here. Re-reading the blocks lets rule updates
				// take effect without recreating the manager.
				if (args.PropertyName != nameof (IxsaZoApplication.AdBlocks))
					return;

				if (app.AdBlocks != null)
				{
					prerollAdBlock = app.AdBlocks.Find (network => network.Position == IxsaZoAPI.AdBlock.AdPosition.Preroll);
					midrollAdBlock = app.AdBlocks.Find (network => network.Position == IxsaZoAPI.AdBlock.AdPosition.Midroll);

					logger.Info ("PrerollsEnabled: {0}, MinInterval: {1}, MinAccountAge: {2}",
						PrerollsEnabled, MinimumTimeBetweenPrerolls, PrerollMinimumAccountAge);
					logger.Info ("MidrollsEnabled: {0}, MinInterval: {1}, MinAccountAge: {2}",
						MidrollsEnabled, MinimumTimeBetweenMidrolls, MidrollMinimumAccountAge);
				}
				else
				{
					prerollAdBlock = null;
					midrollAdBlock = null;

					logger.Info ("PrerollsEnabled: False");
					logger.Info ("MidrollsEnabled: False");
				}
			}
		}

		private readonly IxsaZoApplication app;
		private readonly AudioPlayer audioPlayer;
		private readonly Logger logger = LogManager.GetLogger ("VideoAdManager");
		
		private readonly IAdRuleContainer adRuleContainer;

		private bool prerollInProgress;
		private bool midrollInProgress;
		private bool shouldPreloadMidroll;
		private DateTimeOffset lastAdEndTime;

		private IDictionary<string, object> settings;

		/// <summary>
		/// Reset to null on a channel change, so the first track of a channel never triggers a
		/// midroll.
		/// </summary>
		private IxsaZoAPI.Track lastSeenTrack;
		private IxsaZoAPI.Member member;
		private AudioPlayer.PlayerState playerState;
		/// <summary>
		/// Set at the moment playback leaves Idle. It stays MinValue until the first such change,
		/// so the grace check passes before then.
		/// </summary>
		private DateTimeOffset playerLastIdle = DateTimeOffset.MinValue;

		/// <summary>
		/// Subscribes to app and player changes and starts Initialize without awaiting it. The
		/// member and the stored ad state stay unset until the app's settings are ready.
		/// </summary>
		public VideoAdManager (IxsaZoApplication app)
		{
			this.app = app;
			audioPlayer = app.AudioPlayer;
			app.PropertyChanged += AppOnPropertyChanged;
			audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;

			adRuleContainer = new AdRuleContainer (app);

			Initialize ();
		}

		/// <summary>
		/// Test path: no app, player or settings are attached and no handlers are subscribed, so
		/// Dispose returns early and Settings stays null until it is assigned.
		/// </summary>
		private VideoAdManager (IAdRuleContainer adRuleContainer)
		{
			this.adRuleContainer = adRuleContainer;
		}

		public static VideoAdManager CreateTestInstance (IAdRuleContainer adRuleContainer)
		{
			return new VideoAdManager (adRuleContainer);
		}

		public void SetTestMember (IxsaZoAPI.Member testMember)
		{
			member = testMember;
		}

		public void InitiatePreroll ()
		{
			PrerollInProgress = true;
		}

		/// <summary>
		/// Clearing the midroll flag too lets a preroll that covered an interrupted midroll settle
		/// it. Each flag that actually flips stamps LastAdEndTime.
		/// </summary>
		public void PrerollFinished ()
		{
			PrerollInProgress = false;
			MidrollInProgress = false;
		}

		public void InitiateMidroll ()
		{
			MidrollInProgress = true;
		}

		public void MidrollFinished ()
		{
			MidrollInProgress = false;
		}

		public void Dispose ()
		{
			if (app == null)
				return;

			app.PropertyChanged -= AppOnPropertyChanged;
			audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
			(adRuleContainer as IDisposable)?.Dispose ();
		}

		private void AppOnPropertyChanged (object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof (IxsaZoApplication.MemberSession):
					member = app.MemberSession?.Member;
					break;
			}
		}

		private void AudioPlayerOnPropertyChanged (object sender, PropertyChangedEventArgs args)
		{
			// Both values are captured before the switch: hadLastSeenTrack is the state before
			// this event updates it, and playing counts only playback in the radio context.
			var hadLastSeenTrack = lastSeenTrack != null;
			var playing = audioPlayer.State == AudioPlayer.PlayerState.Playing && audioPlayer.Context == AudioPlayer.PlayerContext.Radio;
			switch (args.PropertyName)
			{
				case nameof (AudioPlayer.State):
					// Marking the moment playback leaves Idle starts the tune-in grace period.
					if (playerState == AudioPlayer.PlayerState.Idle && audioPlayer.State != AudioPlayer.PlayerState.Idle)
						playerLastIdle = DateTimeOffset.Now;

					playerState = audioPlayer.State;
					break;

				case nameof (AudioPlayer.CurrentChannel):
					lastSeenTrack = null;
					break;

				case nameof (AudioPlayer.Track):
					if (!app.ApplicationActive)
						break;

					if (!playing)
						break;

					lastSeenTrack = audioPlayer.Track;
					// A midroll fires only on a track change that follows an earlier track in this
					// channel, when ShouldPlayMidroll passes and more than 60 s have passed since
					// leaving Idle. For example, tuning in at 12:00 with a track change at
					// 12:00:45 does not trigger one.
					if (hadLastSeenTrack && ShouldPlayMidroll && (DateTimeOffset.Now - playerLastIdle) > TimeSpan.FromSeconds (MidrollTuneInGraceTimeSeconds))
						MidrollTriggered?.Invoke (this, null);
					break;

				case nameof (AudioPlayer.CurrentPlaybackTime):
					// A null member counts as premium here, so there is no preload without a
					// member, unlike in ShouldPlayMidroll.
					if (member?.PremiumIsActive () ?? true)
					{
						ShouldPreloadMidroll = false;
						return;
					}

					if (!adRuleContainer.MidrollsEnabled)
					{
						ShouldPreloadMidroll = false;
						return;
					}

					if (!app.ApplicationActive)
					{
						ShouldPreloadMidroll = false;
						return;
					}

					if (!playing)
					{
						ShouldPreloadMidroll = false;
						return;
					}

					if (audioPlayer.Track?.Length == null)
					{
						ShouldPreloadMidroll = false;
						return;
					}

					// Example: a 3:30 track at 2:45 leaves 45 s, which is under 60, so preloading
					// turns on.
					var timeLeft = audioPlayer.Track.Length - audioPlayer.CurrentPlaybackTime;
					ShouldPreloadMidroll = timeLeft < TimeSpan.FromSeconds (MidRollPreloadTimeSeconds);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Waits for the app's settings, then takes the current member and attaches the application
		/// settings, which loads the stored ad state.
		/// </summary>
		private async void Initialize ()
		{
			await app.WaitForSettings ();
			member = app.MemberSession?.Member;
			Settings = SettingsStorage.ApplicationSettings;
		}

		private void LoadSettings ()
		{
			if (settings == null)
				return;

			// The flags are set on their fields, bypassing the setters, so loading neither stamps
			// an end time nor writes the flags back. The end time goes through its setter and is
			// written back whenever it differs from the field.
			object prerollInProgressString;
			if (settings.TryGetValue (PrerollInProgressKey, out prerollInProgressString))
				prerollInProgress = bool.Parse ((string)prerollInProgressString);

			object midrollInProgressString;
			if (settings.TryGetValue (MidrollInProgressKey, out midrollInProgressString))
				midrollInProgress = bool.Parse ((string)midrollInProgressString);

			object lastAdEndTimeString;
			if (settings.TryGetValue (LastAdEndTimeKey, out lastAdEndTimeString))
				LastAdEndTime = DateTimeOffset.Parse ((string)lastAdEndTimeString, CultureInfo.InvariantCulture);
		}
	}
}
