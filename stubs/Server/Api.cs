// The REST API's shared part: who is calling, paging, and the JSON shapes of the models as the
// client reads them (snake_case names, see the [DataMember] names in IxsaZo/src/Api).
// The routes are in Api.Members.cs, Api.Content.cs and Api.Playback.cs.
using System.Globalization;
using System.IO.Hashing;
using System.Net;
using System.Text;

namespace IxsaZo.Server;

public partial class Api
{
    /// <summary>Every API path starts with the network key; any key is served.</summary>
    const string V = "/v1/{net}";

    readonly Catalog catalog;
    readonly State state;
    readonly Func<DateTimeOffset> clock;

    public Api(Catalog catalog, State state, Func<DateTimeOffset> clock)
    {
        this.catalog = catalog;
        this.state = state;
        this.clock = clock;
    }

    DateTimeOffset Now => clock();

    public void Map(WebApplication app)
    {
        // A session key the service doesn't know (ended, or never made) is refused, before any api_key.
        app.Use(async (context, next) =>
        {
            string sessionKey = context.Request.Headers["X-Session-Key"];
            if (!string.IsNullOrEmpty(sessionKey) && state.FindSession(sessionKey) == null) context.Response.StatusCode = 403;
            else await next();
        });
        MapMembers(app);
        MapContent(app);
        MapPlayback(app);
    }

    /// <summary>What a shape needs of the request: this server's address, the caller, the audio bitrate.</summary>
    record Ctx(string Base, string Host, Member Member, int Kbps);

    Ctx Context(HttpRequest request)
    {
        var member = Caller(request);
        return new Ctx($"{request.Scheme}://{request.Host}", request.Host.ToString(), member, Quality(request, member).KiloBitrate);
    }

    /// <summary>The member of the X-Session-Key header, else of the api_key or audio_token parameter.</summary>
    Member Caller(HttpRequest request) =>
        state.FindSession(request.Headers["X-Session-Key"])?.Member
        ?? (Query(request, "api_key") is { } apiKey ? state.Members.Find(m => m.ApiKey == apiKey) : null)
        ?? (Query(request, "audio_token") is { } audioToken ? state.Sessions.Find(s => s.AudioToken == audioToken)?.Member : null);

    /// <summary>Runs answer for the member of the path, when that member is the caller: 401 without a caller, 403 for another member.</summary>
    IResult AsMember(HttpRequest request, long memberId, Func<Member, IResult> answer) =>
        Caller(request) is not { } caller ? Results.StatusCode(401)
        : caller.Id != memberId ? Results.StatusCode(403)
        : answer(caller);

    IResult AsCaller(HttpRequest request, Func<Member, IResult> answer) =>
        Caller(request) is { } caller ? answer(caller) : Results.StatusCode(401);

    /// <summary>The first value (the client may repeat paging parameters).</summary>
    static string Query(HttpRequest request, string name) => request.Query.TryGetValue(name, out var values) ? values[0] : null;

    static long? QueryLong(HttpRequest request, string name) => long.TryParse(Query(request, name), out var value) ? value : null;

    static async Task<IFormCollection> Form(HttpRequest request) => request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;

    static IResult Errors(object errors) => Results.Json(new { errors }, statusCode: 422);

    /// <summary>One page of items, with the Paginate-* headers; body shapes the page (a plain list by default).</summary>
    static IResult Page<T>(HttpContext context, IEnumerable<T> items, Func<List<T>, object> body = null)
    {
        var all = items.ToList();
        var page = Math.Max(1, (int)(QueryLong(context.Request, "page") ?? 1));
        var perPage = Math.Clamp((int)(QueryLong(context.Request, "per_page") ?? 10), 1, 100);
        var headers = context.Response.Headers;
        headers["Paginate-Page"] = page.ToString();
        headers["Paginate-Pages"] = Math.Max(1, (all.Count + perPage - 1) / perPage).ToString();
        headers["Paginate-Records"] = all.Count.ToString();
        headers["Paginate-PerPage"] = perPage.ToString();
        var onPage = all.Skip((page - 1) * perPage).Take(perPage).ToList();
        return Results.Json(body == null ? onPage : body(onPage));
    }

