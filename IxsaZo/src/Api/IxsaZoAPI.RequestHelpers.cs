/*
 * Shared plumbing for the API client, plus the playlist, quality, follow, data-preference and
 * feature-event calls. Every path is built as a relative Uri under NetworkPath ("/v1/" plus the
 * escaped network key), so it depends on the shared httpClient's base address. Most requests go
 * through BuildAuthenticatedRequest to pick up the current session key. Each call runs
 * EnsureSuccessStatusCodeIncludingResponse before reading the body and disposes the response
 * through a using block. The base URL comes from an environment variable when one is set,
 * otherwise from the development or production URL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Support;

namespace IxsaZo.Api {
    /// <summary>
    /// Base address, shared request helpers and the playlist, quality and feature-event calls.
    /// </summary>
    public partial class IxsaZoAPI : IDisposable {
        /// <summary>
        /// The one setting that points the app at another service, such as a local replacement:
        /// an absolute base URL.
        /// </summary>
        public const string BaseUrlEnvironmentVariable = "IXSAZO_API_BASE_URL";

        private static readonly object syncRoot = new object();

        public static readonly DateTimeOffset UnixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private static TimeSpan RequestTimeout => TimeSpan.FromSeconds(30);

        private static string BaseUrl {
            get {
                // Read on each access of BaseUrl; an empty or whitespace-only value counts as
                // unset and falls through to the built-in URLs.
                var configured = Environment.GetEnvironmentVariable(BaseUrlEnvironmentVariable);
                if (!string.IsNullOrWhiteSpace(configured)) {
                    return configured;
                }
                return UseDevelopment ? DevelopmentBaseUrl : ProductionBaseUrl;
            }
        }

        /// <summary>
        /// Follows the dispose pattern: the client is released only when disposing is true, not on
        /// a finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// Escaping keeps a key with spaces or '/' inside one path segment, so "a b" becomes
        /// "/v1/a%20b".
        /// </summary>
        private string NetworkPath => "/v1/" + Uri.EscapeDataString(networkKey);

        /// <summary>
        /// A request that carries the signed-in member's session key.
        /// </summary>
        private HttpRequestMessage BuildAuthenticatedRequest(HttpMethod method, Uri uri) {
            var request = new HttpRequestMessage(method, uri);
            // Read per request, so a session that changes at sign-in or sign-out applies to the
            // next call; without a session the request goes out with no header.
            var sessionKey = ApplicationCredentials.SessionKey;
            if (sessionKey != null) {
                request.Headers.Add(SessionKeyHeader, sessionKey);
            }
            return request;
        }

        /// <summary>
        /// The body is deserialized as T only after the status check, and the response is disposed
        /// once reading finishes.
        /// </summary>
        private async Task<T> GetResource<T>(Uri uri, CancellationToken token) {
            using (var response = await httpClient.SendAsync(BuildAuthenticatedRequest(HttpMethod.Get, uri), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<T>(token);
            }
        }

        /// <summary>
        /// One page of a list; the paging counts come from the Paginate-* headers.
        /// </summary>
        private async Task<PaginatedResponse<T>> GetPaginatedResource<T>(Uri uri, int page, int perPage, CancellationToken token) where T : new() {
            using (var response = await httpClient.SendAsync(BuildAuthenticatedRequest(HttpMethod.Get, WithPage(uri, page, perPage)), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                // Here the body is a bare JSON array of items; PaginatedResponse takes the page
                // counts from the response headers.
                var data = await response.Content.ReadAsAsync<List<T>>(token);
                return new PaginatedResponse<T>(response.Headers, data);
            }
        }

        /// <summary>
        /// The uri with the page asked for, unless it already names one.
        /// </summary>
        private static Uri WithPage(Uri uri, int page, int perPage) {
            var text = uri.OriginalString;
            // Both forms are checked because page may be the first or a later parameter;
            // "per_page=" matches neither, since its "page=" follows an underscore.
            if (text.Contains("?page=") || text.Contains("&page=")) {
                return uri;
            }
            // Picks the joiner: "/v1/x" gets "?", "/v1/x?a=1" gets "&", and a query that already
            // ends in "?" or "&" gets nothing. Page 2 of 20 thus turns "/v1/x?a=1" into
            // "/v1/x?a=1&page=2&per_page=20".
            var separator = !text.Contains("?") ? "?" : (text.EndsWith("?") || text.EndsWith("&") ? string.Empty : "&");
            // InvariantCulture keeps the digits plain whatever the device locale;
            // RelativeOrAbsolute lets the helper accept both kinds of uri.
            return new Uri(text + separator + "page=" + page.ToString(CultureInfo.InvariantCulture) + "&per_page=" + perPage.ToString(CultureInfo.InvariantCulture), UriKind.RelativeOrAbsolute);
        }

        private async Task<RadioRoutine> GetRadioRoutine(string baseUrl, string audioToken, string sessionKey, string apiKey, string connectionClassString, int? qualityId, bool initialTunein, CancellationToken token) {
            // The audio token is always sent, as an empty value when null; the other parameters
            // are added only when present.
            var query = new List<string> { AudioTokenParam + "=" + Uri.EscapeDataString(audioToken ?? string.Empty) };
            if (apiKey != null) {
                query.Add("api_key=" + Uri.EscapeDataString(apiKey));
            }
            if (qualityId.HasValue) {
                query.Add("quality_id=" + qualityId.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (initialTunein) {
                query.Add("initial_tunein=true");
            }

            // baseUrl is treated as a relative path and the query is appended after a "?", so
            // baseUrl must not already contain a query.
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(baseUrl + "?" + string.Join("&", query), UriKind.Relative));
            // Built by hand instead of through BuildAuthenticatedRequest, so the caller's session
            // key is used rather than the stored one.
            if (sessionKey != null) {
                request.Headers.Add(SessionKeyHeader, sessionKey);
            }
            request.Headers.Add(ConnectionClassHeaderKey, connectionClassString);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<RadioRoutine>(token);
            }
        }

        /// <summary>
        /// The vote of the signed-in member on a track, in the channel or playlist where it played.
        /// </summary>
        private Uri TrackVoteUri(long trackId, long? channelId, long? playlistId) {
            // The channel takes precedence: with track 5, channel 7 and playlist 9 the path ends
            // "/tracks/5/vote/channel/7"; with neither id it ends at "/vote".
            var path = $"{NetworkPath}/tracks/{trackId}/vote";
            if (channelId.HasValue) {
                path += "/channel/" + channelId.Value;
            } else if (playlistId.HasValue) {
                path += "/playlist/" + playlistId.Value;
            }
            return new Uri(path, UriKind.Relative);
        }

        /// <summary>
        /// The api key travels escaped in the query string; a null apiKey makes
        /// Uri.EscapeDataString throw ArgumentNullException.
        /// </summary>
        private Uri MemberSubscriptionsUri(long memberId, string apiKey) =>
            new Uri($"{NetworkPath}/members/{memberId}/subscriptions?api_key={Uri.EscapeDataString(apiKey)}", UriKind.Relative);

        private Uri MemberFavoritesUri(long memberId, string apiKey) =>
            new Uri($"{NetworkPath}/members/{memberId}/favorites?api_key={Uri.EscapeDataString(apiKey)}", UriKind.Relative);

        public async Task<PaginatedResponse<Playlist, List<SearchFacet>>> GetPlaylists(ResultOrdering order, Tag filterTag, int page, int perPage, CancellationToken token) {
            // WithPage later appends "&page=...", because this query already contains order_by.
            var uri = $"{NetworkPath}/playlists?order_by={order.ToString().ToUnderscoreSeparatedLowercase()}";
            // A tag without a name is treated as no filter.
            if (filterTag?.Name != null) {
                uri += "&tag=" + Uri.EscapeDataString(filterTag.Name);
            }

            using (var response = await httpClient.SendAsync(BuildAuthenticatedRequest(HttpMethod.Get, WithPage(new Uri(uri, UriKind.Relative), page, perPage)), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                var result = await response.Content.ReadAsAsync<ResultSetWithMetadata<Playlist>>(token);
                // Unlike GetPaginatedResource, this body is an object that wraps items and
                // metadata; the facets are null when the metadata is absent.
                return new PaginatedResponse<Playlist, List<SearchFacet>>(response.Headers, result.Items, result.Metadata?.Facets);
            }
        }

        /// <summary>
        /// The two overloads take a numeric id or an escaped slug and use the same playlists path.
        /// </summary>
        public Task<Playlist> GetPlaylistDetail(long playlistId, CancellationToken token) =>
            GetResource<Playlist>(new Uri($"{NetworkPath}/playlists/{playlistId}", UriKind.Relative), token);

        public Task<Playlist> GetPlaylistDetail(string slug, CancellationToken token) =>
            GetResource<Playlist>(new Uri($"{NetworkPath}/playlists/{Uri.EscapeDataString(slug)}", UriKind.Relative), token);

        public async Task<PlaylistRoutine> GetPlaylistRoutine(Playlist playlist, string connectionClassString, CancellationToken token) {
            // The audio token goes in the query and the session key in the header, both read from
            // ApplicationCredentials at call time.
            var uri = new Uri($"{NetworkPath}/routines/playlist/{playlist.Id}?{AudioTokenParam}={Uri.EscapeDataString(ApplicationCredentials.AudioToken ?? string.Empty)}", UriKind.Relative);
            var request = BuildAuthenticatedRequest(HttpMethod.Get, uri);
            request.Headers.Add(ConnectionClassHeaderKey, connectionClassString);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<PlaylistRoutine>(token);
            }
        }

        /// <summary>
        /// The qualities that the member of apiKey may choose on the connection class ("wifi" or
        /// "cellular").
        /// </summary>
        public Task<List<QualitySetting>> GetUserAvailableQualitiesFromServer(string connectionClass, string apiKey, CancellationToken token) =>
            GetResource<List<QualitySetting>>(new Uri($"{NetworkPath}/qualities?connection_class={Uri.EscapeDataString(connectionClass)}&api_key={Uri.EscapeDataString(apiKey)}", UriKind.Relative), token);

        /// <summary>
        /// Sends the caller's session key instead of reading ApplicationCredentials.
        /// </summary>
        public async Task<IEnumerable<PreferredQuality>> GetUsersQualityPreferences(long memberId, string sessionKey, CancellationToken token) {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri($"{NetworkPath}/members/{memberId}/quality_preferences", UriKind.Relative));
            request.Headers.Add(SessionKeyHeader, sessionKey);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<List<PreferredQuality>>(token);
            }
        }

        /// <summary>
        /// Posts one preference, serialized to JSON by a new JsonMediaTypeFormatter; nothing is
        /// read back beyond the status.
        /// </summary>
        public async Task SetSingleQualitySetting(long memberId, string sessionKey, PreferredQuality preferredQuality, CancellationToken token) {
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"{NetworkPath}/members/{memberId}/quality_preferences", UriKind.Relative)) {
                Content = new ObjectContent<PreferredQuality>(preferredQuality, new JsonMediaTypeFormatter())
            };
            request.Headers.Add(SessionKeyHeader, sessionKey);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
            }
        }

        /// <summary>
        /// What the signed-in member follows of one kind ("show" or "playlist"), most recently
        /// followed first.
        /// </summary>
        public Task<List<T>> GetFollowedItems<T>(string followableEntityType, CancellationToken token) where T : IFollowable =>
            GetResource<List<T>>(new Uri($"{NetworkPath}/follows/{Uri.EscapeDataString(followableEntityType)}s", UriKind.Relative), token);

        /// <summary>
        /// Follow and Unfollow use one endpoint and differ only in POST versus DELETE.
        /// </summary>
        public Task Follow(IFollowable item, CancellationToken token) => SendFollow(HttpMethod.Post, item, token);

        public Task Unfollow(IFollowable item, CancellationToken token) => SendFollow(HttpMethod.Delete, item, token);

        private async Task SendFollow(HttpMethod method, IFollowable item, CancellationToken token) {
            // The entity type is made plural by appending "s", so "show" with id 4 gives
            // "/shows/4/follow".
            var uri = new Uri($"{NetworkPath}/{Uri.EscapeDataString(item.FollowableEntityType)}s/{item.Id}/follow", UriKind.Relative);
            var request = BuildAuthenticatedRequest(method, uri);
            request.Content = new ByteArrayContent(new byte[0]);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
            }
        }

        /// <summary>
        /// Computed on each access, so it always uses the current member id.
        /// </summary>
        private Uri DataPreferencesUri => new Uri($"{NetworkPath}/members/{ApplicationCredentials.MemberID}/data_preferences", UriKind.Relative);

        /// <summary>
        /// The signed-in member's consents: personalized ads, newsletters, marketing.
        /// </summary>
        public Task<DataPreferences> GetDataPreferences(CancellationToken token) => GetResource<DataPreferences>(DataPreferencesUri, token);

        /// <summary>
        /// Sent with CancellationToken.None, so the caller can't cancel the update.
        /// </summary>
        public async Task PutDataPreferences(DataPreferences dataPreferences) {
            var request = BuildAuthenticatedRequest(HttpMethod.Put, DataPreferencesUri);
            request.Content = new ObjectContent<DataPreferences>(dataPreferences, new JsonMediaTypeFormatter());

            using (var response = await httpClient.SendAsync(request, CancellationToken.None)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
            }
        }

        /// <summary>
        /// Records that the signed-in member did something for the first time, such as
        /// "first_time_skip".
        /// </summary>
        public async Task PostMemberFeatureEvent(string featureKey) {
            // Also sent without cancellation; the feature key is escaped into a single path
            // segment.
            var uri = new Uri($"{NetworkPath}/members/{ApplicationCredentials.MemberID}/feature_events/{Uri.EscapeDataString(featureKey)}", UriKind.Relative);
            var request = BuildAuthenticatedRequest(HttpMethod.Post, uri);
            request.Content = new ByteArrayContent(new byte[0]);

            using (var response = await httpClient.SendAsync(request, CancellationToken.None)) {
                response.EnsureSuccessStatusCodeIncludingResponse();
            }
        }
    }
}
