/*
 * Offers sleep-timer choices and converts between a remaining duration and the player's absolute
 * stop time, where DateTimeOffset.MaxValue means no timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxsaZo.Logging;

namespace IxsaZo.Playback
{
	public class SleepTimerManager
	{
		public class PlayerSleepProvider
		{
			readonly AudioPlayer audioPlayer;

			public PlayerSleepProvider(AudioPlayer audioPlayer)
			{
				this.audioPlayer = audioPlayer;
			}

			public DateTimeOffset StopAt
			{
				get => audioPlayer.StopAt;
				set => audioPlayer.StopAt = value;
			}
		}

		private readonly Logger logger = LogManager.GetLogger("SleepTimerManager");
		/// <summary>
		/// Zero comes first and is shown as "Off"; SleepTimerOptions keeps this order.
		/// </summary>
		private readonly TimeSpan[] sleepTimerDurations = {
			TimeSpan.Zero,
			TimeSpan.FromMinutes(15),
			TimeSpan.FromMinutes(20),
			TimeSpan.FromMinutes(30),
			TimeSpan.FromMinutes(45),
			TimeSpan.FromMinutes(60),
			TimeSpan.FromMinutes(90),
			TimeSpan.FromMinutes(120),
			TimeSpan.FromMinutes(180)
		};
		private readonly PlayerSleepProvider playerSleepProvider;

		public SleepTimerManager(PlayerSleepProvider playerSleepProvider)
		{
			this.playerSleepProvider = playerSleepProvider;
		}

		public KeyValuePair<TimeSpan, string>[] SleepTimerOptions
		{
			get
			{
				return sleepTimerDurations
					.Select(duration => new KeyValuePair<TimeSpan, string>(duration, FormatSleepTimerDuration(duration)))
					.ToArray();
			}
		}

		public TimeSpan SleepIn
		{
			set
			{
				logger.Info("Setting sleep timer for {0} minutes", value.TotalMinutes);
				// Stored as an absolute UTC instant; setting zero puts it at now, which reads back
				// as zero and so as inactive.
				playerSleepProvider.StopAt = DateTimeOffset.UtcNow + value;
			}
			get {
				// MaxValue is the disabled marker; a stop time already passed also reads as zero,
				// and one 10 minutes ahead reads as 10 minutes.
				if (playerSleepProvider.StopAt == DateTimeOffset.MaxValue) {
					return TimeSpan.Zero;
				}
				var durationSleepIn = playerSleepProvider.StopAt - DateTimeOffset.UtcNow;
				return durationSleepIn > TimeSpan.Zero ? durationSleepIn : TimeSpan.Zero;
			}
		}

		public bool SleepTimerActive {
			get {
				return SleepIn != TimeSpan.Zero;
			}
		}

		public void DisableSleepTimer()
		{
			playerSleepProvider.StopAt = DateTimeOffset.MaxValue;
		}

		string FormatSleepTimerDuration(TimeSpan duration)
		{
			if (duration == TimeSpan.Zero)
			{
				return "Off";
			}

			// Minutes are truncated to whole numbers, so 90 minutes shows as "90 minutes".
			return string.Format("{0} minutes", (int)duration.TotalMinutes);
		}
	}
}