    /// <summary>The quality the request asks for (quality_id), else the caller's choice for the connection class, else its default.</summary>
    QualityData Quality(HttpRequest request, Member member)
    {
        var connectionClass = request.Headers["X-Connection-Class"] == "cellular" ? "cellular" : "wifi";
        var id = QueryLong(request, "quality_id") ?? member?.QualityPreferences.Find(p => p.ConnectionClass == connectionClass)?.QualityId;
        return catalog.Qualities.Find(q => q.Id == id && (!q.PremiumOnly || member?.IsPremium == true))
            ?? catalog.Qualities.Find(q => q.DefaultFor.Contains(connectionClass)) ?? catalog.Qualities[0];
    }

    // ---- Shapes ----

    static Dictionary<string, string> Images(Ctx c, string name, params string[] keys) =>
        keys.ToDictionary(key => key, key => $"//{c.Host}/v1/assets/image/{name}-{key}.jpg{{?size,height,width,quality,pad}}");

    object Member(Member m) => new
    {
        m.Id, m.ApiKey, m.Email, m.FirstName, m.LastName, m.CreatedAt, m.Subscriptions, FeatureEvents = FeatureEvents(m)
    };

    static Dictionary<string, bool> FeatureEvents(Member m) => new[] { "first_time_skip", "first_time_live_show_skip", "first_time_votedown" }
        .Concat(m.FeatureEvents).Distinct().ToDictionary(key => key, m.FeatureEvents.Contains);

    object Session(Session s) => new { s.Id, Member = Member(s.Member), s.Key, s.SsoToken, s.AudioToken };

    object Artist(Ctx c, long id) => catalog.Artists.Find(a => a.Id == id) is { } a
        ? new { a.Id, a.Name, Images = Images(c, "artist-" + a.Id, "default") } : null;

    /// <summary>A track; with a context and a start it is a scheduled TrackWithContext.</summary>
    object Track(Ctx c, TrackData t, bool interactive = true, string context = null, DateTimeOffset? startsAt = null) => new
    {
        t.Id, t.Length, DisplayTitle = t.Title, DisplayArtist = catalog.Artists.Find(a => a.Id == t.ArtistId)?.Name, t.Mix,
        ContentAccessibility = "full_access",
        Content = new { Assets = new[] { new { Url = $"{c.Base}/v1/assets/audio/{c.Kbps}/{t.Id}.mp3" } }, Interactive = interactive, t.Length, Offset = 0 },
        Votes = Votes(t.Id),
        // Before "images": the client merges the artist's images into the track's, later ones winning.
        Artist = Artist(c, t.ArtistId),
        Images = Images(c, "track-" + t.Id, "default"),
        PlayerContext = context, StartsAt = startsAt
    };

    object Votes(long trackId)
    {
        var votes = state.Votes.Where(v => v.TrackId == trackId).ToList();
        return new
        {
            Up = votes.Count(v => v.Up), Down = votes.Count(v => !v.Up),
            WhoUpvoted = Bloom(votes.Where(v => v.Up)), WhoDownvoted = Bloom(votes.Where(v => !v.Up))
        };
    }

    /// <summary>The voters' member ids as the client's BloomFilter tests them: CRC-32 of "id:seed+i".</summary>
    static object Bloom(IEnumerable<Vote> votes)
    {
        const uint size = 256, seed = 7;
        const int hashes = 3;
        var bits = new uint[size / 32];
        foreach (var vote in votes)
        {
            for (var i = 0; i < hashes; i++)
            {
                var bit = Crc32.HashToUInt32(Encoding.ASCII.GetBytes($"{vote.MemberId}:{seed + i}")) % size;
                bits[bit / 32] |= 1u << (int)(bit % 32);
            }
        }
        return new { Size = size, Hashes = hashes, Seed = seed, Bits = bits };
    }

    object Channel(Ctx c, ChannelData ch, bool withCurrentTrack = true) => new
    {
        ch.Id, ch.Key, ch.Name, ch.Description, ch.ChannelDirector, ch.AdDfpUnitId,
        Images = Images(c, "channel-" + ch.Id, "default", "compact", "label_less"),
        CurrentTrack = withCurrentTrack ? CurrentTrack(c, ch) : null
    };

