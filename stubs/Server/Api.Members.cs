// Members: sessions, sign-up, password reset, social sign-in, favourites, plans and purchases,
// preferences and feature events.
using System.Text.Json.Nodes;

namespace IxsaZo.Server;

/// <summary>
/// Password is read only when Email already belongs to a member who is not yet linked to this
/// identity.
/// </summary>
public record SocialIdentityIn(string IdentityProvider, string UserToken, string DisplayName, string Email, string Password);
public record FavoritesIn(List<FavoriteIn> Favorites);
/// <summary>
/// Position only orders the list; the stored favourites are renumbered from zero.
/// </summary>
public record FavoriteIn(long ChannelId, int Position);
/// <summary>
/// QualityId is nullable, so a body without it finds no quality and is refused as invalid.
/// </summary>
public record QualityPreferenceIn(int? QualityId, string ClientDeviceCategory, int ClientDeviceCategoryId, string ConnectionClass);

public partial class Api
{
    /// <summary>
    /// The same minimum applies to sign-up and to password reset, through PasswordError.
    /// </summary>
    const int MinimumPasswordLength = 6;

    void MapMembers(WebApplication app)
    {
        app.MapPost(V + "/member_sessions", async (HttpRequest r) =>
        {
            var form = await Form(r);
            // A wrong username and a wrong password get the same error; a success opens a new
            // session and answers 201.
            return state.SignIn(form["member_session[username]"], form["member_session[password]"]) is { } member
                ? Results.Json(Session(state.NewSession(member)), statusCode: 201)
                : Errors(new { password = "is invalid" });
        });
        app.MapGet(V + "/member_sessions/{key}", (string key) =>
            state.FindSession(key) is { } s ? Results.Json(Session(s)) : Results.NotFound());
        // An unknown key gets 404 before the api_key is checked; only the api_key of the session's
        // own member may end it.
        app.MapDelete(V + "/member_sessions/{key}", (string key, HttpRequest r) =>
        {
            var session = state.FindSession(key);
            if (session == null) return Results.NotFound();
            if (session.Member.ApiKey != Query(r, "api_key")) return Results.StatusCode(401);
            state.Sessions.Remove(session);
            return Results.NoContent();
        });
        app.MapPost(V + "/member_sessions/sso_token", async (HttpRequest r) =>
        {
            // The form's member_session[id] is looked up as a session key.
            if (state.FindSession((await Form(r))["member_session[id]"]) is not { } session) return Results.NotFound();
            // Each call replaces the session's SsoToken with a fresh key.
            session.SsoToken = State.NewKey();
            return Results.Json(Session(session), statusCode: 201);
        });

        app.MapPost(V + "/members/authenticate", async (HttpRequest r) =>
        {
            var form = await Form(r);
            // This checks credentials like a session sign-in but returns the member and opens no
            // session.
            return state.SignIn(form["username"], form["password"]) is { } member ? Results.Json(Member(member)) : Errors(new { password = "is invalid" });
        });
        app.MapPost(V + "/members", async (HttpRequest r) =>
        {
            var form = await Form(r);
            string email = form["member[email]"], password = form["member[password]"];
            // Errors are gathered per field, each with a list of messages, so one answer can
            // report the email and the password together.
            var errors = new Dictionary<string, List<string>>();
            // On a field's first message, the assignment expression stores a new list and hands it
            // back so the message can be added.
            void Add(string field, string message) => (errors.TryGetValue(field, out var list) ? list : errors[field] = new()).Add(message);
            // A blank email or one without '@' is invalid, and only an email that passes this
            // check is tested for being taken.
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) Add("email", "is invalid");
            else if (state.FindMember(email) != null) Add("email", "has already been taken");
            if (PasswordError(password) is { } passwordError) Add("password", passwordError);
            // The confirmation is compared with the password as given, so "abc" confirmed as "abc"
            // gets only the too-short error, and a missing password with a missing confirmation
            // gets no mismatch.
            if (password != form["member[password_confirmation]"]) Add("password_confirmation", "doesn't match Password");
            if (errors.Count > 0) return Errors(errors);
            // The email is stored trimmed.
            var member = state.AddMember(email.Trim(), password, form["member[first_name]"], form["member[last_name]"], Now);
            return Results.Json(Member(member), statusCode: 201);
        });
        app.MapPost(V + "/members/{id:long}/send_activation", async (long id, HttpRequest r) =>
        {
            var member = state.Members.Find(m => m.Id == id);
            if (member == null) return Results.NotFound();
            // An unknown id gets 404 before the api_key is compared; no e-mail is sent, and only
            // the message text is returned.
            return member.ApiKey == (await Form(r))["api_key"] ? Results.Json($"Activation e-mail sent to {member.Email}") : Results.StatusCode(401);
        });
        app.MapPost(V + "/members/send_reset_password", async (HttpRequest r) =>
        {
            // An unknown username gets 404.
            if (state.FindMember((await Form(r))["username"]) is not { } member) return Results.NotFound();
            var token = State.NewKey();
            // Tokens accumulate in ResetTokens, so an earlier token stays usable until it is used,
            // while LastResetToken keeps only the newest per email for the test route.
            state.ResetTokens[token] = member;
            state.LastResetToken[member.Email] = token;
            return Results.Json($"Reset password e-mail sent to {member.Email}");
        });
        app.MapPost(V + "/members/reset_password/{token}", async (string token, HttpRequest r) =>
        {
            if (!state.ResetTokens.TryGetValue(token, out var member)) return Results.NotFound();
            string password = (await Form(r))["password"];
            // A password that fails the checks leaves the token usable for another try.
            if (PasswordError(password) is { } error) return Errors(new { password = new[] { error } });
            member.Password = password;
            // A successful reset removes both the token and the email's latest-token entry.
            state.ResetTokens.Remove(token);
            state.LastResetToken.Remove(member.Email);
            return Results.Json("Password changed");
        });
        // Test only: the token that the reset e-mail would carry. No e-mail is sent from here.
        app.MapGet("/test/reset_tokens/{email}", (string email) =>
            state.LastResetToken.TryGetValue(email, out var token) ? Results.Json(new { email, token }) : Results.NotFound());

