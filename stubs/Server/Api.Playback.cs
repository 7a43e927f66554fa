// Playback: radio and playlist routines, tracks, votes, listen history, skips, performance
// events, and the media the tracks and streams point at.
using System.Text.Json.Nodes;

namespace IxsaZo.Server;

public partial class Api
{
    /// <summary>
    /// A routine gives up to four tracks; listen history returns at most the twelve newest entries.
    /// </summary>
    const int TracksPerRoutine = 4, HistoryPerChannel = 12;

    void MapPlayback(WebApplication app)
    {
        // With no routine id, RadioRoutine creates a new routine on every call.
        app.MapGet(V + "/routines/channel/{id:long}", (long id, HttpRequest r) => AsCaller(r, m =>
            catalog.Channel(id) is not { } channel ? Results.NotFound()
            : AsksForPremium(r, m) ? Results.StatusCode(403)
            : Results.Json(RadioRoutine(Context(r), channel, Now, null))));
        // A routine continues from its stored end time while that time is still in the future;
        // once it has passed, it starts again from now.
        app.MapGet(V + "/routines/{id:long}", (long id, HttpRequest r) => AsCaller(r, m =>
            !state.Routines.TryGetValue(id, out var routine) ? Results.NotFound()
            : AsksForPremium(r, m) ? Results.StatusCode(403)
            : Results.Json(RadioRoutine(Context(r), catalog.Channel(routine.ChannelId), routine.Next > Now ? routine.Next : Now, id))));
        app.MapGet(V + "/routines/playlist/{id:long}", (long id, HttpRequest r) => AsCaller(r, m =>
        {
            // The path id is looked up as the playlist's key, in text form.
            if (catalog.Playlist(id.ToString()) is not { } playlist) return Results.NotFound();
            var tracks = catalog.TracksOf(playlist.Tracks);
            // The member's place in this playlist starts at 0 and wraps with %.
            var played = m.PlaylistPositions.GetValueOrDefault(id) % tracks.Count;
            var next = tracks.Skip(played).Take(TracksPerRoutine).ToList();
            // For 10 tracks at place 8: played is 8, tracks 8 and 9 are sent, the place wraps to
            // 0, LastTracks is true, RemainingTracks is 2 and Progress is 0.8.
            m.PlaylistPositions[id] = (played + next.Count) % tracks.Count;
            var c = Context(r);
            return Results.Json(new
            {
                LastTracks = played + next.Count == tracks.Count,
                Tracks = next.Select(t => Track(c, t, true, "Playlist")),
                Progress = new { RemainingTracks = tracks.Count - played, PlayedTracks = played, Progress = (double)played / tracks.Count }
            });
        }));

        app.MapGet(V + "/tracks/{id:long}", (long id, HttpRequest r) => AsCaller(r, m =>
            catalog.Track(id) is { } t ? Results.Json(Track(Context(r), t, true, "Track")) : Results.NotFound()));

        // Three route shapes share each handler; channelId and playlistId are bound from the path
        // when the shape has them, and are null otherwise.
        foreach (var scope in new[] { "", "/channel/{channelId:long}", "/playlist/{playlistId:long}" })
        {
            app.MapPost(V + "/tracks/{id:long}/vote" + scope + "/{direction}", (long id, long? channelId, long? playlistId, string direction, HttpRequest r) => AsCaller(r, m =>
            {
                // The direction must be up or down, the track must exist, and any channel or
                // playlist named in the path must exist, or the answer is 404.
                if (direction is not ("up" or "down") || catalog.Track(id) == null
                    || channelId is { } c && catalog.Channel(c) == null || playlistId is { } p && catalog.Playlist(p.ToString()) == null)
                {
                    return Results.NotFound();
                }
                // One vote per member and track: a new vote replaces the old one whatever its
                // scope.
                state.Votes.RemoveAll(v => v.MemberId == m.Id && v.TrackId == id);
                var vote = new Vote(m.Id, id, direction == "up", channelId, playlistId);
                state.Votes.Add(vote);
                return Results.Json(TrackVote(Context(r), vote), statusCode: 201);
            }));
            // Deletion ignores the scope ids and removes the member's vote on the track.
            app.MapDelete(V + "/tracks/{id:long}/vote" + scope, (long id, HttpRequest r) => AsCaller(r, m =>
            {
                state.Votes.RemoveAll(v => v.MemberId == m.Id && v.TrackId == id);
                return Results.NoContent();
            }));
        }
        app.MapGet(V + "/members/{id:long}/track_votes", (long id, HttpContext context) => AsMember(context.Request, id, m =>
        {
            var type = Query(context.Request, "vote_type");
            var c = Context(context.Request);
            // Reverse puts the newest vote first; vote_type=up keeps up votes, and any other
            // non-empty value, "down" or not, keeps down votes.
            var votes = state.Votes.Where(v => v.MemberId == m.Id && (string.IsNullOrEmpty(type) || (type == "up") == v.Up)).Reverse();
            return Page(context, votes.Select(v => TrackVote(c, v)));
        }));

        app.MapPost(V + "/listen_history", (HttpRequest r) => AsCaller(r, m =>
        {
            // These values come from the query string, not from a body.
            long? channelId = QueryLong(r, "channel_id"), playlistId = QueryLong(r, "playlist_id");
            if (channelId == null && playlistId == null) return Errors(new { channel_id = "can't be blank" });
            // A missing track_id is looked up as id 0; a named channel or playlist must also
            // exist.
            if (catalog.Track(QueryLong(r, "track_id") ?? 0) is not { } track
                || channelId is { } c && catalog.Channel(c) == null || playlistId is { } p && catalog.Playlist(p.ToString()) == null)
            {
                return Results.NotFound();
            }
            var entry = new HistoryEntry(Now, channelId, playlistId, track.Id);
            m.History.Add(entry);
            return Results.Json(HistoryPair(Context(r), entry), statusCode: 201);
        }));
        app.MapGet(V + "/listen_history", (HttpRequest r) => AsCaller(r, m =>
        {
            long? channelId = QueryLong(r, "channel_id"), playlistId = QueryLong(r, "playlist_id");
            if (channelId == null && playlistId == null) return Errors(new { channel_id = "can't be blank" });
            var c = Context(r);
            // When both ids are given, channel_id wins; the newest twelve entries come first.
            return Results.Json(m.History.Where(h => channelId != null ? h.ChannelId == channelId : h.PlaylistId == playlistId)
                .Reverse().Take(HistoryPerChannel).Select(h => HistoryPair(c, h)));
        }));

        app.MapGet(V + "/skip_rulesets/active", (HttpRequest r) => AsCaller(r, m => Results.Json(new
        {
            ListenerType = m.IsPremium ? "premium" : "free", SkipRule(m).SkipLimit, SkipRule(m).SkipPeriod, SkipsRemaining = SkipsRemaining(m)
        })));
        // Skips past the limit are recorded too; the answer then reports none remaining.
        app.MapPost(V + "/skip_events", async (HttpRequest r) =>
        {
            // The form is read before AsCaller because the handler given to AsCaller is not async.
            var form = await Form(r);
            return AsCaller(r, m =>
            {
                if (!long.TryParse(form["track_id"], out var trackId) || catalog.Track(trackId) == null) return Errors(new { track_id = "is invalid" });
                // A window that has ended, or was never opened, starts afresh: one day, one week,
                // or an hour for any other period.
                if (m.SkipWindowEnd <= Now)
                {
                    m.SkipWindowEnd = Now + (SkipRule(m).SkipPeriod switch { "day" => TimeSpan.FromDays(1), "week" => TimeSpan.FromDays(7), _ => TimeSpan.FromHours(1) });
                    m.SkipsInWindow = 0;
                }
                // With a limit of 6, a seventh skip makes SkipsInWindow 7, and SkipsRemaining
                // reports max(0, -1) = 0.
                m.SkipsInWindow++;
                return Results.Json(new { SkipsRemaining = SkipsRemaining(m), ExpiresAt = m.SkipWindowEnd.UtcDateTime });
            });
        });

        app.MapPost(V + "/performance_events", (JsonArray events) =>
        {
            // The events are stored exactly as sent, and the answer gives how many arrived.
            state.PerformanceEvents.AddRange(events);
            return Results.Json(new { Recorded = events.Count }, statusCode: 201);
        });
        // Test only: the performance events received so far, as the app sent them.
        app.MapGet("/test/performance_events", () => Results.Json(state.PerformanceEvents));

        app.MapMethods("/v1/assets/audio/{kbps:int}/{id:long}.mp3", new[] { "GET", "HEAD" }, async (int kbps, long id, HttpContext c) =>
        {
            if (catalog.Track(id) is not { } track) return Results.NotFound();
            // The track's Length in seconds gives the audio duration; HEAD runs through the same
            // path.
            await Media.SendAudio(c, kbps, TimeSpan.FromSeconds(track.Length), track.Title, () => StreamTitle(track));
            return Results.Empty;
        });
        app.MapMethods("/streams/{streamSet}/{channel}.mp3", new[] { "GET", "HEAD" }, async (string streamSet, string channel, HttpContext c) =>
        {
            var set = catalog.StreamSets.Find(s => s.Key == streamSet);
            if (catalog.Channels.Find(ch => ch.Key == channel) is not { } ch || set == null) return Results.NotFound();
            // A stream has no set length; the title callback reads the timeline at the moment
            // Media calls it, not when the request starts.
            await Media.SendAudio(c, set.Bitrate, null, ch.Name, () => StreamTitle(catalog.Timeline(ch, Now).First().Track));
            return Results.Empty;
        });
        app.MapGet("/v1/assets/image/{name}", (string name, HttpRequest r) =>
        {
            // size=300x300 or size=300 (square), or width= and height=.
            var size = (Query(r, "size") ?? "").Split('x');
            // The size is clamped to 1–1024, so 2000x50 gives 1024x50; text that is not a number
            // falls back to the default.
            static int? Pixels(string value) => int.TryParse(value, out var n) ? Math.Clamp(n, 1, 1024) : null;
            // An explicit width wins over size; with neither, the width is 128.
            var width = Pixels(Query(r, "width") ?? size[0]) ?? 128;
            // With no height, it equals the width, so size=300 gives 300x300.
            var height = Pixels(Query(r, "height") ?? size.ElementAtOrDefault(1)) ?? width;
            return Results.File(Media.Png(name, width, height), "image/png");
        });
    }