    object CurrentTrack(Ctx c, ChannelData ch)
    {
        var slot = catalog.Timeline(ch, Now).First();
        return new { ChannelId = ch.Id, Track = Track(c, slot.Track, false, "Radio", slot.Start) };
    }

    object Show(Ctx c, ShowData s, bool withEvent = true)
    {
        var next = catalog.AiringsFrom(s, Now).First();
        var every = s.Schedule.EveryMinutes;
        return new
        {
            s.Id, ParentShowId = (long?)null, s.Name, s.ArtistsTagline, Artists = s.ArtistIds.Select(a => Artist(c, a)),
            s.Description, DescriptionHtml = $"<p>{WebUtility.HtmlEncode(s.Description)}</p>", AssetId = 1000 + s.Id,
            Channels = new[] { Channel(c, catalog.Channel(s.Schedule.ChannelId), false) },
            NextStartAt = next.Start, NextEndAt = next.End,
            HumanReadableSchedule = new[] { every % 60 == 0 ? $"Every {every / 60} hours" : $"Every {every} minutes" },
            s.Slug, Following = c.Member?.Follows.Contains(("show", s.Id)) == true,
            UpcomingEvent = withEvent ? Event(c, next, withShow: false) : null,
            Images = Images(c, "show-" + s.Id, "default", "compact", "horizontal_banner")
        };
    }

    /// <summary>An airing; with tracks it is also the ScheduledEvent that the player fetches.</summary>
    object Event(Ctx c, Airing a, bool withShow = true, bool withTracks = false) => new
    {
        a.Id, Show = withShow ? Show(c, a.Show, withEvent: false) : null,
        StartAt = a.Start, EndAt = a.End, PreciseEndAt = a.PreciseEnd, ReminderNotification = a.Show.Schedule.Reminder,
        Tracks = withTracks ? a.Tracks.Select((t, i) => Track(c, t, false, "Radio", a.Start.AddSeconds(a.Tracks.Take(i).Sum(x => x.Length)))) : null
    };

    object Episode(Ctx c, EpisodeData e) => new
    {
        e.Id, StartAt = catalog.Origin.AddDays(-e.AiredDaysAgo), e.ArtistsTagline,
        Tracks = catalog.TracksOf(e.Tracks).Select(t => Track(c, t, true, "Show"))
    };

    object Playlist(Ctx c, PlaylistData p)
    {
        var length = catalog.TracksOf(p.Tracks).Sum(t => t.Length);
        var curator = catalog.Curators.Find(x => x.Id == p.CuratorId);
        return new
        {
            p.Id, p.Name, p.Slug,
            Curator = new { curator.Id, curator.Name, curator.Slug, curator.Official, Images = Images(c, "curator-" + curator.Id, "default") },
            p.Description, Duration = length >= 3600 ? $"{length / 3600} hr {length % 3600 / 60} min" : $"{length / 60} min",
            FollowCount = state.Members.Count(m => m.Follows.Contains(("playlist", p.Id))), TrackCount = p.Tracks.Length, Length = length,
            p.PlayCount, p.Popularity, Tags = p.Tags.Select(Tag), Images = Images(c, "playlist-" + p.Id, "default")
        };
    }

    object Tag(string name) => new { Id = catalog.Tags.IndexOf(name) + 1, Name = name };

    /// <summary>The tags of the playlists as search facets; active marks the one filtered on.</summary>
    object TagFacets(IEnumerable<PlaylistData> playlists, string active) => playlists.SelectMany(p => p.Tags).GroupBy(t => t)
        .Select(g => new { Label = g.Key, Field = "tag_name", Name = g.Key, Count = g.Count(), Active = g.Key == active });

    object Plan(PlanData p, Member member, string productType) => new
    {
        AllowTrial = p.AllowTrial && member?.Subscriptions.Count is null or 0, p.Key, p.Id, p.TrialDurationDays, p.Name, p.PriceSets,
        Products = productType == null ? p.MobileProducts.Values.SelectMany(a => a).ToList() : p.MobileProducts.GetValueOrDefault(productType)?.ToList(),
        p.MobileOnly, p.Services
    };

    static string Rfc2822(DateTimeOffset time) => time.ToString("ddd, dd MMM yyyy HH:mm:ss K", CultureInfo.InvariantCulture);
}
