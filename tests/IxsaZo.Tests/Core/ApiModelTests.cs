using System;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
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

        [Fact]
        public void RoutineTracksCarryTheirContextScheduleAndPlayableContent()
        {
            var track = JsonConvert.DeserializeObject<TrackWithContext>(@"{
                ""id"": 7, ""player_context"": ""Radio"", ""starts_at"": ""2026-12-14 12:00:00Z"",
                ""content"": { ""interactive"": false, ""length"": 200.5, ""assets"": [ { ""url"": ""//cdn.example/7.mp3"" } ] },
                ""artist"": { ""name"": ""A"", ""images"": { ""default"": ""//img.example/a.jpg{?size}"" } },
                ""images"": { ""compact"": ""//img.example/t.jpg"" } }");
            var unknownContext = JsonConvert.DeserializeObject<TrackWithContext>(@"{ ""id"": 8, ""player_context"": ""elsewhere"" }");

            Assert.Equal(BaseAudioPlayer.PlayerContext.Radio, track.Context);
            Assert.Equal(BaseAudioPlayer.PlayerContext.None, unknownContext.Context);
            Assert.True(track.IsScheduled());
            Assert.False(unknownContext.IsScheduled());
            Assert.Equal(TimeSpan.FromSeconds(200.5), track.Length);
            Assert.Equal(new Uri("https://cdn.example/7.mp3"), track.GetTrackUri());
            Assert.True(track.ConfirmContentExists());
            Assert.False(track.CanPlayOnDemand());
            // The artist's images join the track's own.
            Assert.Equal("//img.example/t.jpg", track.Images["compact"]);
            Assert.Equal(new Uri("https://img.example/a.jpg?width=300"), track.GetSizedImageUri(300));
        }
    }
}
