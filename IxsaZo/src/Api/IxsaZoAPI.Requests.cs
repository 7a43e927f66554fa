/*
 * Builds relative "/v1/…" URIs, sends them through the shared httpClient, and either reads the
 * body into byte arrays or model types or hands the response back to the caller. Relative URIs
 * only resolve if the client has a BaseAddress. Most paths are scoped by the escaped networkKey
 * segment. Requests that need a session or member identity get it in one of three ways: from a
 * caller-supplied sessionKey header, from ApplicationCredentials, or through the
 * BuildAuthenticatedRequest helper. Every call checks the status with
 * EnsureSuccessStatusCodeIncludingResponse before touching the body.
 */
using IxsaZo.Logging;
using IxsaZo.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;

namespace IxsaZo.Api {
	/// <summary>
	/// IxsaZo API. Wrapper around the HttpClient that provides method versions of the possible service calls.
	/// Notes: 
	/// * Methods taking a cancellation token throw a TaskCancelledException when cancelled
	/// * Methods taking an HttpClient may set the BaseAddress to be a non-null value which points to the service default
	/// </summary>
	public partial class IxsaZoAPI : IDisposable {

		/// <summary>
		/// Formats both numbers with the invariant culture so the digits never pick up
		/// locale-specific characters, then escapes them; assetId 42 and size 300 give
		/// /v1/assets/image/mobile.jpg?id=42&amp;size=300. No session header is added, so the
		/// request carries only what the client itself sends.
		/// </summary>
		public async Task<byte[]> GetScaledAsset(long assetId, int size, CancellationToken token)
		{
			var uri = new Uri($"/v1/assets/image/mobile.jpg?id={Uri.EscapeDataString(assetId.ToString(CultureInfo.InvariantCulture))}&size={Uri.EscapeDataString(size.ToString(CultureInfo.InvariantCulture))}", UriKind.Relative);

			// The response is disposed when this block exits, so the body has to be fully read
			// into a byte array before returning.
			using (HttpResponseMessage response = await httpClient.GetAsync(uri, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				// Checked again after the status check so a cancellation that lands after the
				// headers arrive stops the call before the body is read.
				token.ThrowIfCancellationRequested();
				return await response.Content.ReadAsByteArrayAsync();
			}
		}

		/// <summary>
		/// Same URI as GetScaledAsset, but the response is returned undisposed so the caller can
		/// read or stream the body itself; the caller owns its disposal.
		/// </summary>
		public async Task<HttpResponseMessage> GetScaledAssetWithResponse(long assetId, int size, CancellationToken token)
		{
			var uri = new Uri($"/v1/assets/image/mobile.jpg?id={Uri.EscapeDataString(assetId.ToString(CultureInfo.InvariantCulture))}&size={Uri.EscapeDataString(size.ToString(CultureInfo.InvariantCulture))}", UriKind.Relative);

			var response = await httpClient.GetAsync(uri, token);
			response.EnsureSuccessStatusCodeIncludingResponse();
			return response;
		}

		/// <summary>
		/// Hash-addressed variant with a square size string. Size 300 becomes postfix "300", then
		/// "300x300", giving /v1/assets/image/{hash}.jpg?size=300x300.
		/// </summary>
		public async Task<HttpResponseMessage> GetScaledAssetWithResponse(string assetHash, int size, CancellationToken token)
		{
			string postfix = Uri.EscapeDataString(size.ToString(CultureInfo.InvariantCulture));
			postfix += "x" + postfix;

			var uri = new Uri($"/v1/assets/image/{Uri.EscapeDataString(assetHash)}.jpg?size={postfix}", UriKind.Relative);

			var response = await httpClient.GetAsync(uri, token);
			response.EnsureSuccessStatusCodeIncludingResponse();
			return response;
		}

		public async Task<byte[]> GetProportionallyScaledImage(string imageUrlTemplate, int width, CancellationToken token)
		{
			// URI construction from the template and width is delegated to
			// GetProportionallyScaledImageUri; the fetch-and-read steps below mirror
			// GetScaledAsset.
			var uri = GetProportionallyScaledImageUri(imageUrlTemplate, width);

			using (HttpResponseMessage response = await httpClient.GetAsync(uri, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				token.ThrowIfCancellationRequested();
				return await response.Content.ReadAsByteArrayAsync();
			}
		}

		/// <summary>
		/// Gets an SSO token for an account.
		/// </summary>
		/// <returns>The SSO token.</returns>
		/// <param name="memberSession">Member session.</param>
		/// <param name="token">Token.</param>
		public async Task<string> GetSSOToken(MemberSession memberSession, CancellationToken token)
		{
			// Single form field using bracket-style naming; FormUrlEncodedContent percent-encodes
			// the brackets and the session key in the body.
			var form = new Dictionary<string, string> {
				{ "member_session[id]", memberSession.Key }
			};

			using (var response = await httpClient.PostAsync(new Uri($"/v1/{networkKey}/member_sessions/sso_token", UriKind.Relative), new FormUrlEncodedContent(form), token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				// The reply is read as a full MemberSession, but only its SSOToken value is handed
				// back.
				var session = await response.Content.ReadAsAsync<MemberSession>(token);
				var ssoToken = session.SSOToken;
				return ssoToken;
			}
		}


        public async Task<HttpResponseMessage> SubmitTrackVote(long trackId, bool upvote, long? channelId, long? playlistId, CancellationToken token)
        {
            // Appends the vote direction to the base vote path from TrackVoteUri, e.g. upvote true
            // gives "{vote path}/up" and false gives "{vote path}/down".
            var uri = new Uri($"{TrackVoteUri(trackId, channelId, playlistId)}/{((upvote) ? "up" : "down")}", UriKind.Relative);
            var request = BuildAuthenticatedRequest(HttpMethod.Post, uri);
            // An empty byte array gives the POST an explicit zero-length body.
            request.Content = new ByteArrayContent(new byte[0]);
            using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
            {
               response.EnsureSuccessStatusCodeIncludingResponse();
               return response;
            }
        }

        public async Task<HttpResponseMessage> RemoveTrackVote(long trackId, long? channelId, long? playlistId, CancellationToken token)
        {
            // Uses the same base path as SubmitTrackVote with DELETE and no direction suffix, so
            // removal does not depend on whether the vote was up or down.
            var uri = TrackVoteUri(trackId, channelId, playlistId);
            var request = BuildAuthenticatedRequest(HttpMethod.Delete, uri);

            using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
            {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return response;
            }
        }

        /// <summary>
        /// Defaults to page 1 with 10 per page; the default token is never cancelled.
        /// </summary>
        public async Task<PaginatedResponse<TrackVote>> GetTrackVotes(VoteFilter voteFilter, int page = 1, int perPage = 10, CancellationToken token = new CancellationToken())
        {
            logger.Info("Fetching track votes; filter: {0}", voteFilter);

            // All adds no filter, so the URI ends in a bare "?"; Likes maps to vote_type=up and
            // every other filter value maps to vote_type=down.
            string filterParam = (voteFilter == VoteFilter.All) ? string.Empty : ((voteFilter == VoteFilter.Likes) ? "vote_type=up" : "vote_type=down");
            // The member segment comes from ApplicationCredentials.MemberID rather than a
            // parameter; page and perPage are not written here but passed on to
            // GetPaginatedResource together with this URI.
            var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/members/{ApplicationCredentials.MemberID}/track_votes?{filterParam}", UriKind.Relative);

            return await GetPaginatedResource<TrackVote>(uri, page, perPage, token);
        }

        public async Task<SkipRulesets> GetSkipRuleset(CancellationToken token)
        {
            logger.Info("Getting skip ruleset");

            // Fetches the active ruleset through an authenticated GET and deserializes it as
            // SkipRulesets.
            var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/skip_rulesets/active", UriKind.Relative);
            var request = BuildAuthenticatedRequest(HttpMethod.Get, uri);

            using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
            {
              response.EnsureSuccessStatusCodeIncludingResponse();
              return await response.Content.ReadAsAsync<SkipRulesets>(token);
            }
        }

        public async Task<SkipInfo> SubmitSkipEvent(SkipEvent skipEvent, CancellationToken token)
        {
            logger.Info("Submitting skip event");

            var uri = new Uri("/v1/" + Uri.EscapeDataString(this.networkKey) + "/skip_events", UriKind.Relative);
            var request = BuildAuthenticatedRequest(HttpMethod.Post, uri);

            // skipped_at and track_id are always sent; the three ids below are added only when
            // non-null, so absent ids are omitted rather than sent empty.
            var values = new Dictionary<string, string> {
                { "skipped_at", skipEvent.SkippedAt.ToString() },
                { "track_id", skipEvent.TrackId.ToString() }
            };
            if (skipEvent.PlaylistId != null) values.Add("playlist_id", skipEvent.PlaylistId.ToString());
            if (skipEvent.EventId != null) values.Add("event_id", skipEvent.EventId.ToString());
            if (skipEvent.ChannelId != null) values.Add("channel_id", skipEvent.ChannelId.ToString());

            request.Content = new FormUrlEncodedContent(values);

            using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
            {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<SkipInfo>(token);
            }
        }

		/// <summary>
		/// Delete a member session.
		/// </summary>
		/// <returns>The member session result.</returns>
		/// <param name="memberSessionKey">member session key.</param>
		/// <param name="apiKey">API Key.</param>
		/// <param name="token">Token.</param>
		public async Task<HttpResponseMessage> DeleteMemberSession(string memberSessionKey, string apiKey, CancellationToken token)
		{
			// The session key goes in the path and the API key in the query, both escaped; no
			// session header is added.
			using (var response = await httpClient.DeleteAsync(new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/member_sessions/" + Uri.EscapeDataString(memberSessionKey) + "?api_key=" + Uri.EscapeDataString(apiKey), UriKind.Relative), token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return response;
			}
		}

		public async Task<HttpResponseMessage> PostPlaybackPerformanceEvents(List<PlaybackReportedEvent> events, CancellationToken token)
		{
			// The event list is serialized as a JSON request body by PostAsJsonAsync from
			// System.Net.Http.Formatting.
			using (var response = await httpClient.PostAsJsonAsync(new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/performance_events", UriKind.Relative), events, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return response;
			}
		}

		public async Task<HttpResponseMessage> PostChannelTrackChangedEvent(long channelId, long trackId, CancellationToken token)
		{
			// The audio token is read from ApplicationCredentials at call time and placed in the
			// query next to the channel and track ids.
			string audioToken = ApplicationCredentials.AudioToken;
			var uriString = $"/v1/{Uri.EscapeDataString(networkKey)}/listen_history?channel_id={channelId}&track_id={trackId}&audio_token={audioToken}";
			var uri = new Uri(uriString, UriKind.Relative);

			// Built directly rather than through BuildAuthenticatedRequest, and no headers are
			// added here.
			var request = new HttpRequestMessage(HttpMethod.Post, uri);
			request.Content = new ByteArrayContent(new byte[0]);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return response;
			}
		}

		public async Task<HttpResponseMessage> PostPlaylistTrackChangedEvent(long playlistId, long trackId, CancellationToken token)
		{
			string audioToken = ApplicationCredentials.AudioToken;
			// Identical to the channel version except that playlist_id replaces channel_id in the
			// query.
			var uriString = $"/v1/{Uri.EscapeDataString(networkKey)}/listen_history?playlist_id={playlistId}&track_id={trackId}&audio_token={audioToken}";
			var uri = new Uri(uriString, UriKind.Relative);

			var request = new HttpRequestMessage(HttpMethod.Post, uri);
			request.Content = new ByteArrayContent(new byte[0]);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return response;
			}
		}

		public async Task<List<TrackMetadata>> GetListeningHistoryForChannel(string sessionKey, string channelId, CancellationToken token)
		{
            var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/listen_history?channel_id=" + channelId, UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			// The session key is supplied by the caller and sent in the SessionKeyHeader header.
			request.Headers.Add(SessionKeyHeader, sessionKey);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();

				List<ListenHistoryPair> results = await response.Content.ReadAsAsync<List<ListenHistoryPair>>();
				// Each pair is converted with ConvertToTrackMetadata and sorted by Started in
				// ascending order; OrderBy is stable, so entries with equal Started times keep the
				// server's order.
				var resultsWithMetadata = results.Select(pair =>
					pair.ConvertToTrackMetadata()).OrderBy(track => track.Started).ToList();

				return resultsWithMetadata;
			}
		}

		public async Task<List<TrackMetadata>> GetListeningHistoryForPlaylist(long playlistId, CancellationToken token)
        {
            var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/listen_history?playlist_id={playlistId}", UriKind.Relative);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			// Unlike the channel variant, the session key comes from ApplicationCredentials
			// instead of a parameter.
			request.Headers.Add(SessionKeyHeader, ApplicationCredentials.SessionKey);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				var results = await response.Content.ReadAsAsync<List<ListenHistoryPair>>(token);
				// Same conversion and oldest-first ordering as GetListeningHistoryForChannel.
				var resultsWithMetadata = results.Select(pair =>
					pair.ConvertToTrackMetadata()).OrderBy(track => track.Started).ToList();

				return resultsWithMetadata;
			}
		}

		/// <summary>
		/// Get an event by its Id.
		/// </summary>
		/// <returns>The event result.</returns>
		/// <param name="eventId">Id of event.</param>
		/// <param name="sessionKey">Session Key.</param>
		/// <param name="token">Token.</param>
		public async Task<Event> GetEvent(long eventId, string sessionKey, CancellationToken token)
		{
            // Event lookup by id with the caller's session key as a header; the body is
            // deserialized as Event.
            var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/events/" + eventId, UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<Event>(token);
			}
		}