    /// <summary>
    /// True only when quality_id names a premium-only quality and the member is not premium; a
    /// missing or unknown quality_id gives false.
    /// </summary>
    bool AsksForPremium(HttpRequest r, Member m) =>
        catalog.Qualities.Find(q => q.Id == QueryLong(r, "quality_id"))?.PremiumOnly == true && !m.IsPremium;

    /// <summary>The channel's next tracks from the given time, the one on air first; a routine id continues them.</summary>
    object RadioRoutine(Ctx c, ChannelData channel, DateTimeOffset from, long? routineId)
    {
        // Up to four timeline slots, starting at the slot on air at the given time.
        var slots = catalog.Timeline(channel, from).Take(TracksPerRoutine).ToList();
        // The end of the last slot becomes the routine's next start, so a continuation picks up
        // right after these tracks.
        var end = slots[^1].End;
        // A known routine id is overwritten with the new end; otherwise a new routine is created
        // and its id returned.
        if (routineId is { } id) state.Routines[id] = new Routine(channel.Id, end);
        else routineId = state.NewRoutine(channel.Id, end);
        return new
        {
            RoutineId = routineId, ChannelId = channel.Id, ExpiresOn = end,
            Tracks = slots.Select(s => Track(c, s.Track, false, "Radio", s.Start))
        };
    }