        app.MapPost(V + "/social_identities", (SocialIdentityIn identity) =>
        {
            // A missing body or a blank provider or user token gets the same error on user_token.
            if (string.IsNullOrEmpty(identity?.IdentityProvider) || string.IsNullOrEmpty(identity.UserToken)) return Errors(new { user_token = "can't be blank" });
            // Provider and token together identify the social identity.
            var key = identity.IdentityProvider + ":" + identity.UserToken;
            // An identity that is already linked signs straight in and answers 200.
            if (state.SocialIdentities.TryGetValue(key, out var linked)) return Results.Json(Session(state.NewSession(linked)));
            if (string.IsNullOrWhiteSpace(identity.Email)) return Errors(new { email = "can't be blank" });
            if (state.FindMember(identity.Email) is { } existing)
            {
                // An existing email without a password gets 401, a wrong password gets an error,
                // and the right one links the identity to that member.
                if (identity.Password == null) return Results.StatusCode(401);
                if (existing.Password != identity.Password) return Errors(new { password = "is invalid" });
                state.SocialIdentities[key] = existing;
                return Results.Json(Session(state.NewSession(existing)));
            }
            // The display name splits at the first space only, so "Ada Lovelace King" gives first
            // name "Ada" and last name "Lovelace King".
            var names = (identity.DisplayName ?? "").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A member created here has a null password and answers 201.
            var member = state.AddMember(identity.Email.Trim(), null, names.ElementAtOrDefault(0), names.ElementAtOrDefault(1), Now);
            state.SocialIdentities[key] = member;
            return Results.Json(Session(state.NewSession(member)), statusCode: 201);
        });

        app.MapGet(V + "/members/{id:long}/subscriptions", (long id, HttpRequest r) => AsMember(r, id, m => Results.Json(m.Subscriptions)));
        app.MapGet(V + "/members/{id:long}/subscriptions/payments/{paymentId:long}", (long id, long paymentId, HttpRequest r) => AsMember(r, id, m =>
            m.Payments.Find(p => (long)p["id"] == paymentId) is { } payment ? Results.Json(payment) : Results.NotFound()));
        app.MapPost(V + "/members/{id:long}/subscriptions/mobile/{productType}/{planKey}", (long id, string productType, string planKey, HttpRequest r) => AsMember(r, id, m =>
            catalog.Plans.Find(p => p.Key == planKey)?.MobileProducts.ContainsKey(productType) != true
                ? Results.NotFound()
                // No store runs here, so no receipt or purchase was issued by one: each is refused.
                : Results.Text("Invalid Receipt", statusCode: 400)));

