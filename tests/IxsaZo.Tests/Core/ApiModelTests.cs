/*
 * Round-trips a playback-reported event through Json.NET to check its wire form. Enum values must
 * appear as snake_case strings, and the payload must read back with the same action and content
 * purpose.
 */
using System;
using IxsaZo.Api;
using Newtonsoft.Json;
using Xunit;

namespace IxsaZo.Tests.Core
{
    public class ApiModelTests
    {
        [Fact]
        public void PerformanceEventsTravelInTheServicesWireForm()
        {
            var payload = new IxsaZoAPI.PlaybackReportedEvent.Payload
            {
                Action = IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Checkpoint,
                ContentPurpose = IxsaZoAPI.PlaybackReportedEvent.ContentPurposeType.OnDemand,
                EventTime = TimeSpan.FromMilliseconds(12379)
            };

            // The event time does not survive whole: 12379 ms reads back as 12.3 s. The wire form
            // keeps only tenths of a second and drops the rest rather than rounding.
            var json = JsonConvert.SerializeObject(new IxsaZoAPI.PlaybackReportedEvent
            {
                Event = IxsaZoAPI.PlaybackReportedEvent.EventType.Audio,
                EventPayload = payload
            });
            var read = JsonConvert.DeserializeObject<IxsaZoAPI.PlaybackReportedEvent>(json);

            Assert.Contains("\"action\":\"checkpoint\"", json);
            Assert.Contains("\"content_purpose\":\"on_demand\"", json);
            Assert.Contains("\"event\":\"audio\"", json);
            Assert.Equal(IxsaZoAPI.PlaybackReportedEvent.Payload.ActionType.Checkpoint, read.EventPayload.Action);
            Assert.Equal(IxsaZoAPI.PlaybackReportedEvent.ContentPurposeType.OnDemand, read.EventPayload.ContentPurpose);
            Assert.Equal(TimeSpan.FromSeconds(12.3), read.EventPayload.EventTime);
        }
    }
}
