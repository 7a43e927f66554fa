// Content: ping, the start-up batch, ads, settings, qualities, channels now playing, shows,
// events and episodes, search, playlists and follows.
namespace IxsaZo.Server;

public partial class Api
{
    /// <summary>
    /// Registers the catalog read routes, and also the follow routes, which are the only ones here
    /// that change the caller's state.
    /// </summary>
    void MapContent(WebApplication app)
    {
        // Ping sits outside the V prefix; Ip is null when the connection has no known remote
        // address.
        app.MapGet("/v1/ping", (HttpContext c) => new
        {
            Time = Rfc2822(Now), ApiVersion = 1.0, catalog.Country, Ip = c.Connection.RemoteIpAddress?.ToString()
        });

        app.MapGet(V + "/mobile/batch_update", (HttpRequest r) =>
        {
            var c = Context(r);
            // The stream set keys come comma-separated, and empty entries are dropped, so "a,,b"
            // asks for sets a and b; with no parameter, no stream sets are returned.
            var keys = (Query(r, "stream_set_key") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            // A filter's channel ids are resolved through catalog.Channel, and ids that no longer
            // resolve are left out. Stream URLs follow the /streams/{set}/{channel}.mp3 route that
            // Playback serves. Events take up to three airings per show from now and merge them by
            // start time. UpdateRequired is false when the User-Agent carries no version;
            // otherwise Version compares numerically, so 1.2 against a minimum of 1.10 gives true.
            return new
            {
                Channels = catalog.Channels.Select(ch => Channel(c, ch)),
                ChannelFilters = catalog.ChannelFilters.Select(f => new
                {
                    f.Id, f.Key, f.Name, Channels = f.Channels.Select(catalog.Channel).Where(ch => ch != null).Select(ch => Channel(c, ch, false))
                }),
                StreamSets = catalog.StreamSets.Where(s => keys.Contains(s.Key)).Select(s => new
                {
                    s.Id, s.Key, s.Description,
                    Streamlist = new
                    {
                        Name = s.Key,
                        Channels = catalog.Channels.Select(ch => new { ch.Id, Streams = new[] { new { Url = $"{c.Base}/streams/{s.Key}/{ch.Key}.mp3", s.Bitrate } } })
                    }
                }),
                Events = catalog.Shows.SelectMany(s => catalog.AiringsFrom(s, Now).Take(3)).OrderBy(a => a.Start).Select(a => Event(c, a)),
                catalog.GenericNotification,
                UpdateRequired = AppVersion(r) is { } version && version < Version.Parse(catalog.MinimumAppVersion)
            };
        });

        // A device type with no ruleset gets a new default value of the ruleset type, not a 404.
        app.MapGet(V + "/ads/{deviceType}", (string deviceType) => catalog.AdRulesets.GetValueOrDefault(deviceType) ?? new());
        // Gives an empty list when no group has the key.
        app.MapGet(V + "/setting_groups/{key}", (string key) => catalog.SettingGroups.Where(g => (string)g["key"] == key).ToList());

        app.MapGet(V + "/qualities", (HttpRequest r) =>
        {
            object Shape(QualityData q, string connectionClass) => new
            {
                q.Id, q.Key, q.Name, q.Description, q.Position, Default = q.DefaultFor.Contains(connectionClass), q.PremiumOnly,
                ContentQuality = new { q.KiloBitrate }
            };
            // With all=true the connection class and the caller are never checked: every quality
            // is listed, premium ones included, and Default is judged as for wifi.
            if (Query(r, "all") == "true") return Results.Json(catalog.Qualities.Select(q => Shape(q, "wifi")));
            var connectionClass = Query(r, "connection_class");
            // The connection class is checked before AsCaller, so a bad value gets this error
            // whoever is calling.
            if (connectionClass is not ("wifi" or "cellular")) return Errors(new { connection_class = "is invalid" });
            // Premium-only qualities are hidden from callers who are not premium.
            return AsCaller(r, m => Results.Json(catalog.Qualities.Where(q => !q.PremiumOnly || m.IsPremium).Select(q => Shape(q, connectionClass))));
        });

        // Channels sharing the most styles with this one come first.
        app.MapGet(V + "/channels/{id:long}/similar_channels", (long id) =>
        {
            // An unknown channel gets 404 before any scoring.
            if (catalog.Channel(id) == null) return Results.NotFound();
            // The styles are this channel's filters other than "popular", so a shared place in the
            // popular list never makes two channels similar.
            var styles = catalog.ChannelFilters.Where(f => f.Key != "popular" && f.Channels.Contains(id)).ToList();
            // Each other channel is scored by the number of those styles it is also in. With
            // styles A and B, a channel in both scores 2, one in A only scores 1, and one in
            // neither is dropped. OrderByDescending is stable, so ties keep catalog order.
            return Results.Json(catalog.Channels.Where(ch => ch.Id != id)
                .Select(ch => new { ch.Id, Shared = styles.Count(f => f.Channels.Contains(ch.Id)) })
                .Where(x => x.Shared > 0).OrderByDescending(x => x.Shared)
                .Select(x => new { SimilarChannelId = x.Id }));
        });

        app.MapGet(V + "/currently_playing", (HttpRequest r) =>
        {
            var c = Context(r);
            // One current-track entry for every channel in the catalog.
            return catalog.Channels.Select(ch => CurrentTrack(c, ch)).ToList();
        });
        app.MapGet(V + "/currently_playing/channel/{id:long}", (long id, HttpRequest r) =>
            catalog.Channel(id) is { } ch ? Results.Json(CurrentTrack(Context(r), ch)) : Results.NotFound());

        // With api_key (the player's request) the event comes with its tracks.
        app.MapGet(V + "/events/{id:long}", (long id, HttpRequest r) =>
        {
            // An unknown airing gets 404 before the caller is checked.
            if (catalog.Airing(id) is not { } airing) return Results.NotFound();
            var c = Context(r);
            // An api_key for which Context found no member gets 401 rather than the event without
            // tracks; a request with no api_key is served anonymously.
            if (Query(r, "api_key") != null && c.Member == null) return Results.StatusCode(401);
            return Results.Json(Event(c, airing, withTracks: c.Member != null));
        });
        app.MapGet(V + "/shows/{show}", (string show, HttpRequest r) =>
            catalog.Show(show) is { } s ? Results.Json(Show(Context(r), s)) : Results.NotFound());
        // AiredDaysAgo ascending puts the newest episode first.
        app.MapGet(V + "/shows/{show}/episodes", (string show, HttpContext c) =>
            catalog.Show(show) is { } s ? Page(c, s.Episodes.OrderBy(e => e.AiredDaysAgo).Select(e => Episode(Context(c.Request), e))) : Results.NotFound());
        // The episode must belong to that show; an unknown show makes the ?. chain null, which
        // fails the pattern and gives 404.
        app.MapGet(V + "/shows/{show}/episodes/{episodeId:long}", (string show, long episodeId, HttpRequest r) =>
            catalog.Show(show)?.Episodes.FirstOrDefault(e => e.Id == episodeId) is { } e ? Results.Json(Episode(Context(r), e)) : Results.NotFound());

        app.MapGet(V + "/search", (HttpRequest r) =>
        {
            var c = Context(r);
            var q = Query(r, "q");
            // Total counts every match, while Results holds only the first five; the query runs
            // once for each.
            object Set(IEnumerable<object> results) => new { Total = results.Count(), Results = results.Take(5) };
            return new
            {
                Tracks = Set(Found(catalog.Tracks, q, TrackText).Select(t => Track(c, t))),
                Channels = Set(Found(catalog.Channels, q, ChannelText).Select(ch => Channel(c, ch))),
                Shows = Set(Found(catalog.Shows, q, ShowText).Select(s => Show(c, s))),
                Playlists = Set(Found(catalog.Playlists, q, PlaylistText).Select(p => Playlist(c, p)))
            };
        });
        app.MapGet(V + "/search/{type}", (string type, HttpContext context) =>
        {
            var r = context.Request;
            var c = Context(r);
            var q = Query(r, "q");
            // The playlist matches are kept apart because both the playlists branch and the facets
            // use them.
            var playlists = Found(catalog.Playlists, q, PlaylistText);
            var results = type switch
            {
                "tracks" => Found(catalog.Tracks, q, TrackText).Select(t => Track(c, t)),
                "channels" => Found(catalog.Channels, q, ChannelText).Select(ch => Channel(c, ch)),
                "shows" => Found(catalog.Shows, q, ShowText).Select(s => Show(c, s)),
                "playlists" => playlists.Select(p => Playlist(c, p)),
                _ => null
            };
            // Any type other than the four gives 404.
            if (results == null) return Results.NotFound();
            // Facets are given only for playlists, built from the matches with no tag selected.
            var facets = type == "playlists" ? TagFacets(playlists, null) : Array.Empty<object>();
            // Only legacy_result=false wraps the page with Metadata; a missing parameter or any
            // other value gives the plain page.
            return Query(r, "legacy_result") == "false"
                ? Page(context, results, page => new { Results = page, Metadata = new { Facets = facets } })
                : Page(context, results);
        });

        app.MapGet(V + "/playlists", (HttpContext context) =>
        {
            var r = context.Request;
            var c = Context(r);
            var tag = Query(r, "tag");
            // The tag filter ignores case; with no tag, every playlist passes.
            var playlists = catalog.Playlists.Where(p => tag == null || p.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase));
            // Ascending DaysOld puts the newest first, so created_at_descending and recently_added
            // mean newest first and oldest means the reverse. Any other or missing order_by sorts
            // by popularity, highest first.
            playlists = Query(r, "order_by") switch
            {
                "name_ascending" or "alphabetically" or "follow_name" => playlists.OrderBy(p => p.Name),
                "name_descending" => playlists.OrderByDescending(p => p.Name),
                "created_at_descending" or "recently_added" => playlists.OrderBy(p => p.DaysOld),
                "oldest" => playlists.OrderByDescending(p => p.DaysOld),
                _ => playlists.OrderByDescending(p => p.Popularity)
            };
            // Facets here come from the whole catalog with the chosen tag, not from the filtered
            // list.
            return Page(context, playlists.Select(p => Playlist(c, p)),
                page => new { Results = page, Metadata = new { Facets = TagFacets(catalog.Playlists, tag) } });
        });
        app.MapGet(V + "/curators/{slug}", (string slug, HttpRequest r) =>
        {
            // An unknown slug gives 404.
            if (catalog.Curators.Find(x => x.Slug == slug) is not { } curator) return Results.NotFound();
            // PlayCount adds up the play counts of all of the curator's playlists.
            var playlists = catalog.Playlists.Where(p => p.CuratorId == curator.Id).ToList();
            return Results.Json(new
            {
                curator.Id, curator.Name, curator.Slug, curator.Official, Images = Images(Context(r), "curator-" + curator.Id, "default"),
                curator.Bio, PlaylistCount = playlists.Count, PlayCount = playlists.Sum(p => p.PlayCount)
            });
        });
        // The curator's playlists, most popular first, or 404 for an unknown slug.
        app.MapGet(V + "/curators/{slug}/playlists", (string slug, HttpRequest r) =>
            catalog.Curators.Find(x => x.Slug == slug) is not { } curator ? Results.NotFound()
                : Results.Json(catalog.Playlists.Where(p => p.CuratorId == curator.Id).OrderByDescending(p => p.Popularity).Select(p => Playlist(Context(r), p))));

        app.MapGet(V + "/playlists/{playlist}", (string playlist, HttpRequest r) =>
            catalog.Playlist(playlist) is { } p ? Results.Json(Playlist(Context(r), p)) : Results.NotFound());

        app.MapGet(V + "/follows/{kind}", (string kind, HttpRequest r) => AsCaller(r, m =>
        {
            var c = Context(r);
            // A follow is stored with its singular kind, so "show" + "s" matches a request for
            // "shows". Follows whose item no longer resolves become null and are dropped, and the
            // order stays that of m.Follows, newest first, because POST inserts at the front.
            var followed = m.Follows.Select(f => f.Kind + "s" == kind ? Followable(c, f.Kind, f.Id) : null).Where(x => x != null);
            // Any kind other than shows or playlists gives 404.
            return kind is "shows" or "playlists" ? Results.Json(followed.ToList()) : Results.NotFound();
        }));
        // POST and DELETE share one handler; each registration captures its own value of method.
        foreach (var method in new[] { "POST", "DELETE" })
        {
            app.MapMethods(V + "/{kind}/{id:long}/follow", new[] { method }, (string kind, long id, HttpRequest r) => AsCaller(r, m =>
            {
                // TrimEnd turns "shows" into "show" and "playlists" into "playlist", the stored
                // form of the kind.
                var follow = (kind.TrimEnd('s'), id);
                if (kind is not ("shows" or "playlists") || Followable(Context(r), follow.Item1, id) == null) return Results.NotFound();
                // Removing first lets a repeated POST move the follow to the front without a
                // duplicate; a DELETE of something not followed still gets 204.
                m.Follows.Remove(follow);
                if (method == "DELETE") return Results.NoContent();
                m.Follows.Insert(0, follow);
                return Results.StatusCode(201);
            }));
        }
    }

