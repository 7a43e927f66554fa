/*
 * Extends the API track with the player context it plays in and with start and expiry times,
 * serialized as strings through DataContract. Callers read typed values, while the wire form uses
 * the Raw properties.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Runtime.Serialization;

using IxsaZo.Annotations;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Playback
{
	[DataContract]
	public class TrackWithContext : IxsaZoAPI.Track
	{
		private readonly Logger logger = LogManager.GetLogger("TrackWithContext");

		[IgnoreDataMember]
		public new BaseAudioPlayer.PlayerContext Context
		{
			// Stored as the enum name; a value that TryToEnum cannot turn into PlayerContext reads
			// as None.
			get => RawContext.TryToEnum<BaseAudioPlayer.PlayerContext>() ?? BaseAudioPlayer.PlayerContext.None;
			set => RawContext = value.ToString();
		}

		[DataMember(Name = "player_context")]
		public string RawContext { get; set; }
		/// <summary>
		/// Has no DataMember, so it travels only through RawExpiresOn.
		/// </summary>
		public DateTimeOffset? ExpiresOn { get; set; }

		[DataMember(Name = "expires_on")]
		public string RawExpiresOn
		{
			// "u" writes universal sortable form in UTC, null stays null, and parsing uses
			// invariant culture.
			get => ExpiresOn?.ToString("u", CultureInfo.InvariantCulture);
			set => ExpiresOn = value == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
		}

		[DataMember(Name = "starts_at")]
		public string RawStartsAt
		{
			get => StartsAt?.ToString("u", CultureInfo.InvariantCulture);
			set => StartsAt = value == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
		}

		[IgnoreDataMember]
		public DateTimeOffset? StartsAt { get; set; }

		[IgnoreDataMember]
		public PlaybackReportedEvent.ContentPurposeType ContentPurpose {
			get {
				switch (Context)
				{
					case BaseAudioPlayer.PlayerContext.Radio:
					case BaseAudioPlayer.PlayerContext.Playlist:
						return PlaybackReportedEvent.ContentPurposeType.Radio;
					case BaseAudioPlayer.PlayerContext.Track:
					case BaseAudioPlayer.PlayerContext.Show:
						return PlaybackReportedEvent.ContentPurposeType.OnDemand;
					case BaseAudioPlayer.PlayerContext.None:
					default:
						return PlaybackReportedEvent.ContentPurposeType.Unknown;
				}
			}
		}

		public TimeSpan? GetCurrentTime([NotNull] IxsaZoApplication app)
		{
			if (StartsAt == null)
			{
				throw new NullReferenceException("StartsAt null when trying to GetCurrentTime");
			}

			if (Length == null)
			{
				logger.Warn("Length not available for this track, defaulting to zero.");
				return TimeSpan.Zero;
			}

			// Elapsed time on the server clock: started 90 seconds ago with a 3 minute length
			// gives 1:30, and started 4 minutes ago gives null; a start still ahead gives a
			// negative span.
			var currentTime = app.ServerTime - StartsAt;
			if (currentTime > Length)
			{
				return null;
			}

			return currentTime;
		}
	}
}