		/// <summary>
		/// Get a show by its Id
		/// </summary>
		/// <returns>The show result.</returns>
		/// <param name="showId">Show Id.</param>
		/// <param name="sessionKey">Session Key.</param>
		/// <param name="token">Token.</param>
		public async Task<Show> GetShow(long showId, string sessionKey, CancellationToken token)
		{
			// Lookup by numeric id; the overload below takes a show name in the same path
			// position.
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/shows/{showId}", UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<Show>(token);
			}
		}

		/// <summary>
		/// Get a show by its name.
		/// </summary>
		/// <returns>The show result.</returns>
		/// <param name="showName">Show name.</param>
		/// <param name="sessionKey">Session Key.</param>
		/// <param name="token">Token.</param>
		public async Task<Show> GetShow(string showName, string sessionKey, CancellationToken token)
		{
			// The name is concatenated into the path as given, not passed through
			// EscapeDataString.
			var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/shows/" + showName, UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<Show>(token);
			}
		}

		public async Task<PaginatedResponse<Episode>> GetShowEpisodes(long showId, int page, int perPage, CancellationToken token)
		{
			// page and per_page are written into the query and also passed to GetPaginatedResource
			// together with the URI.
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/shows/{showId}/episodes?page={page}&per_page={perPage}", UriKind.Relative);
			return await GetPaginatedResource<Episode>(uri, page, perPage, token);
		}

		/// <summary>
		/// Get an episode by its Id.
		/// </summary>
		/// <returns>The episode result.</returns>
		/// <param name="showName">Show name.</param>
		/// <param name="episodeNumber">Episode number.</param>
		/// <param name="sessionKey">Session Key.</param>
		/// <param name="connectionClassString">Connection class string.</param>
		/// <param name="token">Token.</param>
		public async Task<Episode> GetEpisode(string showName, string episodeNumber, string sessionKey, string connectionClassString, CancellationToken token)
		{
            // Show name and episode number are placed in the path as given; the request carries
            // both the session key and connection class headers.
            var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/shows/" + showName + "/episodes/" + episodeNumber, UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);
			request.Headers.Add(ConnectionClassHeaderKey, connectionClassString);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<Episode>(token);
			}
		}

		/// <summary>
		/// Get a track by its Id.
		/// </summary>
		/// <returns>The track result.</returns>
		/// <param name="trackId">Track Id.</param>
		/// <param name="sessionKey">Session Key.</param>
		/// <param name="connectionClassString">Connection class string.</param>
		/// <param name="token">Token.</param>
		public async Task<T> GetTrack<T>(long trackId, string sessionKey, string connectionClassString, CancellationToken token) where T : Track
		{
			// Generic so callers choose the Track subtype the body is deserialized into; the
			// non-generic GetTrack below fixes T to Track.
			var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/tracks/" + trackId, UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);
			request.Headers.Add(ConnectionClassHeaderKey, connectionClassString);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<T>(token);
			}
		}

		/// <summary>
		/// Gets track currently playing on a channel.
		/// </summary>
		/// <returns>The current track for channel.</returns>
		/// <param name="channelId">Channel identifier.</param>
		/// <param name="token">Token.</param>
		public async Task<CurrentTrack> GetCurrentTrackForChannel(long channelId, CancellationToken token)
		{
			logger.Debug("Fetching currently_playing item for channelId:[{0}].", channelId);

            // No session header is added; only the channel id selects the result.
            var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/currently_playing/channel/{channelId}", UriKind.Relative);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<CurrentTrack>(token);
			}
		}

		/// <summary>
		/// Gets tracks currently playing.
		/// </summary>
		/// <returns>The current tracks.</returns>
		/// <param name="token">Token.</param>
		public async Task<List<CurrentTrack>> GetCurrentTracks(CancellationToken token)
		{
			logger.Debug("Fetching all currently_playing items.");

            // Network-wide list of currently playing items, deserialized as a list of
            // CurrentTrack.
            var uri = new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/currently_playing", UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<List<CurrentTrack>>();
			}
		}

		public async Task<Track> GetTrack(long trackId, string sessionKey, string connectionClassString, CancellationToken token)
		{
			// Convenience overload that deserializes the body as the base Track type.
			return await GetTrack<Track>(trackId, sessionKey, connectionClassString, token);
		}

		/// <summary>
		/// Gets radio routine for a channel.
		/// </summary>
		/// <returns>The radio routine by channel.</returns>
		/// <param name="channelId">Channel Id.</param>
		/// <param name="audioToken">Audio token.</param>
		/// <param name="sessionKey">Session key.</param>
		/// <param name="apiKey">API Key.</param>
		/// <param name="connectionClassString">Connection class string.</param>
		/// <param name="qualityId">Quality Id.</param>
		/// <param name="initialTunein">True for initial tuein.</param>
		/// <param name="token">Token.</param>
		public Task<RadioRoutine> GetRadioRoutineByChannel(long channelId, string audioToken, string sessionKey, string apiKey, string connectionClassString, int? qualityId, bool initialTunein, CancellationToken token)
		{
            // Not async: it builds the channel-scoped base path, logs it, and returns
            // GetRadioRoutine's task directly, forwarding every other argument unchanged.
            var baseUrl = $"/v1/{Uri.EscapeDataString(networkKey)}/routines/channel/{channelId}";

			logger.Debug("GetRadioRoutineByChannel baseUrl: {0}", baseUrl);

            return this.GetRadioRoutine(baseUrl, audioToken, sessionKey, apiKey, connectionClassString, qualityId, initialTunein, token);
		}

		/// <summary>
		/// Gets radio routine by routine Id.
		/// </summary>
		/// <returns>The radio routine by routine.</returns>
		/// <param name="routineId">Routine Id.</param>
		/// <param name="audioToken">Audio token.</param>
		/// <param name="sessionKey">Session key.</param>
		/// <param name="apiKey">API Key.</param>
		/// <param name="connectionClassString">Connection class string.</param>
		/// <param name="qualityId">Quality Id.</param>
		/// <param name="initialTunein">True for initial tunein.</param>
		/// <param name="token">Token.</param>
		public async Task<RadioRoutine> GetRadioRoutineByRoutineId(long routineId, string audioToken, string sessionKey, string apiKey, string connectionClassString, int? qualityId, bool initialTunein, CancellationToken token)
		{
			// Differs from GetRadioRoutineByChannel only in the base path it hands to
			// GetRadioRoutine.
			return await GetRadioRoutine($"/v1/{Uri.EscapeDataString(networkKey)}/routines/{routineId}", audioToken, sessionKey, apiKey, connectionClassString, qualityId, initialTunein, token);
		}

		/// <summary>
		/// Get authenticated calendar data for an event.
		/// </summary>
		/// <returns>The authenticated calendar data.</returns>
		/// <param name="eventId">Event Id.</param>
		/// <param name="sessionKey">Session key.</param>
		/// <param name="apiKey">API Key.</param>
		/// <param name="connectionClassString">Connection class string.</param>
		/// <param name="token">Token.</param>
		public async Task<ScheduledEvent> GetAuthenticatedCalendarData(long eventId, string sessionKey, string apiKey, string connectionClassString, CancellationToken token)
		{
			// Same events/{id} path as GetEvent, plus an escaped api_key query and a connection
			// class header; the body is read as ScheduledEvent rather than Event.
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/events/{eventId}?api_key={Uri.EscapeDataString(apiKey)}", UriKind.Relative);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
			request.Headers.Add(SessionKeyHeader, sessionKey);
			request.Headers.Add(ConnectionClassHeaderKey, connectionClassString);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				return await response.Content.ReadAsAsync<ScheduledEvent>(token);
			}
		}



		/// <summary>
		/// Searches IxsaZo for results matching a query.
		/// </summary>
		/// <returns>Search result.</returns>
		/// <param name="query">Query.</param>
		/// <param name="token">Token.</param>
		public async Task<SearchOverviewResultSet> SearchOverview(string query, CancellationToken token)
		{
			// /v1/di/search?q=johnny
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/search?q={Uri.EscapeDataString(query)}", UriKind.Relative);
			// The query is escaped, so "johnny" stays "johnny" and a space becomes %20.
			return await GetResource<SearchOverviewResultSet>(uri, token);
		}

		/// <summary>
		/// Returns the first page of search results for a specified type and query.
		/// </summary>
		/// <returns>Search results.</returns>
		/// <param name="query">Query.</param>
		/// <param name="page">Page.</param>
		/// <param name="perPage">Per page.</param>
		/// <param name="token">Token.</param>
		/// <typeparam name="T">Type of item to search.</typeparam>
		public async Task<PaginatedResponse<T>> SearchLegacy<T>(string query, int page, int perPage, CancellationToken token) where T : ISearchable, new()
		{
			// /v1/di/search/channels?q=johnny
			var typeString = new T().TypeSlug;
			// A throwaway T instance, allowed by the new() constraint, supplies the path slug;
			// paging is left to GetPaginatedResource rather than put into this query.
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/search/{Uri.EscapeDataString(typeString)}?q={Uri.EscapeDataString(query)}", UriKind.Relative);
			return await GetPaginatedResource<T>(uri, page, perPage, token);
		}

		public async Task<PaginatedResponse<T>> Search<T>(string query, int page, int perPage, CancellationToken token) where T : ISearchable, new()
		{
			// /v1/di/search/channels?q=johnny
			var typeString = new T().TypeSlug;
			// Paging and legacy_result=false go straight into the query. For example, "deep house"
			// with page 2 and perPage 25 yields
			// ?q=deep%20house&page=2&per_page=25&legacy_result=false.
			var uri = new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/search/{Uri.EscapeDataString(typeString)}?q={ Uri.EscapeDataString(query) }" +
				$"&page={page}" +
				$"&per_page={perPage}" +
			    "&legacy_result=false", UriKind.Relative);
			var request = BuildAuthenticatedRequest(HttpMethod.Get, uri);

			using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				// The body is a wrapper with metadata. Only its Items are kept, and the paging
				// state is built from the response headers instead.
				var result = await response.Content.ReadAsAsync<ResultSetWithMetadata<T>>(token);
				return new PaginatedResponse<T>(response.Headers, result.Items);
			}
		}

		/// <summary>
		/// Gets the setting group for a key.
		/// </summary>
		/// <returns>The setting group.</returns>
		/// <param name="key">Setting group key.</param>
		/// <param name="token">Token.</param>
		public async Task<NetworkSettingGroup> GetNetworkSettingGroup(string key, CancellationToken token)
		{
			// The escaped key selects the group; the server answers with a list rather than a
			// single object.
			using (HttpResponseMessage response = await httpClient.GetAsync(new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/setting_groups/{Uri.EscapeDataString(key)}", UriKind.Relative), token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();

				var result = await response.Content.ReadAsAsync<List<NetworkSettingGroup>>(token);
				// Returns the first group, or the type's default when the list is empty; a null
				// list would make FirstOrDefault throw ArgumentNullException.
				var foundMatch = result.FirstOrDefault();

				return foundMatch;
			}
		}

		/// <summary>
		/// Gets every available quality from server.
		/// </summary>
		/// <returns>The every available quality from server.</returns>
		/// <param name="token">Token.</param>
		public async Task<List<QualitySetting>> GetEveryAvailableQualityFromServer(CancellationToken token)
		{
			// all=true is sent on every call, and the deserialized list is returned without
			// filtering.
			using (HttpResponseMessage response = await httpClient.GetAsync(new Uri($"/v1/{Uri.EscapeDataString(networkKey)}/qualities?all=true", UriKind.Relative), token))
			{
				response.EnsureSuccessStatusCodeIncludingResponse();
				var result = await response.Content.ReadAsAsync<List<QualitySetting>>(token);
				return result;
			}
		}

	}
}