        app.MapGet(V + "/members/{id:long}/favorites", (long id, HttpRequest r) => AsMember(r, id, m => Results.Json(Favorites(m))));
        app.MapPost(V + "/members/{id:long}/favorites", (long id, FavoritesIn body, HttpRequest r) => AsMember(r, id, m =>
        {
            // The list is replaced as a whole. Entries are sorted by Position, ids of unknown
            // channels are dropped, and Distinct keeps the first place of a repeated id, so
            // positions 5→7, 1→3, 2→7 give [3, 7]. A missing body clears the favourites.
            m.Favorites = (body?.Favorites ?? new()).OrderBy(f => f.Position).Select(f => f.ChannelId)
                .Where(c => catalog.Channel(c) != null).Distinct().ToList();
            return Results.Json(Favorites(m));
        }));

        app.MapGet(V + "/plans/active", (HttpRequest r) =>
            Results.Json(catalog.Plans.Where(p => p.Active).Select(p => Plan(p, Caller(r), null))));
        app.MapGet(V + "/plans/active/mobile/{productType}", (string productType, HttpRequest r) => AsCaller(r, m =>
            catalog.Plans.Find(p => p.Active && p.MobileProducts.ContainsKey(productType)) is { } plan
                ? Results.Json(Plan(plan, m, productType)) : Results.NotFound()));
        // Unlike the active route, this one includes inactive plans.
        app.MapGet(V + "/plans/all/mobile/{productType}", (string productType, HttpRequest r) => AsCaller(r, m =>
            Results.Json(catalog.Plans.Where(p => p.MobileProducts.ContainsKey(productType)).Select(p => Plan(p, m, productType)))));
        app.MapGet(V + "/plans/{key}", (string key, HttpRequest r) =>
            catalog.Plans.Find(p => p.Key == key) is { } plan ? Results.Json(Plan(plan, Caller(r), null)) : Results.NotFound());

        app.MapGet(V + "/members/{id:long}/quality_preferences", (long id, HttpRequest r) => AsMember(r, id, m => Results.Json(m.QualityPreferences)));
        app.MapPost(V + "/members/{id:long}/quality_preferences", (long id, QualityPreferenceIn body, HttpRequest r) => AsMember(r, id, m =>
        {
            // A null or unknown QualityId finds nothing and is refused before the connection class
            // is checked.
            var quality = catalog.Qualities.Find(q => q.Id == body?.QualityId);
            if (quality == null) return Errors(new { quality_id = "is invalid" });
            if (body.ConnectionClass is not ("wifi" or "cellular")) return Errors(new { connection_class = "is invalid" });
            // A premium-only quality is refused with 403 for a member who is not premium.
            if (quality.PremiumOnly && !m.IsPremium) return Results.StatusCode(403);
            var preference = new QualityPreference(quality.Id, body.ClientDeviceCategory, body.ClientDeviceCategoryId, body.ConnectionClass);
            // A member keeps one preference per device category id and connection class; a new one
            // replaces the old, and the category name plays no part in the match.
            m.QualityPreferences.RemoveAll(p => p.ClientDeviceCategoryId == preference.ClientDeviceCategoryId && p.ConnectionClass == preference.ConnectionClass);
            m.QualityPreferences.Add(preference);
            return Results.Json(preference, statusCode: 201);
        }));

        app.MapGet(V + "/members/{id:long}/data_preferences", (long id, HttpRequest r) => AsMember(r, id, m => Results.Json(m.DataPreferences)));
        app.MapPut(V + "/members/{id:long}/data_preferences", (long id, Dictionary<string, bool?> body, HttpRequest r) => AsMember(r, id, m =>
        {
            foreach (var (key, value) in body ?? new())
            {
                // Only keys that already exist are updated; null values and unknown keys are
                // skipped, so no key is ever added.
                if (value.HasValue && m.DataPreferences.ContainsKey(key)) m.DataPreferences[key] = value;
            }
            return Results.Json(m.DataPreferences);
        }));
        app.MapPost(V + "/members/{id:long}/feature_events/{key}", (long id, string key, HttpRequest r) => AsMember(r, id, m =>
        {
            // The whole current set of feature events is returned with 201.
            m.FeatureEvents.Add(key);
            return Results.Json(FeatureEvents(m), statusCode: 201);
        }));
    }

    /// <summary>
    /// Null or empty gives "can't be blank"; any shorter string gives the too-short message, so
    /// "abc12" fails. Length alone counts, so six spaces pass.
    /// </summary>
    static string PasswordError(string password) =>
        string.IsNullOrEmpty(password) ? "can't be blank"
        : password.Length < MinimumPasswordLength ? $"is too short (minimum is {MinimumPasswordLength} characters)" : null;

    /// <summary>
    /// Positions are list indexes from zero, in the stored order.
    /// </summary>
    static List<object> Favorites(Member m) => m.Favorites.Select((channelId, position) => (object)new { ChannelId = channelId, Position = position }).ToList();
}
