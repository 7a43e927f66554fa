/*
 * Turns an incoming link, either a custom-scheme URL or one on the app's web host, into an in-app
 * screen, a playback action or a separate activity. OpenUrl normalises the link into a path and
 * stores the parsed link, the Android Application and the IxsaZoApplication in fields. It then
 * passes the path to Route.HandleRoute with this instance. The *PathHandle methods read those
 * fields rather than their arguments, so OpenUrl has to run before any of them. Several branches
 * start async void API lookups that finish after the handler has returned; all of them share one
 * cancellation source, which Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using IxsaZo.Android;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Fragments;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using Rivets;

namespace IxsaZo.Android.Support
{
    /// <summary>
    /// Route target whose handlers return true when they consumed the path; a false result from
    /// HandleRoute sends the URL to the external browser.
    /// </summary>
    public class UrlInterpreter : IRouteHandler
    {
        readonly Context context;
        /// <summary>
        /// Set on every OpenUrl call; null until the first one, which MainActivityExists tolerates
        /// through its null-conditional check.
        /// </summary>
        Application androidApp;
        IxsaZoApplication app;

        readonly Logger logger = LogManager.GetLogger(nameof(UrlInterpreter));
        /// <summary>
        /// Shared by every API call started here, so cancelling it in Dispose stops all pending
        /// show, episode and track lookups together.
        /// </summary>
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Persist across URLs: SwitchToChannel only overwrites them when a link carries a
        /// parseable context, so a later link without one reuses the previous context and style
        /// key.
        /// </summary>
        AudioPlayer.ChannelListContext currentChannelContext;
        string currentChannelStyleKey;
        /// <summary>
        /// Parsed form of the current URL; handlers read its query parameters and TargetUrl.Query
        /// instead of the parameters argument.
        /// </summary>
        Rivets.AppLinkUrl alUrl;

        public UrlInterpreter(Context context)
        {
            this.context = context;
        }

        public void Dispose()
        {
            // Cancel before Dispose so awaiting lookups see cancellation; the catch blocks below
            // treat OperationCanceledException as a silent no-op.
            cts.Cancel();
            cts.Dispose();
        }

        public bool OpenUrl(System.Uri url)
        {
            logger.Debug("Open URL ({0})", url);
            androidApp = Application.Instance;
            app = androidApp.App;
            // The same string is passed as both arguments, so TargetUrl and the query parameters
            // both come from the incoming URL.
            alUrl = new AppLinkUrl(url.ToString(), url.ToString());
            string path = alUrl.TargetUrl.Host + alUrl.TargetUrl.AbsolutePath;

            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            // Trailing slashes are removed so exact comparisons such as path == "/channels" also
            // match "/channels/".
            path = path.TrimEnd('/').Replace("/?", "?");

            // Drops the first four characters of the base URI so a host written without that
            // prefix also matches; a base shorter than four characters would make Substring throw.
            var noWww = Config.Instance.AppWebBaseUri.Substring(4);

            // For the app's own web host the host is not part of the route, so only the absolute
            // path is kept, e.g. "/channels/42".
            if (alUrl.TargetUrl.Host.StartsWith(Config.Instance.AppWebBaseUri, StringComparison.InvariantCultureIgnoreCase) || alUrl.TargetUrl.Host.StartsWith(noWww, StringComparison.InvariantCultureIgnoreCase))
            {
                //sanitized
                path = alUrl.TargetUrl.AbsolutePath;
            }

            // An empty route (web root or a bare scheme) opens the channels screen.
            if (path == "/")
            {
                path = "/channels";
            }

            if (Route.HandleRoute(this, path, null))
                return true;

            // Fallback: open url in browser if we haven't returned at this point.
            return Util.TryOpenUrlInExternalBrowser(androidApp, url.ToString());
        }

        /// <summary>
        /// Unlike most handlers this works without a main activity by starting ContactActivity in a
        /// new task; only the fragment route receives the "extra" value.
        /// </summary>
        public bool SupportPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            alUrl.TargetQueryParameters.TryGetValue("subjectLine", out string subject);
            alUrl.TargetQueryParameters.TryGetValue("extra", out string extra);

            if (subject == null)
                subject = "Unknown";

            if (MainActivityExists())
            {
                androidApp.CurrentMainActivity.NavigateTo(new ContactFormFragment(subject, extra));
            }
            else
            {
                Intent i = new Intent(context, typeof(ContactActivity));
                i.PutExtra("subject_key", subject);
                // NewTask is needed because the stored context may not be an Activity, and Android
                // requires this flag to start an activity from a non-Activity context.
                i.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(i);
            }

            return true;
        }

        public bool PremiumPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            // Handlers that only navigate inside MainActivity return false when it does not exist,
            // which leaves the URL unhandled.
            if (!MainActivityExists()) return false;

            if (path.StartsWith("/premium/plans"))
            {
                androidApp.CurrentMainActivity.NavigateTo(new PremiumPlansFragment());
            }
            else
            {
                androidApp.CurrentMainActivity.NavigateTo("premium");
            }
            return true;
        }

        public bool ActivateTrialHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;

            androidApp.CurrentMainActivity.NavigateTo(new PremiumFragment(true));
            return true;
        }

        public bool AccountPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;

            string qualitySettingRoot = "/account/streamsets/";
            // "/account/streamsets/<name>" opens the selector for that network type; Enum.TryParse
            // is case-sensitive here and also accepts a numeric value. The bare
            // "/account/streamsets" (trailing slash already trimmed) falls to the switch and uses
            // the active network type.
            if (path.StartsWith(qualitySettingRoot) && Enum.TryParse(path.Substring(qualitySettingRoot.Length), out IxsaZoApplication.NetworkType type))
            {
                SetUris(androidApp, path);
                androidApp.CurrentMainActivity.NavigateTo(new QualitySettingSelectorFragment(type));
                return true;
            }

            switch (path)
            {
                case "/account":
                    androidApp.CurrentMainActivity.NavigateTo("settings");
                    return true;
                case "/account/streamsets":
                    androidApp.CurrentMainActivity.NavigateTo(new QualitySettingSelectorFragment(app.ActiveNetworkType));
                    return true;
                default:
                    return false;
            }
        }

        public bool ChannelsPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;

            string specificChannel = "/channels/";
            // "/channels/42" goes to SwitchToChannel; a non-numeric tail such as "/channels/abc"
            // matches neither branch and returns false.
            if (path.StartsWith(specificChannel) && long.TryParse(path.Substring(specificChannel.Length), out long channelId))
            {
                return SwitchToChannel(app, androidApp, alUrl, path, channelId);
            }
            else if (path == "/channels")
            {
                // Query keeps its leading "?", and the comparison is exact, so any extra parameter
                // makes the link open the default navigator instead of the favorites tab.
                if (path + alUrl.TargetUrl.Query == "/channels?filterKey=favorites")
                {
                    androidApp.CurrentMainActivity.NavigateTo(new ChannelsNavigatorFragment(ChannelsNavigatorFragment.ChannelsFiltersTabs.Favorites));
                }
                else
                {
                    androidApp.CurrentMainActivity.NavigateTo("channels-navigator");
                }
                return true;
            }

            return false;
        }

        public bool PlayPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            string root = "/play/";
            // The channel is looked up by the key after "/play/" before the activity check, e.g.
            // "/play/jazz" looks up "jazz".
            IxsaZoAPI.Channel channel = path.StartsWith(root) ? app.GetChannel(path.Substring(root.Length)) : null;
            if (!MainActivityExists() || !path.StartsWith(root) || channel == null)
                return false;

            // Returning true without playing marks the link as handled, so it does not fall back
            // to the browser.
            if (app.MemberSession == null)
            {
                logger.Error("Playback not allowed without an active login session");
                return true;
            }

            SetUris(androidApp, path);
            app.AudioPlayer.PlayChannel(channel);
            // Playback starts first, then the player UI is asked not to auto-expand.
            androidApp.CurrentMainActivity.AutoExpandPlayer(false);

            return true;
        }

        public bool PlaylistsPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            logger.Debug("PlaylistsPathHandle {0}", path);
            if (!MainActivityExists() || !Config.Instance.PlaylistsEnabled)
                return false;

            string playlistGeneric = "/playlists/";
            PlaylistsFragment.PlaylistTab playlistContext;

            // These are prefix checks, so e.g. "/playlists/newest" also selects the New tab.
            if (path.StartsWith("/playlists/followed"))
            {
                playlistContext = PlaylistsFragment.PlaylistTab.Followed;
            }
            else if (path.StartsWith("/playlists/new"))
            {
                playlistContext = PlaylistsFragment.PlaylistTab.New;
            }
            else if (path.StartsWith("/playlists/popular"))
            {
                playlistContext = PlaylistsFragment.PlaylistTab.Popular;
            }
            else if (path.StartsWith(playlistGeneric))
            {
                // Any other "/playlists/<id>" opens a detail view: numeric ids use the long
                // overload, anything else is passed as a string.
                string playlistId = path.Substring(playlistGeneric.Length);
                if (long.TryParse(playlistId, out var playlistInt))
                {
                    androidApp.CurrentMainActivity.NavigateTo(new PlaylistDetailFragment(playlistInt));
                }
                else
                {
                    androidApp.CurrentMainActivity.NavigateTo(new PlaylistDetailFragment(playlistId));
                }
                return true;
            }
            else
            {
                // "/playlists" with nothing after it (the trailing slash is trimmed) defaults to
                // the Popular tab.
                playlistContext = PlaylistsFragment.PlaylistTab.Popular;
            }

            SetUris(androidApp, path);
            // The optional "tag" query value filters the list; it is null when absent.
            alUrl.TargetQueryParameters.TryGetValue("tag", out var filterByTag);
            androidApp.CurrentMainActivity.NavigateTo(new PlaylistsFragment(playlistContext, filterByTag));
            return true;
        }

        public bool CuratorPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists() || !Config.Instance.PlaylistsEnabled)
                return false;

            if (path.StartsWith("/curator/"))
            {
                // Captures letters, digits and hyphens after "/curator/", stopping at the first
                // other character, e.g. "/curator/some-name/x" yields "some-name".
                Regex urlRegex = new Regex(@"/curator/([a-zA-Z0-9\-]+)");
                Match match = urlRegex.Match(path);
                if (match.Success)
                {
                    string name = match.Groups[1].Value.ToString();
                    androidApp.CurrentMainActivity.NavigateTo(new CuratorDetailFragment(name));
                    return true;
                }
            }
            return false;
        }

        public bool ShowsPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            string radioShows = "/shows/";
            if (!MainActivityExists() || !path.StartsWith(radioShows)) return false;
            // ShowTheShow is async void, so true is returned before the show lookup finishes; a
            // failed lookup does nothing visible here.
            ShowTheShow(app, androidApp, path);
            return true;
        }

        public bool CalendarPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists() || !Config.Instance.ShowsEnabled)
                return false;

            // Exact match including the "?" prefix; any other or additional query opens the
            // default radio-shows screen.
            if (path + alUrl.TargetUrl.Query == "/calendar?filterKey=scheduled")
            {
                androidApp.CurrentMainActivity.NavigateTo(new RadioShowsFragment(RadioShowsFragment.EventFilter.WithPendingNotifications));
            }
            else
            {
                androidApp.CurrentMainActivity.NavigateTo("radio-shows");
            }
            return true;
        }

        public bool MyPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            switch (path)
            {
                case "/my/shows":
                    if (!MainActivityExists() || !Config.Instance.ShowsEnabled) return false;

                    IxsaZoAPI.ResultOrdering? resultOrdering = null;
                    if (alUrl.TargetUrl.Query != null)
                    {
                        // Reads order_by from the raw query, lowercased, e.g.
                        // "?order_by=Name_Sort+DESC" becomes "name_sort+desc" and maps to
                        // NameDescending.
                        Match result = Regex.Match(alUrl.TargetUrl.Query, @"order_by=([a-z\+_]+)", RegexOptions.IgnoreCase);
                        string value = null;
                        if (result.Success && (value = result.Groups[1].Value.ToLower()) != null)
                        {
                            switch (value)
                            {
                                case "name_sort":
                                case "name_sort+asc":
                                    resultOrdering = IxsaZoAPI.ResultOrdering.NameAscending;
                                    break;
                                case "name_sort+desc":
                                    resultOrdering = IxsaZoAPI.ResultOrdering.NameDescending;
                                    break;
                                case "channel_sort":
                                case "channel_sort+asc":
                                    resultOrdering = IxsaZoAPI.ResultOrdering.ChannelAscending;
                                    break;
                                case "channel_sort+desc":
                                    resultOrdering = IxsaZoAPI.ResultOrdering.ChannelDescending;
                                    break;
                                case "follow_date":
                                    resultOrdering = IxsaZoAPI.ResultOrdering.FollowDate;
                                    break;
                            }
                        }
                    }

                    // An unknown or missing ordering falls back to the default followed-shows
                    // screen.
                    if (resultOrdering != null)
                    {
                        androidApp.CurrentMainActivity.NavigateTo(new FollowedShowsFragment(resultOrdering.Value));
                    }
                    else
                    {
                        androidApp.CurrentMainActivity.NavigateTo("followed-shows");
                    }
                    return true;

                case "/my/likes":
                    if (!MainActivityExists()) return false;
                    androidApp.CurrentMainActivity.NavigateTo("tracks");
                    return true;

                default:
                    return false;
            }
        }

        public bool SearchPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;

            string specificChannel = "/search/channels/";
            string radioShows = "/search/shows/";
            // A numeric id and a string key under "/search/channels/" are separate branches; a
            // numeric id that finds no channel does not retry as a key and ends up in the generic
            // search.
            if (path.StartsWith(specificChannel) && long.TryParse(path.Substring(specificChannel.Length), out long destinationChannelID))
            {
                var channel = app.GetChannel(destinationChannelID);
                if (channel != null)
                {
                    SetUris(androidApp, path);
                    androidApp.CurrentMainActivity.NavigateTo(new ChannelDetailFragment(channel));
                    return true;
                }
            }
            else if (path.StartsWith(specificChannel))
            {
                string stringChannelIdentifier = path.Substring(specificChannel.Length);
                var channel = app.GetChannel(stringChannelIdentifier);
                if (channel != null)
                {
                    SetUris(androidApp, path);
                    androidApp.CurrentMainActivity.NavigateTo(new ChannelDetailFragment(channel));
                    return true;
                }
            }
            else if (path.StartsWith(radioShows) && long.TryParse(path.Substring(radioShows.Length), out long seriesId))
            {
                ShowTheShow(app, androidApp, path, seriesId);
                return true;
            }

            // Any path not resolved above, including channels that were not found, opens search
            // with the "q" query value, which may be null.
            SetUris(androidApp, path);
            alUrl.TargetQueryParameters.TryGetValue("q", out var search);
            androidApp.CurrentMainActivity.NavigateToSearch(search);
            return true;
        }

        public bool EventsPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            string radioEvents = "/events/";
            // Only "/events/<number>" is accepted; anything else returns false.
            if (!MainActivityExists() || !path.StartsWith(radioEvents) ||
                !long.TryParse(path.Substring(radioEvents.Length), out long eventId)) return false;
            SetUris(androidApp, path);
            androidApp.CurrentMainActivity.NavigateTo(new RadioShowEventDetailFragment(eventId), false, true);
            return true;
        }

        public bool TracksPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            string specificTrackPrefix = "/tracks/";
            // The track lookup runs in async void PlayTrack, so the link counts as handled even
            // when the track turns out to be unknown.
            if (path.StartsWith(specificTrackPrefix, StringComparison.Ordinal))
            {
                PlayTrack(app, androidApp, alUrl, path);
                return true;
            }
            return false;
        }

        public bool RootPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (MainActivityExists())
            {
                androidApp.CurrentMainActivity.NavigateTo("channels-navigator");
            }
            else
            {
                // With no MainActivity the app is simply launched; otherwise the channels
                // navigator is shown.
                Intent i = new Intent(context, typeof(MainActivity));
                i.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(i);
            }
            return true;
        }

        public bool StylePathHandle(string path, Dictionary<string, string> parameters = null)
        {
            // Requires a "key" query parameter; "name" is optional and may be null.
            if (MainActivityExists() && alUrl.TargetQueryParameters.TryGetValue("key", out string styleKey))
            {
                alUrl.TargetQueryParameters.TryGetValue("name", out var styleName);
                var channelsListFragment = new ChannelsListFragment(styleName, styleKey);
                SetUris(androidApp, path);
                androidApp.CurrentMainActivity.NavigateTo(channelsListFragment);
                return true;
            }

            return false;
        }

        public bool BuyInAppPurchasePathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;
            // The product id is null when the query lacks "product"; it is passed on as is.
            alUrl.TargetQueryParameters.TryGetValue("product", out var productId);
            androidApp.CurrentMainActivity.BuyProductSKU(productId);
            return true;
        }

        public bool MemberPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (path.StartsWith("/member/forgot"))
            {
                Intent i = new Intent(context, typeof(RequestResetPasswordActivity));
                // "fromsocial" is forwarded to the reset-request screen only when present in the
                // query.
                var parms = alUrl.TargetUrl.DecodeQueryParameters();

                if (parms.ContainsKey("fromsocial"))
                    i.PutExtra("RequestResetPasswordActivity.ForSocialLogin", parms["fromsocial"]);

                i.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(i);
                return true;
            }
            else if (path.StartsWith("/member/reset_password/"))
            {
                // Everything after the prefix is taken as the token, e.g.
                // "/member/reset_password/abc" gives "abc".
                string token = path.Substring("/member/reset_password/".Length);
                Intent i = new Intent(context, typeof(ResetPasswordActivity));
                i.PutExtra("token", token);
                i.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(i);
                return true;
            }

            return false;
        }

        public bool PrivacySettingsPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            if (!MainActivityExists()) return false;
            androidApp.CurrentMainActivity.NavigateTo(new PrivacySettingsFragment());
            return true;
        }

        // Any path not handled by a previous case should be taken as a channel key, e.g. "/rockradio"
        public bool DefaultPathHandle(string path, Dictionary<string, string> parameters = null)
        {
            // The channel is looked up before the activity check, using the path without its
            // leading slash.
            var channel = app.GetChannel(path.Substring(1));
            if (MainActivityExists() && channel != null)
            {
                androidApp.CurrentMainActivity.NavigateTo(new ChannelDetailFragment(channel));
                return true;
            }

            return false;
        }

        #region Private Utilitiy Methods

        bool MainActivityExists()
        {
            // The null-conditional also covers a handler reached before OpenUrl set androidApp.
            if (androidApp?.CurrentMainActivity == null)
            {
                logger.Debug("No MainActivity, no dice");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records the deep link for the current screen on the main activity, e.g. page
        /// "/channels/42" gives the fixed prefix, then the web base URI, then "/channels/42".
        /// Callers must have confirmed that a main activity exists.
        /// </summary>
        static void SetUris(Application androidApp, string page)
        {
            string strUri = "android-app://com.ixsazo.cr/http/" + Config.Instance.AppWebBaseUri;

            strUri += page;

            androidApp.CurrentMainActivity.LatestAppUri = global::Android.Net.Uri.Parse(strUri);
        }

        /// <summary>
        /// Loads a show by numeric id; an HTTP failure and a missing show both end in a short toast
        /// with the not-found text followed by the id.
        /// </summary>
        async void ShowTheShow(IxsaZoApplication app, Application androidApp, string page, long showId)
        {
            IxsaZoAPI.Show show = null;
            try
            {
                logger.Debug("Searching for show with id = " + showId);
                show = await app.Api.GetShow(showId, app.MemberSession?.Key, cts.Token);
            }
            catch (HttpRequestException)
            {
                // Ignore...
            }

            if (show == null)
            {
                string radioShowNotFound = androidApp.Resources.GetString(Resource.String.radio_show_not_found);
                Toast.MakeText(androidApp.CurrentMainActivity, radioShowNotFound + showId,
                    ToastLength.Short).Show();
                return;
            }

            SetUris(androidApp, page);
            // The deep link is updated only once the show is known, so a failed lookup leaves
            // LatestAppUri unchanged.
            androidApp.CurrentMainActivity.NavigateTo(new RadioShowDetailFragment(show), false, true);
        }

        /// <summary>
        /// Parses "/shows/&lt;name&gt;" or "/shows/&lt;name&gt;/episodes/&lt;id&gt;". For
        /// "/shows/jazz/episodes/77" the split index is 4, so showName is "jazz" and the episode id
        /// starts at 7+4+9+1 = 21, giving "77".
        /// </summary>
        async void ShowTheShow(IxsaZoApplication app, Application androidApp, string page)
        {
            string externalPrefix = "/shows/";
            string episodePrefix = "episodes/";

            string showName = string.Empty;
            string episodeId = string.Empty;

            var idxSplit = page.Substring(externalPrefix.Length).IndexOf('/');
            if (idxSplit > -1)
            {
                showName = page.Substring(externalPrefix.Length, idxSplit);
                // The segment after the slash is not checked; the length of "episodes/" is skipped
                // whatever text is there.
                episodeId = page.Substring(externalPrefix.Length + idxSplit + episodePrefix.Length + 1);
            }
            else
            {
                showName = page.Substring(externalPrefix.Length);
            }

            IxsaZoAPI.Show externalShow = null;

            try
            {
                logger.Debug("Searching for showname = " + showName);
                externalShow = await app.Api.GetShow(showName, app.MemberSession?.Key, cts.Token);
            }
            catch (HttpRequestException)
            {
                // Ignore...
            }

            // Nothing is shown when the show is not found or the request failed.
            if (externalShow != null)
            {
                SetUris(androidApp, page);
                androidApp.CurrentMainActivity.NavigateTo(new RadioShowDetailFragment(externalShow), false, true);

                // An episode id that does not parse as a number opens only the show screen.
                if (long.TryParse(episodeId, out long parsedEpisodeId))
                {
                    logger.Debug("Episode = " + parsedEpisodeId);
                    IxsaZoAPI.Episode episode = null;
                    try
                    {
                        // Uses MemberSession.Key directly; without a session the resulting
                        // exception is swallowed by the bare catch and no dialog appears.
                        episode = await app.Api.GetEpisode(showName, episodeId, app.MemberSession.Key, app.ActiveNetworkType.ConnectionClassString(),
                            cts.Token);
                    }
                    catch
                    {
                        // ignored
                    }
                    // Only the first track of the episode is opened, in a dialog tied to the
                    // show's channel.
                    var track = episode?.Tracks?.FirstOrDefault();
                    if (track != null)
                        TryFindTrackAndShowDialog(app, androidApp, externalShow.Channel, track.Id);
                }
            }
        }


        /// <summary>
        /// Handles three forms: "?url=" plays from that absolute URI, "/tracks/123" plays or shows
        /// track 123, and "/tracks/123/rock" opens channel "rock" with a dialog for track 123.
        /// </summary>
        async void PlayTrack(IxsaZoApplication app, Application androidApp, AppLinkUrl alUrl, string page)
        {
            string specificTrackPrefix = "/tracks/";

            alUrl.TargetQueryParameters.TryGetValue("banner", out string bannerUrl);
            bool shouldPlay = false;
            if (alUrl.TargetQueryParameters.TryGetValue("play", out string playValue))
            {
                // The "play" parameter must parse as a bool ("true" in any case); anything else
                // leaves shouldPlay false.
                bool.TryParse(playValue, out shouldPlay);
            }
            // We don't need to check to see if the channel is the same -- We will always allow the push notification to take and start playing
            // because we have no other information to decide PLAY / NO PLAY.
            if (alUrl.TargetQueryParameters.TryGetValue("url", out string urlParam))
            {
                if (app.MemberSession != null)
                {
                    SetUris(androidApp, page);
                    app.AudioPlayer.PlayTrackFromUri(new System.Uri(urlParam, UriKind.Absolute));
                }
                else
                {
                    logger.Error("Playback not allowed without an active login session");
                }
            }
            else if (long.TryParse(page.Substring(specificTrackPrefix.Length), out long trackId))
            {
                // Asks the API whether the track has a playable asset; this runs even without a
                // session, using a null key.
                bool playingThisTrack = await CanPlayTrack(app, trackId, app.MemberSession?.Key, cts.Token);
                // Playback needs a session, play=true and at least one asset; in every other case
                // the track dialog is shown instead.
                if (app.MemberSession != null && shouldPlay && playingThisTrack)
                {
                    SetUris(androidApp, page);
                    app.AudioPlayer.PlayTrack(trackId, bannerUrl);
                }
                else
                {
                    TryFindTrackAndShowDialog(app, androidApp, null, trackId);
                }

                if (app.MemberSession == null)
                {
                    logger.Error("Playback not allowed without an active login session");
                }
            }

            // For "/tracks/123/rock" the remainder is "123/rock", so idxSlash is 3 and the channel
            // key is "rock"; "/tracks/123" has no slash and skips this part.
            int idxSlash = page.Substring(specificTrackPrefix.Length).IndexOf("/", StringComparison.InvariantCulture);
            // idxSlash > 0 also rejects an empty id, as in "/tracks//rock".
            if (idxSlash > 0 && long.TryParse(page.Substring(specificTrackPrefix.Length, idxSlash), out long trackChannelAndId))
            {
                string channelKey = page.Substring(specificTrackPrefix.Length + idxSlash + 1);
                var channel = app.GetChannel(channelKey);
                if (channel != null && MainActivityExists())
                {
                    SetUris(androidApp, page);
                    androidApp.CurrentMainActivity.NavigateTo(new ChannelDetailFragment(channel), false, true);
                    TryFindTrackAndShowDialog(app, androidApp, channel, trackChannelAndId);
                }
            }
        }


        /// <summary>
        /// Returns false only when the channel id is unknown or when playback is requested without
        /// a session; the caller has already confirmed the main activity.
        /// </summary>
        bool SwitchToChannel(IxsaZoApplication app, Application androidApp, AppLinkUrl alUrl, string page, long channelId)
        {
            IxsaZoAPI.Channel channel = app.GetChannel(channelId);
            if (channel != null)
            {
                bool shouldPlay = false;
                if (alUrl.TargetQueryParameters.TryGetValue("play", out string playValue))
                {
                    bool.TryParse(playValue, out shouldPlay);
                }

                if (shouldPlay)
                {
                    // check the Parameters to see if the user clicked play all, play filterKey, or just play
                    alUrl.TargetQueryParameters.TryGetValue("context", out string channelContextValue);
                    // A missing or unparseable "context" value leaves the stored context from an
                    // earlier link in effect, because only a parsed value is written to the field.
                    AudioPlayer.ChannelListContext channelContext = AudioPlayer.ChannelListContext.All;
                    bool isParseable = false;
                    if (channelContextValue != null)
                    {
                        isParseable = Enum.TryParse(channelContextValue, out channelContext);
                    }

                    // this case handles the case when another app gives us the channel context as a hint for where this URL was found
                    if (isParseable)
                    {
                        currentChannelContext = channelContext;
                        if (currentChannelContext == AudioPlayer.ChannelListContext.Style)
                        {
                            if (alUrl.TargetQueryParameters.TryGetValue("style", out string styleKey))
                            {
                                currentChannelStyleKey = styleKey;
                            }
                        }
                    }

                    // this case handles the case when a user clicks "play channel" from outside this app
                    IxsaZoAPI.ChannelFilter channelFilter = null;
                    // The style filter is applied only when the context is Style and a style key
                    // was recorded, possibly by an earlier link.
                    if (currentChannelContext == AudioPlayer.ChannelListContext.Style && currentChannelStyleKey != null)
                    {
                        // A null ChannelFilters list or an unknown key leaves channelFilter null,
                        // and tune-in proceeds without a filter.
                        channelFilter = app.ChannelFilters?.Find(filter => filter.Key.Equals(currentChannelStyleKey));
                    }

                    // do not allow a radio tune in push notification if there is no active login for this radio app
                    if (app.MemberSession == null)
                    {
                        logger.Error("Playback not allowed without an active login session");
                        return false;
                    }

                    SetUris(androidApp, page);
                    androidApp.CurrentMainActivity.RadioTuneIn(channel, currentChannelContext, channelFilter);
                } else {
                    // Without play=true the channel detail screen opens instead of tuning in.
                    SetUris(androidApp, page);
                    androidApp.CurrentMainActivity.NavigateTo(new ChannelDetailFragment(channel));
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the track exists and has at least one asset; cancellation and
        /// HTTP errors yield false.
        /// </summary>
        async Task<bool> CanPlayTrack(IxsaZoApplication app, long trackId, string memberSessionKey, CancellationToken token)
        {
            try
            {
                var track = (await app.Api.GetTrack(trackId, memberSessionKey, app.ActiveNetworkType.ConnectionClassString(), token)).Content;
                return track?.Assets.FirstOrDefault() != null;
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (HttpRequestException)
            {
                // ignore
            }
            return false;
        }

        /// <summary>
        /// The dialog is shown for the track with its context; channel may be null when called from
        /// PlayTrack. A null result, cancellation and HTTP errors all end silently.
        /// </summary>
        async void TryFindTrackAndShowDialog(IxsaZoApplication app, Application androidApp, IxsaZoAPI.Channel channel, long trackId)
        {
            try
            {
                var track = await app.Api.GetTrack<IxsaZo.Playback.TrackWithContext>(trackId, app.MemberSession?.Key,
                    app.ActiveNetworkType.ConnectionClassString(), cts.Token);

                if (track == null)
                    return;

                new global::IxsaZo.Android.UI.TrackDialog(androidApp.CurrentMainActivity, track, channel).Show();
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (HttpRequestException)
            {
                // ignore
            }
        }

        #endregion
    }
}
