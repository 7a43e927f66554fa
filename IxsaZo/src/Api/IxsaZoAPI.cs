/*
 * Wraps one HttpClient that sends Basic-authenticated, JSON or form-encoded requests to a
 * versioned REST API, most of them under a network-key path prefix. Callers reach it through the
 * lazily built Instance singleton, or through TestInstance, which routes requests to a supplied
 * handler. Each call builds a relative URI, sends it, runs the success check and parses the body
 * into a model. Some calls first turn 422 responses into ErrorsException, and purchases turn known
 * receipt messages into InvalidIapReceiptException. The static Polly policies are separate; they
 * decide which of these exceptions callers may retry and how long to wait between attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using IxsaZo.Logging;
using ModernHttpClient;
using IxsaZo.Support;
using Newtonsoft.Json;
using Polly;

namespace IxsaZo.Api
{
    public partial class IxsaZoAPI : IDisposable
    {
        /// <summary>
        /// Also passed into LoggingHttpMessageHandler, so request logging and the constructor debug
        /// lines go to the same named logger.
        /// </summary>
        readonly Logger logger = LogManager.GetLogger("IxsaZoAPI");

        public const string UserAgentHeader = "User-Agent";
        /// <summary>
        /// The "u" standard format is the universal sortable pattern, for example 2009-06-15
        /// 13:45:30Z.
        /// </summary>
        public const string Iso8601DateFormat = "u";

        private const string ProductionBaseUrl = "https://api.streaming-service.example";
        private const string DevelopmentBaseUrl = "http://master.dev.api.streaming-service.example";

        private const string ApiUsername = "API_USERNAME";
        private const string ApiPassword = "API_PASSWORD";

        /// <summary>
        /// The K specifier writes the value's offset, or nothing for an unspecified DateTime, so
        /// results depend on the DateTime's Kind.
        /// </summary>
        private const string Rfc2822DateFormat = "ddd, dd MMM yyyy HH:mm:ss K";
        private const string YmdDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Purchase responses with status 400 are compared against this text and the next one,
        /// exactly and case-sensitively, over the whole body.
        /// </summary>
        private const string InvalidIapReceipt = "Invalid Receipt";
        private const string ClaimedIapReceipt = "This receipt has already been claimed";

        /// <summary>
        /// Sent per request by the mobile plan lookups, not as a default header.
        /// </summary>
        private const string SessionKeyHeader = "X-Session-Key";
        private const string ConnectionClassHeaderKey = "X-Connection-Class";
        private const string AudioTokenParam = "audio_token";

        /// <summary>
        /// Escaped and placed after /v1/ in nearly every path; Ping is the only shown call that
        /// omits it.
        /// </summary>
        private readonly string networkKey;
        private readonly HttpClient httpClient;

        /// <summary>
        /// Set once by the Instance getter and never replaced.
        /// </summary>
        private static IxsaZoAPI instance;

        /// <summary>
        /// Independent of Instance; tests that use it never trigger the Config-based constructor.
        /// </summary>
        public static IxsaZoAPI TestInstance { get; private set; } = null;

        /// <summary>
        /// Only the first call creates the test client. Later calls are ignored, even if they pass
        /// a different handler, so every test in one process shares the first handler.
        /// </summary>
        public static void InitTestInstance(HttpMessageHandler handler)
        {
            if (null == TestInstance)
            {
                TestInstance = new IxsaZoAPI("di", "IxsaZo Test", new Uri("http://www.radio-network.example/"), mockHandler: handler);
            }
        }

        /// <summary>
        /// Reads Config.Instance and IxsaZoApplication.AppInfo, so both must be ready before
        /// Instance is first read.
        /// </summary>
        private IxsaZoAPI() {
            networkKey = Config.Instance.NetworkKey;

            var appInfo = IxsaZoApplication.AppInfo;
            // Builds "AppIdentifier/NormalizedVersion OsName/SystemVersion", two product tokens
            // separated by one space.
            UserAgent = appInfo.AppIdentifier + "/" + appInfo.NormalizedVersion + " " + appInfo.OsName + "/" + appInfo.SystemVersion;

            var nativeHandler = new NativeMessageHandler ();
            // Decompression is enabled only when the native handler reports support. Otherwise
            // compressed bodies are not unpacked by this handler.
            if (nativeHandler.SupportsAutomaticDecompression) {
                nativeHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            // The logging handler wraps the native one, so it sees each request before it goes out
            // and each response as it comes back. The timeout applies to every call through this
            // client.
            httpClient = new HttpClient (new LoggingHttpMessageHandler (nativeHandler, logger)) {
                BaseAddress = new Uri (BaseUrl),
                Timeout = RequestTimeout
            };
            // Basic credentials are the Base64 of the UTF-8 bytes of username, colon, password,
            // set once so every request carries them.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue (
                "Basic", Convert.ToBase64String (Encoding.UTF8.GetBytes (ApiUsername + ":" + ApiPassword))
            );
            httpClient.DefaultRequestHeaders.Add(UserAgentHeader, UserAgent);

            // Logs the parsed User-Agent header collection, not the UserAgent string itself.
            logger.Debug("User Agent: {0}", httpClient.DefaultRequestHeaders.UserAgent);
        }

        /// <summary>
        /// Read each time from Config, so website links follow the current configuration rather
        /// than a value fixed at construction.
        /// </summary>
        private static Uri WebsiteBaseUri {
            get {
                return Config.Instance.WebsiteUri;
            }
        }

        /// <summary>
        /// Test constructor: same pipeline as the default one, except the User-Agent is supplied
        /// and mockHandler, when not null, takes the native handler's place under the logging
        /// handler.
        /// </summary>
        private IxsaZoAPI(string networkKey, string userAgent, Uri websiteBaseUri, HttpMessageHandler mockHandler = null) {
            this.UserAgent = userAgent;
            this.networkKey = networkKey;

            var nativeHandler = new NativeMessageHandler ();
            if (nativeHandler.SupportsAutomaticDecompression) {
                nativeHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            httpClient = new HttpClient (new LoggingHttpMessageHandler (mockHandler ?? nativeHandler, logger)) {
                BaseAddress = new Uri (BaseUrl),
                Timeout = RequestTimeout
            };
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue (
                "Basic", Convert.ToBase64String (Encoding.UTF8.GetBytes (ApiUsername + ":" + ApiPassword))
            );
            httpClient.DefaultRequestHeaders.Add(UserAgentHeader, UserAgent);

            logger.Debug("User Agent: {0}", httpClient.DefaultRequestHeaders.UserAgent);
        }

        /// <summary>
        /// The finalizer runs only if Dispose was not called, since Dispose suppresses
        /// finalization.
        /// </summary>
        ~IxsaZoAPI() {
            Dispose(false);
        }

        /// <summary>
        /// Hard-wired to false, so BaseUrlDescription below always yields null.
        /// </summary>
        public static bool UseDevelopment {
            get {
                return false;
            }
        }

        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two threads that both saw null from each
        /// building a client.
        /// </summary>
        public static IxsaZoAPI Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new IxsaZoAPI ();
                        }
                    }
                }
                return instance;
            }
        }

        public static string BaseUrlDescription {
            get {
                return UseDevelopment ? new Uri (BaseUrl).Host : null;
            }
        }

        /// <summary>
        /// Returns a new policy on each read. It does not retry cancellations, which include
        /// HttpClient timeouts because TaskCanceledException derives from
        /// OperationCanceledException. It does not retry ErrorsException validation failures. HTTP
        /// failures are retried only on status 500, and any other exception is retried. Up to 12
        /// retries wait 1.5^attempt seconds: 1.5 s, 2.25 s, 3.375 s, and so on up to about 130 s on
        /// the twelfth, about 386 s in all.
        /// </summary>
        public static Polly.Policy DefaultRetryPolicy {
            get {
                return Policy.Handle<Exception> (ex => {
                    var awaitEx = ex as OperationCanceledException;
                    if (awaitEx != null) {
                        return false;
                    }

                    var responseEx = ex as ErrorsException;
                    if (responseEx != null) {
                        return false;
                    }

                    var httpEx = ex as HttpRequestExceptionWithResponse;
                    if (httpEx != null) {
                        return httpEx.HttpExceptionStatusCode == HttpStatusCode.InternalServerError;
                    }

                    return true;
                }).WaitAndRetryAsync(12, attempt => TimeSpan.FromSeconds (Math.Pow (1.5, attempt)));
            }
        }

        /// <summary>
        /// Same retry filter as DefaultRetryPolicy, with up to 1000 retries and the same
        /// 1.5^attempt second delays.
        /// </summary>
        public static Polly.Policy PurchaseRetryPolicy {
            get {
                return Policy.Handle<Exception> (ex => {
                    var awaitEx = ex as OperationCanceledException;
                    if (awaitEx != null) {
                        return false;
                    }

                    var responseEx = ex as ErrorsException;
                    if (responseEx != null) {
                        return false;
                    }

                    var httpEx = ex as HttpRequestExceptionWithResponse;
                    if (httpEx != null) {
                        return httpEx.HttpExceptionStatusCode == HttpStatusCode.InternalServerError;
                    }

                    return true;
                }).WaitAndRetryAsync(1000, attempt => TimeSpan.FromSeconds(Math.Pow(1.5, attempt)));
            }
        }

        /// <summary>
        /// Same retry filter, but up to 5 immediate retries with no delay, so at most six attempts
        /// in all.
        /// </summary>
        public static Polly.Policy InteractiveRetryPolicy {
            get {
                return Policy.Handle<Exception> (ex => {
                    var awaitEx = ex as OperationCanceledException;
                    if (awaitEx != null) {
                        return false;
                    }

                    var responseEx = ex as ErrorsException;
                    if (responseEx != null) {
                        return false;
                    }

                    var httpEx = ex as HttpRequestExceptionWithResponse;
                    if (httpEx != null) {
                        return httpEx.HttpExceptionStatusCode == HttpStatusCode.InternalServerError;
                    }

                    return true;
                }).RetryAsync(5);
            }
        }

        public string UserAgent { get; private set; }

        public static Uri GetProportionallyScaledImageUri (string imageUrlTemplate, int width) {
            if (string.IsNullOrEmpty (imageUrlTemplate)) {
                return null;
            }

            var imageUrl = imageUrlTemplate;
            if (!imageUrl.Contains("https://")) {
                imageUrl = imageUrlTemplate.Replace("//", "https://");
                var index = imageUrl.IndexOf("{?", StringComparison.Ordinal);
                if (index != -1) {
                    imageUrl = imageUrl.Substring(0, index);
                }
            }

            return new Uri(imageUrl + "?width=" + width.ToString());
        }

        /// <summary>
        /// A path that starts with "/" replaces any path on the website base URI when resolved, so
        /// only the scheme and host are kept. Track 42 on channel key "k" gives /tracks/42/k.
        /// </summary>
        public static Uri TrackUriForChannelKey(long trackId, string channelKey) {
            var path = "/tracks/" + trackId.ToString() + "/" + channelKey;
            return new Uri(WebsiteBaseUri, path);
        }

        /// <summary>
        /// Throws NullReferenceException when playlist is null, because Slug is read directly. The
        /// slug is inserted without escaping.
        /// </summary>
        public static Uri TrackUriForPlaylist(long trackId, Playlist playlist) {
            var path = "/" + playlist.Slug + "/track/" + trackId.ToString();
            return new Uri(WebsiteBaseUri, path);
        }

        /// <summary>
        /// Suppressing finalization after the managed dispose stops the finalizer from running
        /// Dispose(false) later.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Relative URLs resolve against the client's base address and absolute ones are used as
        /// given. The response is returned undisposed, so the caller owns it and must dispose it.
        /// </summary>
        async public Task<HttpResponseMessage> Head(string url, CancellationToken token) {
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            var request = new HttpRequestMessage(HttpMethod.Head, uri);
            return await httpClient.SendAsync(request, token);
        }

        /// <summary>
        /// The ping path has no network-key segment.
        /// </summary>
        async public Task<IxsaZoAPI.PingResponse> Ping(CancellationToken token) {
            using (var response = await httpClient.GetAsync(new Uri("/v1/ping", UriKind.Relative), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<IxsaZoAPI.PingResponse> (token);
            }
        }

        /// <summary>
        /// Posts form fields; source_type is sent only when sourceType is not null.
        /// </summary>
        async public Task<IxsaZoAPI.Member> Authenticate(
            string login, string password, string sourceType, CancellationToken token)
        {
            var requestModel = new Dictionary<string, string> { {"username", login}, {"password", password} };
            if (sourceType != null) {
                requestModel.Add("source_type", sourceType);
            }

            using(var response = await httpClient.PostAsync(
                    new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/members/authenticate", UriKind.Relative),
                    new FormUrlEncodedContent(requestModel),
                    token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<IxsaZoAPI.Member> (token);
            }
        }

        /// <summary>
        /// Null email or password is sent as an empty field, so the server rejects it instead of
        /// the form being built without it.
        /// </summary>
        async public Task<MemberSession> AuthenticateMemberSession (string email, string password, CancellationToken token) {
            var requestModel = new Dictionary<string, string> {
                {"member_session[username]", (email ?? string.Empty) },
                {"member_session[password]", (password ?? string.Empty) }
            };

            using (var response = await httpClient.PostAsync(
                    new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/member_sessions", UriKind.Relative),
                    new FormUrlEncodedContent(requestModel),
                    token)
            ) {
                // A 422 is parsed as a single-error body and rethrown as ErrorsException before
                // the generic check, and the retry policies never retry that exception type.
                if (response.StatusCode == (HttpStatusCode)422) {
                    var errors = await response.Content.ReadAsAsync<SingleErrors> (token);
                    throw new ErrorsException (response, errors);
                }

                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<MemberSession> (token);
            }
        }

        /// <summary>
        /// Sends the identity as JSON. The status is tested in a set order, so 422, 401 and 403 are
        /// handled before the generic success check would treat them as failures.
        /// </summary>
        async public Task<SocialIdentityAuthenticationResult> SigninOrLinkSocialIdentity(SocialIdentity identity, CancellationToken token) {
            using (var response = await httpClient.PostAsJsonAsync (
                    new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/social_identities", UriKind.Relative),
                    identity,
                    token)
            ) {
                if (response.StatusCode == (HttpStatusCode)422) {
                    var errors = await response.Content.ReadAsAsync<SingleErrors> (token);
                    throw new ErrorsException (response, errors);
                }

                // 401 and 403 become results rather than exceptions, so callers can branch to
                // linking or report a failed sign-in.
                if (response.StatusCode == HttpStatusCode.Unauthorized) {
                    return new SocialIdentityAuthenticationResult { Result = SocialIdentityAuthenticationResult.AuthenticationResult.UnlinkedMemeberFound };
                }

                if (response.StatusCode == HttpStatusCode.Forbidden) {
                    return new SocialIdentityAuthenticationResult { Result = SocialIdentityAuthenticationResult.AuthenticationResult.FailedAuthentication };
                }

                response.EnsureSuccessStatusCodeIncludingResponse ();

                MemberSession memberSession = null;
                // A body that cannot be parsed is wrapped in ErrorsException, which the retry
                // policies also leave alone.
                try {
                    memberSession = await response.Content.ReadAsAsync<MemberSession> (token);
                } catch (Exception ex) {
                    throw new ErrorsException("Error processing member session", ex);
                }
                // 201 Created means the server made a new profile; any other success status counts
                // as signing in an existing member.
                return new SocialIdentityAuthenticationResult {
                    Result = (response.StatusCode == HttpStatusCode.Created) ? SocialIdentityAuthenticationResult.AuthenticationResult.ProfileCreated : SocialIdentityAuthenticationResult.AuthenticationResult.SuccessfulAuthentication,
                    MemberSession = memberSession
                };
            }
        }

        /// <summary>
        /// The session key is escaped as one path segment.
        /// </summary>
        async public Task<MemberSession> GetMemberSession (string key, CancellationToken token) {
            using (var response = await httpClient.GetAsync(
                new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/member_sessions/" + Uri.EscapeDataString(key), UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse();
                return await response.Content.ReadAsAsync<MemberSession>(token);
            }
        }

        async public Task<List<Subscription>> GetSubscriptions(
            long memberId, string apiKey, CancellationToken token)
        {
            // MemberSubscriptionsUri builds the member-specific path, which carries memberId and
            // apiKey.
            using (var response = await httpClient.GetAsync(MemberSubscriptionsUri (memberId, apiKey), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<List<Subscription>>(token);
            }
        }

        async public Task<List<Favorite>> GetFavorites(
            long memberId, string apiKey, CancellationToken token)
        {
            using (var response = await httpClient.GetAsync(MemberFavoritesUri (memberId, apiKey), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<List<Favorite>>(token);
            }
        }

        async public Task<List<Favorite>> SetFavorites(
            long memberId, string apiKey, List<Favorite> favorites, CancellationToken token)
        {
            // The list is wrapped in FavoritesRequest, so the JSON body is an object holding the
            // list, not a bare array. The method returns the list as the server sends it back, not
            // the list that was passed in.
            var request = new FavoritesRequest { Favorites = favorites };
            using (var response = await httpClient.PostAsJsonAsync(MemberFavoritesUri (memberId, apiKey), request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<List<Favorite>>(token);
            }
        }

        /// <summary>
        /// The first and last names are sent only when not null, while email, password and
        /// confirmation are always added. A 422 here is parsed as a plural-errors body, unlike the
        /// single-error body used for sessions.
        /// </summary>
        async public Task<Member> RegisterAccount(
            string firstName, string lastName, string email, string password, string passwordConfirm, string sourceType, CancellationToken token)
        {
            var requestModel = new Dictionary<string, string> ();

            if (firstName != null) {
                requestModel.Add("member[first_name]", firstName);
            }

            if (lastName != null) {
                requestModel.Add("member[last_name]", lastName);
            }

            requestModel.Add("member[email]", email);
            requestModel.Add("member[password]", password);
            requestModel.Add("member[password_confirmation]", passwordConfirm);

            if (sourceType != null) {
                requestModel.Add("source_type", sourceType);
            }

            using (var response = await httpClient.PostAsync(
                    new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/members", UriKind.Relative),
                    new FormUrlEncodedContent (requestModel),
                    token)
            ) {
                if (response.StatusCode == (HttpStatusCode)422) {
                    var errors = await response.Content.ReadAsAsync<PluralErrors> (token);
                    throw new ErrorsException (response, errors);
                }

                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Member> (token);
            }
        }

        async public Task<string> ResendActivation(long memberId, string apiKey, CancellationToken token) {
            var requestModel = new Dictionary<string, string> { {"api_key", apiKey} };

            // The member id is formatted with the invariant culture before escaping, so the path
            // never picks up culture-specific digits.
            using (var response = await httpClient.PostAsync( 
                    new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/members/" + Uri.EscapeDataString(memberId.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "/send_activation", UriKind.Relative),
                    new FormUrlEncodedContent(requestModel),
                    token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<string> (token);
            }
        }

        async public Task<string> SendResetPassword(string email, CancellationToken token) {
            // The email is sent under the form key "username".
            var requestModel = new Dictionary<string, string> { {"username", email} };

            using (var response = await httpClient.PostAsync(
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/members/send_reset_password", UriKind.Relative),
                new FormUrlEncodedContent (requestModel),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<string> (token);
            }
        }

        /// <summary>
        /// Like RegisterAccount, 422 validation failures come back as plural errors wrapped in
        /// ErrorsException.
        /// </summary>
        async public Task<string> ResetPassword(string resetToken, string password, CancellationToken token) {
            var requestModel = new Dictionary<string, string> { {"password", password} };

            using (var response = await httpClient.PostAsync(
                new Uri("/v1/" + Uri.EscapeDataString(networkKey) + "/members/reset_password/" + resetToken, UriKind.Relative),
                new FormUrlEncodedContent(requestModel),
                token)
            ) {
                if (response.StatusCode == (HttpStatusCode)422) {
                    var errors = await response.Content.ReadAsAsync<PluralErrors> (token);
                    throw new ErrorsException (response, errors);
                }

                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<string> (token);
            }
        }

        /// <summary>
        /// The plan key and api key are both escaped; the api key travels in the query string.
        /// </summary>
        async public Task<Plan> GetPlanInfo(string planKey, string apiKey, CancellationToken token) {
            using (var response = await httpClient.GetAsync (
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/plans/" + Uri.EscapeDataString (planKey) + "?api_key=" + Uri.EscapeDataString (apiKey),
                        UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Plan> (token);
            }
        }
        /// <summary>
        /// The server returns a list. An empty list or a null body gives null, and otherwise the
        /// first plan is returned.
        /// </summary>
        async public Task<Plan> GetActivePlanInfo (CancellationToken token) {
            using (var response = await httpClient.GetAsync(
                new Uri("/v1/" + Uri.EscapeDataString (networkKey) + "/plans/active", UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                var results = await response.Content.ReadAsAsync<List<Plan>> (token);
                return results?.FirstOrDefault ();
            }
        }

        /// <summary>
        /// The session key goes on this request only, so it does not spread to other calls sharing
        /// the client's default headers.
        /// </summary>
        async public Task<Plan> GetActiveMobilePlanInfo(string mobileProductTypeKey, string sessionKey, string deviceId, CancellationToken token) {
            var uri = new Uri (
                "/v1/" + Uri.EscapeDataString (networkKey) + "/plans/active/mobile/" + Uri.EscapeDataString (mobileProductTypeKey) + "?device_uid=" + deviceId,
                UriKind.Relative);
            var request = new HttpRequestMessage (HttpMethod.Get, uri);
            request.Headers.Add (SessionKeyHeader, sessionKey);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Plan> (token);
            }
        }

        /// <summary>
        /// Same URI shape and session header as GetActiveMobilePlanInfo, but under "all" and
        /// returning every plan.
        /// </summary>
        async public Task<List<Plan>> GetAllMobilePlans(string mobileProductTypeKey, string sessionKey, string deviceId, CancellationToken token) {
            var uri = new Uri (
                "/v1/" + Uri.EscapeDataString(networkKey) + "/plans/all/mobile/" + Uri.EscapeDataString(mobileProductTypeKey) + "?device_uid=" + deviceId,
                UriKind.Relative);
            var request = new HttpRequestMessage (HttpMethod.Get, uri);
            request.Headers.Add (SessionKeyHeader, sessionKey);

            using (var response = await httpClient.SendAsync(request, token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<List<Plan>> (token);
            }
        }

        /// <summary>
        /// The member id, product type, plan key and member api key all go into the URI, while the
        /// receipt and product JSON go in the form body.
        /// </summary>
        async public Task<Payment> PurchaseSubscription(
            Member member, string mobileProductTypeKey, string planKey, string receipt, string productJSON, CancellationToken token)
        {
            var uri = new Uri (
                string.Format ("/v1/{0}/members/{1}/subscriptions/mobile/{2}/{3}?api_key={4}",
                    Uri.EscapeDataString (networkKey), member.Id, Uri.EscapeDataString (mobileProductTypeKey), Uri.EscapeDataString (planKey), Uri.EscapeDataString (member.ApiKey)),
                UriKind.Relative);
            var requestModel = new Dictionary<string, string> {
                { "receipt", receipt },
                { "product", productJSON }
            };

            using (var response = await httpClient.PostAsync(uri, new FormUrlEncodedContent (requestModel), token)) {
                // Reading the body as text buffers the content, so the later ReadAsAsync can still
                // parse the same bytes.
                var tmp = await response.Content.ReadAsStringAsync ();
                // Only a 400 whose whole body matches one of the two receipt messages becomes
                // InvalidIapReceiptException. Any other 400 falls through to the generic check.
                if (response.StatusCode == HttpStatusCode.BadRequest) {
                    if (tmp == InvalidIapReceipt || tmp == ClaimedIapReceipt) {
                        throw new InvalidIapReceiptException ();
                    }
                }
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Payment> (token);
            }
        }

        /// <summary>
        /// Uses the same URI as PurchaseSubscription but sends purchase data, signature and SKU
        /// details instead of a receipt, and has no receipt-message check.
        /// </summary>
        async public Task<Payment> PurchaseSubscriptionGooglePlay (
            Member member, string mobileProductTypeKey, string planKey, string purchaseData, string productData, string purchaseSignature, CancellationToken token)
        {
            var uri = new Uri (
                string.Format ("/v1/{0}/members/{1}/subscriptions/mobile/{2}/{3}?api_key={4}",
                    Uri.EscapeDataString (networkKey), member.Id, Uri.EscapeDataString (mobileProductTypeKey), Uri.EscapeDataString (planKey), Uri.EscapeDataString (member.ApiKey)),
                UriKind.Relative);
            var requestModel = new Dictionary<string, string> {
                { "purchase_data", purchaseData },
                { "purchase_signature", purchaseSignature },
                { "sku_details", productData }
            };

            using (var response = await httpClient.PostAsync(uri, new FormUrlEncodedContent (requestModel), token)) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Payment> (token);
            }
        }

        /// <summary>
        /// Member id and payment id are written into the path; the member's api key is escaped into
        /// the query.
        /// </summary>
        async public Task<Payment> GetMemberPayment(Member member, long paymentId, CancellationToken token) {
            using (var response = await httpClient.GetAsync (
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/members/" + member.Id.ToString () + "/subscriptions/payments/" + paymentId.ToString () + "?api_key=" + Uri.EscapeDataString (member.ApiKey),
                        UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<Payment> (token);
            }
        }

        /// <summary>
        /// Parses the batch update into BatchData; GetRawBatchUpdate fetches the same URI without
        /// parsing.
        /// </summary>
        async public Task<BatchData> GetBatchUpdate(string streamSets, CancellationToken token) {
            using (var response = await httpClient.GetAsync (
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/mobile/batch_update?stream_set_key=" + Uri.EscapeDataString (streamSets),
                        UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<BatchData> (token);
            }
        }

        async public Task<byte[]> GetRawBatchUpdate(string streamSets, CancellationToken token) {
            using (var response = await httpClient.GetAsync (
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/mobile/batch_update?stream_set_key=" + Uri.EscapeDataString (streamSets),
                        UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                // ReadAsByteArrayAsync takes no token here, so cancellation is checked once before
                // the read begins.
                token.ThrowIfCancellationRequested ();
                return await response.Content.ReadAsByteArrayAsync ();
            }
        }

        /// <summary>
        /// deviceType is added to the path as given, without escaping.
        /// </summary>
        async public Task<List<AdRuleset>> GetAdRulesets (string deviceType, CancellationToken token) {
            using (var response = await httpClient.GetAsync (
                new Uri ("/v1/" + Uri.EscapeDataString (networkKey) + "/ads/" + deviceType, UriKind.Relative),
                token)
            ) {
                response.EnsureSuccessStatusCodeIncludingResponse ();
                return await response.Content.ReadAsAsync<List<AdRuleset>> (token);
            }
        }
    }
}
