// The service's content, read from data.json (embedded), and its broadcast clock: each channel
// loops its tracks from the server's start, and each show airs on its channel at times counted
// from the server's start. Nothing here changes after loading.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IxsaZo.Server;

public record ArtistData(long Id, string Name);
public record TrackData(long Id, string Title, long ArtistId, int Length, bool Mix);
public record ChannelData(long Id, string Key, string Name, string Description, string ChannelDirector, string AdDfpUnitId, long[] Tracks);
public record FilterData(long Id, string Key, string Name, long[] Channels);
public record ScheduleData(long ChannelId, int FirstOffsetMinutes, int EveryMinutes, int DurationMinutes, bool Reminder);
public record EpisodeData(long Id, string ArtistsTagline, int AiredDaysAgo, long[] Tracks);
public record ShowData(long Id, string Name, string Slug, long[] ArtistIds, string ArtistsTagline, string Description, ScheduleData Schedule, EpisodeData[] Episodes);
public record CuratorData(long Id, string Name, string Slug, bool Official, string Bio);
public record PlaylistData(long Id, string Name, string Slug, long CuratorId, string Description, string[] Tags, long[] Tracks, int DaysOld, float Popularity, long PlayCount);
public record QualityData(int Id, string Key, string Name, string Description, int Position, int KiloBitrate, bool PremiumOnly, string[] DefaultFor);
public record StreamSetData(long Id, string Key, string Description, int Bitrate);
public record PlanData(long Id, string Key, string Name, bool Active, bool AllowTrial, int? TrialDurationDays, bool MobileOnly,
    JsonArray Services, JsonArray PriceSets, Dictionary<string, JsonArray> MobileProducts);
public record SkipRule(uint SkipLimit, string SkipPeriod);
public record SeedMember(long Id, string Email, string Password, string FirstName, string LastName, long[] Favorites, int CreatedDaysAgo);

/// <summary>One airing of a show: its id encodes the show and the airing's number.</summary>
public record Airing(long Id, ShowData Show, int Number, DateTimeOffset Start, DateTimeOffset End, DateTimeOffset PreciseEnd, List<TrackData> Tracks);

/// <summary>A track on a channel's timeline; EventId is set while a show airs.</summary>
public record Slot(TrackData Track, DateTimeOffset Start, long? EventId)
{
    public DateTimeOffset End => Start.AddSeconds(Track.Length);
}

public class Catalog
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    const long AiringsPerShow = 100000;

    public string Country { get; init; }
    public string GenericNotification { get; init; }
    public string MinimumAppVersion { get; init; }
    public List<ArtistData> Artists { get; init; }
    public List<TrackData> Tracks { get; init; }
    public List<ChannelData> Channels { get; init; }
    public List<FilterData> ChannelFilters { get; init; }
    public List<ShowData> Shows { get; init; }
    public List<CuratorData> Curators { get; init; }
    public List<PlaylistData> Playlists { get; init; }
    public List<QualityData> Qualities { get; init; }
    public List<StreamSetData> StreamSets { get; init; }
    public List<PlanData> Plans { get; init; }
    public Dictionary<string, JsonArray> AdRulesets { get; init; }
    public JsonArray SettingGroups { get; init; }
    public Dictionary<string, SkipRule> SkipRulesets { get; init; }
    public List<SeedMember> Members { get; init; }

    /// <summary>The server's start, to the minute: the origin of every schedule.</summary>
    public DateTimeOffset Origin { get; private set; }

    public static Catalog Load(DateTimeOffset now)
    {
        using var stream = typeof(Catalog).Assembly.GetManifestResourceStream("data.json");
        var catalog = JsonSerializer.Deserialize<Catalog>(stream, Json);
        catalog.Origin = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, TimeSpan.Zero);
        return catalog;
    }

    public TrackData Track(long id) => Tracks.Find(t => t.Id == id);
    public ChannelData Channel(long id) => Channels.Find(c => c.Id == id);
    public ShowData Show(string idOrSlug) => Shows.Find(s => s.Slug == idOrSlug || s.Id.ToString() == idOrSlug);
    public PlaylistData Playlist(string idOrSlug) => Playlists.Find(p => p.Slug == idOrSlug || p.Id.ToString() == idOrSlug);
    public List<TrackData> TracksOf(IEnumerable<long> ids) => ids.Select(Track).Where(t => t != null).ToList();
    public List<string> Tags => Playlists.SelectMany(p => p.Tags).Distinct().ToList();

    public Airing Airing(ShowData show, long number)
    {
        if (number < 0 || number >= AiringsPerShow) return null;
        var s = show.Schedule;
        var start = Origin.AddMinutes(s.FirstOffsetMinutes + number * s.EveryMinutes);
        var tracks = TracksOf(show.Episodes[number % show.Episodes.Length].Tracks);
        return new Airing(show.Id * AiringsPerShow + number, show, (int)number, start, start.AddMinutes(s.DurationMinutes),
            start.AddSeconds(tracks.Sum(t => t.Length)), tracks);
    }

    public Airing Airing(long eventId) =>
        Shows.Find(s => s.Id == eventId / AiringsPerShow) is { } show ? Airing(show, eventId % AiringsPerShow) : null;

    /// <summary>The show's airings that have not ended at the given time, the one in progress first.</summary>
    public IEnumerable<Airing> AiringsFrom(ShowData show, DateTimeOffset time)
    {
        var s = show.Schedule;
        var number = Math.Max(0, (long)Math.Floor((time - Origin.AddMinutes(s.FirstOffsetMinutes)).TotalMinutes / s.EveryMinutes));
        for (var airing = Airing(show, number); airing != null; airing = Airing(show, airing.Number + 1))
        {
            if (airing.PreciseEnd > time) yield return airing;
        }
    }

    public Airing AiringAt(long channelId, DateTimeOffset time) => Shows
        .Where(s => s.Schedule.ChannelId == channelId)
        .Select(s => AiringsFrom(s, time).FirstOrDefault())
        .FirstOrDefault(a => a != null && a.Start <= time);

    /// <summary>What the channel airs from the given time on: its loop, or a show while one airs.</summary>
    public IEnumerable<Slot> Timeline(ChannelData channel, DateTimeOffset from)
    {
        var time = from.AddTicks(-(from.Ticks % TimeSpan.TicksPerSecond));
        while (true)
        {
            var airing = AiringAt(channel.Id, time);
            var slot = airing != null
                ? SlotAt(airing.Tracks, airing.Start, time, airing.Id)
                : SlotAt(TracksOf(channel.Tracks), Origin.AddSeconds(-37 * channel.Id), time, null);
            yield return slot;
            // A loop track gives way to a show that starts before it ends.
            var nextShow = airing != null ? null : Shows.Where(s => s.Schedule.ChannelId == channel.Id)
                .Select(s => AiringsFrom(s, time).FirstOrDefault(a => a.Start > time)?.Start).Min();
            time = nextShow < slot.End ? nextShow.Value : slot.End;
        }
    }

    static Slot SlotAt(List<TrackData> tracks, DateTimeOffset origin, DateTimeOffset time, long? eventId)
    {
        var cycle = tracks.Sum(t => t.Length);
        var position = (((long)(time - origin).TotalSeconds % cycle) + cycle) % cycle;
        var start = time.AddSeconds(-position);
        foreach (var track in tracks)
        {
            if (position < track.Length) return new Slot(track, start, eventId);
            position -= track.Length;
            start = start.AddSeconds(track.Length);
        }
        throw new InvalidOperationException("empty track list");
    }
}