    /// <summary>
    /// Down is always the opposite of Up; Playlist is null unless the vote was made in a playlist's
    /// scope.
    /// </summary>
    object TrackVote(Ctx c, Vote v) => new
    {
        v.TrackId, v.ChannelId, v.PlaylistId,
        Playlist = v.PlaylistId is { } p ? Playlist(c, catalog.Playlist(p.ToString())) : null,
        v.Up, Down = !v.Up, Track = Track(c, catalog.Track(v.TrackId))
    };

    /// <summary>
    /// Started is sent as Unix seconds.
    /// </summary>
    object HistoryPair(Ctx c, HistoryEntry h) => new { Started = h.Started.ToUnixTimeSeconds(), h.ChannelId, Track = Track(c, catalog.Track(h.TrackId)) };

    /// <summary>
    /// Members who are not premium get the "free" ruleset.
    /// </summary>
    SkipRule SkipRule(Member m) => catalog.SkipRulesets[m.IsPremium ? "premium" : "free"];

    /// <summary>
    /// Once the window has ended, the full limit is reported; inside it, with a limit of 6 and 4
    /// skips used, 2 remain.
    /// </summary>
    int SkipsRemaining(Member m) => m.SkipWindowEnd > Now ? Math.Max(0, (int)SkipRule(m).SkipLimit - m.SkipsInWindow) : (int)SkipRule(m).SkipLimit;

    /// <summary>
    /// Gives "Artist - Title"; with no known artist it is " - Title".
    /// </summary>
    string StreamTitle(TrackData t) => catalog.Artists.Find(a => a.Id == t.ArtistId)?.Name + " - " + t.Title;
}
