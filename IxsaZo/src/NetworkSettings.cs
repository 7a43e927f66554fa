/*
 * Loads the "mobile" setting group once and turns it into a MobileSettings object. It also signals
 * through a task when that object is ready. Load fetches the group and collapses its settings into
 * a key-to-value map. It then parses each known key, either as a number of seconds or as a
 * boolean. A property stays null when its key is missing or its value doesn't parse. The ready
 * task completes only after Mobile is assigned, so code that awaits WaitForReady and then reads
 * Mobile sees the loaded object.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo
{
    /// <summary>
    /// The network's settings for mobile apps, from the "mobile" setting group. Mobile stays null
    /// until they have loaded.
    /// </summary>
    public class NetworkSettings
    {
        public const string MobileSettingGroupKey = "mobile";

        private readonly Logger logger = LogManager.GetLogger(nameof(NetworkSettings));
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting WaitForReady from running inline
        /// inside Load's TrySetResult call. TrySetResult also means a second Load doesn't throw,
        /// and the task keeps its first completion.
        /// </summary>
        private readonly TaskCompletionSource<bool> ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public static NetworkSettings Instance { get; } = new NetworkSettings();

        private NetworkSettings()
        {
        }

        /// <summary>
        /// Durations come in seconds.
        /// </summary>
        public class MobileSettings
        {
            public TimeSpan? InterruptibleTrackLength { get; set; }
            public TimeSpan? InterruptibleTrackGracePeriod { get; set; }
            public TimeSpan? MaxAdFrequency { get; set; }
            public TimeSpan? AdSessionLifetime { get; set; }
            public TimeSpan? AdRepeatCap { get; set; }
            public bool? AbTestingEnabled { get; set; }
        }

        public MobileSettings Mobile { get; private set; }

        /// <summary>
        /// The task completes only when a Load call reaches its end. If the fetch throws, this task
        /// stays incomplete.
        /// </summary>
        public Task WaitForReady() => ready.Task;

        /// <summary>
        /// Fetches the setting group; a group that isn't there leaves the settings empty.
        /// </summary>
        public async Task Load(IxsaZoAPI api, CancellationToken token)
        {
            var group = await api.GetNetworkSettingGroup(MobileSettingGroupKey, token);
            // Settings with a null key are dropped, and for a repeated key the last value wins.
            // For example, [("a","1"), ("a","2"), (null,"x")] becomes {"a":"2"}. A null group or a
            // null settings list gives an empty map.
            var values = group?.Settings?.Where(setting => setting.Key != null)
                             .GroupBy(setting => setting.Key)
                             .ToDictionary(settings => settings.Key, settings => settings.Last().Value)
                         ?? new System.Collections.Generic.Dictionary<string, string>();

            // Parsing uses the invariant culture and NumberStyles.Float. For example, "1.5" gives
            // 1.5 seconds and "1e2" gives 100 seconds, while "1,5" doesn't parse and gives null.
            TimeSpan? Seconds(string key) =>
                values.TryGetValue(key, out var value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)
                    ? TimeSpan.FromSeconds(seconds) : (TimeSpan?)null;

            Mobile = new MobileSettings
            {
                InterruptibleTrackLength = Seconds("interruptible_track_length"),
                InterruptibleTrackGracePeriod = Seconds("interruptible_track_grace_period"),
                MaxAdFrequency = Seconds("max_ad_frequency"),
                AdSessionLifetime = Seconds("ad_session_lifetime"),
                AdRepeatCap = Seconds("ad_repeat_cap"),
                AbTestingEnabled = values.TryGetValue("ab_testing_enabled", out var abTesting) && bool.TryParse(abTesting, out var enabled) ? enabled : (bool?)null
            };
            logger.Debug("Loaded {0} mobile settings", values.Count);
            ready.TrySetResult(true);
        }
    }
}
