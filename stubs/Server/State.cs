// What the service learns while it runs, held in memory only: members and their sessions,
// favourites, votes, follows, listen history, preferences, skips, reset tokens and routines.
// Requests that touch it are served one at a time (see Program.cs), so nothing here locks.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace IxsaZo.Server;

public class Member
{
    public long Id;
    public string Email, Password, FirstName, LastName, ApiKey = State.NewKey();
    public DateTimeOffset CreatedAt;
    public List<long> Favorites = new();
    public HashSet<string> FeatureEvents = new();
    /// <summary>A new member has not yet been asked about personalised ads.</summary>
    public Dictionary<string, bool?> DataPreferences = new() { ["personalize_ads"] = null, ["newsletters"] = false, ["marketing_and_promotions"] = false };
    public List<QualityPreference> QualityPreferences = new();
    /// <summary>Only a store-confirmed purchase would add one; no store exists here.</summary>
    public List<JsonObject> Subscriptions = new(), Payments = new();
    public DateTimeOffset SkipWindowEnd;
    public int SkipsInWindow;
    /// <summary>Most recently followed first: ("show" | "playlist", id).</summary>
    public List<(string Kind, long Id)> Follows = new();
    public List<HistoryEntry> History = new();
    public Dictionary<long, int> PlaylistPositions = new();

    public bool IsPremium => Subscriptions.Any(s => (string)s["status"] == "active");
}

public record QualityPreference(int QualityId, string ClientDeviceCategory, int ClientDeviceCategoryId, string ConnectionClass);
public record HistoryEntry(DateTimeOffset Started, long? ChannelId, long? PlaylistId, long TrackId);
public record Vote(long MemberId, long TrackId, bool Up, long? ChannelId, long? PlaylistId);
public record Session(string Id, string Key, string AudioToken, Member Member)
{
    public string SsoToken { get; set; }
}
public record Routine(long ChannelId, DateTimeOffset Next);

public class State
{
    public readonly List<Member> Members = new();
    public readonly List<Session> Sessions = new();
    /// <summary>"provider:user_token" of a linked social identity, to its member.</summary>
    public readonly Dictionary<string, Member> SocialIdentities = new();
    public readonly Dictionary<string, Member> ResetTokens = new();
    public readonly Dictionary<string, string> LastResetToken = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<Vote> Votes = new();
    public readonly Dictionary<long, Routine> Routines = new();
    public readonly List<JsonNode> PerformanceEvents = new();
    long nextRoutineId = 1, nextSessionId = 1;

    public State(Catalog catalog)
    {
        foreach (var seed in catalog.Members)
        {
            var member = AddMember(seed.Email, seed.Password, seed.FirstName, seed.LastName, catalog.Origin.AddDays(-seed.CreatedDaysAgo), seed.Id);
            member.Favorites.AddRange(seed.Favorites);
            // A seed member is an established account that has answered the privacy notice.
            member.DataPreferences["personalize_ads"] = true;
        }
    }

    public static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public Member AddMember(string email, string password, string firstName, string lastName, DateTimeOffset now, long? id = null)
    {
        var member = new Member
        {
            Id = id ?? Members.Select(m => m.Id).DefaultIfEmpty(0).Max() + 1,
            Email = email, Password = password, FirstName = firstName, LastName = lastName, CreatedAt = now
        };
        Members.Add(member);
        return member;
    }

    public Member FindMember(string email) => Members.Find(m => string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase));

    public Member SignIn(string email, string password) =>
        FindMember(email) is { Password: not null } m && m.Password == password ? m : null;

    public Session NewSession(Member member)
    {
        var session = new Session((nextSessionId++).ToString(), NewKey(), NewKey(), member);
        Sessions.Add(session);
        return session;
    }

    public Session FindSession(string key) => key == null ? null : Sessions.Find(s => s.Key == key);

    public long NewRoutine(long channelId, DateTimeOffset next)
    {
        Routines[nextRoutineId] = new Routine(channelId, next);
        return nextRoutineId++;
    }
}