    /// <summary>
    /// Any kind other than "show" is looked up as a playlist, so callers must check the kind first;
    /// the result is null when no item has that id.
    /// </summary>
    object Followable(Ctx c, string kind, long id) => kind == "show"
        ? catalog.Shows.Find(s => s.Id == id) is { } s ? Show(c, s) : null
        : catalog.Playlists.Find(p => p.Id == id) is { } p ? Playlist(c, p) : null;

    /// <summary>The items whose text holds the query, ignoring case; every item for an empty query.</summary>
    static IEnumerable<T> Found<T>(IEnumerable<T> items, string query, Func<T, string> text) =>
        items.Where(item => string.IsNullOrWhiteSpace(query) || text(item).Contains(query.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A track without a known artist is searched by its title alone, since a null name is appended
    /// as empty.
    /// </summary>
    string TrackText(TrackData t) => t.Title + " " + catalog.Artists.Find(a => a.Id == t.ArtistId)?.Name;
    static string ChannelText(ChannelData ch) => ch.Name + " " + ch.Key + " " + ch.Description;
    static string ShowText(ShowData s) => s.Name + " " + s.ArtistsTagline + " " + s.Description;
    /// <summary>
    /// Tags are joined with spaces, so a query can match a tag or the curator's name as well as the
    /// name and description.
    /// </summary>
    string PlaylistText(PlaylistData p) => p.Name + " " + p.Description + " " + string.Join(" ", p.Tags) + " " + catalog.Curators.Find(x => x.Id == p.CuratorId)?.Name;

    /// <summary>The app's version from its User-Agent, "AppId/1.2 Android/10"; null when it names none.</summary>
    static Version AppVersion(HttpRequest r) =>
        Version.TryParse(r.Headers.UserAgent.ToString().Split(' ')[0].Split('/').ElementAtOrDefault(1), out var version) ? version : null;
}
