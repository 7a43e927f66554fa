/*
 * Defines the app's navigation routes. It holds path constants, absolute URIs built on the
 * configured base address, and builders that format ids and query parameters into such URIs.
 * HandleRoute works in the other direction: it reads a path's first segment and dispatches it to
 * the matching IRouteHandler method, and any segment with no match goes to the default handler.
 * Every path used to build a URI starts with a slash, so resolving it against AppBaseUri replaces
 * any path the base address has and keeps only its scheme, host and port.
 */
using System;
using System.Collections.Generic;
using IxsaZo.Playback;
using IxsaZo.Api;
using IxsaZo.Support;
using IxsaZo.Logging;

namespace IxsaZo
{
    public static class Route
    {
        #region Routes

        public const string SupportPath = "/support";

        // Account
        public const string PremiumPath = "/premium";
        public const string PremiumPlansPath = "/premium/plans";
        public const string PremiumTrialPath = "/premium/trial";
        /// <summary>
        /// The static Uri fields are built once, during type initialization, from
        /// Config.Instance.AppBaseUri. Config.Instance must therefore be ready the first time Route
        /// is touched, and a later change to the base address does not reach these fields.
        /// Constants are compile-time values, so fields that use constants declared further down,
        /// such as ActivateTrialPath or LikedTracksPath, still get their text.
        /// </summary>
        public static readonly Uri Premium = new Uri(Config.Instance.AppBaseUri, PremiumPath);
        public static readonly Uri PremiumPlans = new Uri(Config.Instance.AppBaseUri, PremiumPlansPath);
        public static readonly Uri ActivateTrial = new Uri(Config.Instance.AppBaseUri, ActivateTrialPath);
        public const string PremiumReturnAfterPurchasePath = "/premium/return";
        public static readonly Uri PremiumReturnAfterPurchase = new Uri(Config.Instance.AppBaseUri, PremiumReturnAfterPurchasePath);
        public static readonly Uri Support = new Uri(Config.Instance.AppBaseUri, SupportPath);

        public const string AccountPath = "/account";
        public static readonly Uri Account = new Uri(Config.Instance.AppBaseUri, AccountPath);

        public static readonly Uri Search = new Uri(Config.Instance.AppBaseUri, SearchPath);

        public const string AccountStreamSetsPath = "/account/streamsets";
        public static readonly Uri AccountStreamSets = new Uri(Config.Instance.AppBaseUri, AccountStreamSetsPath);

        // Stations
        public const string ChannelsPath = "/channels";
        /// <summary>
        /// The query string is part of this constant. HandleRoute still files the path under
        /// /channels, because segment matching stops at '?'.
        /// </summary>
        public const string FavoriteChannelsPath = "/channels?filterKey=favorites";
        public static readonly Uri Channels = new Uri(Config.Instance.AppBaseUri, ChannelsPath);

        // Play
        public const string PlayPath = "/play";

        // Shows
        public const string ShowsPath = "/shows";
        public const string CalendarPath = "/calendar";
        public const string ScheduledShowsPath = "/calendar?filterKey=scheduled";

        // Playlists
        public const string PlaylistsFollowedTabPath = "/playlists/followed";
        public static readonly Uri FollowedPlaylists = new Uri(Config.Instance.AppBaseUri, PlaylistsFollowedTabPath);

        // Curators
        public const string CuratorsPath = "/curators";

        // Search
        public const string SearchPath = "/search";

        public const string EventsPath = "/events";
        public static readonly Uri Events = new Uri(Config.Instance.AppBaseUri, EventsPath);

        public const string TracksPath = "/tracks";

        public const string RootPath = "/";
        public static readonly Uri Root = new Uri(Config.Instance.AppBaseUri, RootPath);

        public const string StylePath = "/style";

        public const string ActivateTrialPath = "/activate-trial";
        public const string BuyInAppPurchasePath = "/iap-buy";

        // Member
        public const string MemberPath = "/member";
        public static readonly Uri LikedTracks = new Uri(Config.Instance.AppBaseUri, LikedTracksPath);
        public const string ResetPasswordPath = "/member/reset_password/";
        public const string ForgotPasswordPath = "/member/forgot";
        public const string FromSocialQueryParam = "fromsocial";
        public static readonly Uri ForgotPassword = new Uri(Config.Instance.AppBaseUri, ForgotPasswordPath);
        public const string ManageSubscriptionPath = "/member/subscription";

        // My
        public const string MyPath = "/my";
        public const string FollowedShowsPath = "/my/shows";
        public static readonly Uri FollowedShows = new Uri(Config.Instance.AppBaseUri, FollowedShowsPath);
        public const string LikedTracksPath = "/my/likes";
        public static readonly Uri PrivacySettings = new Uri(Config.Instance.AppBaseUri, PrivacySettingsPath);
        public const string PrivacySettingsPath = "/privacy_settings";

        // Playlists
        public const string PlaylistsPath = "/playlists";

        // Curator
        public const string CuratorPath = "/curator";

        public const string FollowedPlaylistsPath = "/playlists/followed";
        public const string NewPlaylistsPath = "/playlists/new";
        public const string PopularPlaylistsPath = "/playlists/popular";

        // Playlists: Query params
        public const string TagQueryParam = "tag"; 

        #endregion Routes

        #region URI creation

        public static Uri Channel(long channelId)
        {
            // Example: channelId 42 gives /channels/42.
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}", ChannelsPath, channelId));
        }

        public static Uri ChannelSearch(long channelId)
        {
            // The search and channel paths are joined with no separator because each already
            // starts with a slash. Example: channelId 5 gives /search/channels/5.
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}{1}/{2}", SearchPath, ChannelsPath, channelId));
        }

        public static Uri ShowSearch(long showId)
        {
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}{1}/{2}", SearchPath, ShowsPath, showId));
        }

        /// <summary>
        /// listContext is written as its enum member name and popToRoot as True or False. An empty
        /// style is treated like a null one and left out. Example: channel 42, style x and
        /// popToRoot false give /channels/42?context= followed by the member name, then
        /// &amp;style=x&amp;popToRoot=False.
        /// </summary>
        public static Uri Channel(long channelId, AudioPlayer.ChannelListContext listContext,
            string style = null, bool popToRoot = true)
        {
            if(string.IsNullOrEmpty(style))
            {
                return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?context={2}&popToRoot={3}", ChannelsPath,
                    channelId, listContext, popToRoot));
            }
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?context={2}&style={3}&popToRoot={4}",
                    ChannelsPath, channelId, listContext, style, popToRoot));

        }

        public static Uri Playlists(string tab = null, string tag = null)
        {
            var extraParams = string.Empty;
            // The '?' is added once if either argument is given, and '&' only when both are, so
            // every combination forms one query string. An empty string counts as given and
            // produces a key with no value.
            if (tab != null || tag != null)
            {
                extraParams += "?";
            }
            if (tab != null)
            {
                extraParams += "tab=" + Uri.EscapeDataString(tab);
            }
            if (tag != null)
            {
                extraParams += (tab != null) ? "&" : string.Empty;
                extraParams += "tag=" + Uri.EscapeDataString(tag);
            }
            // Example: tab new and tag lo fi give /playlists?tab=new&tag=lo%20fi. No arguments
            // give plain /playlists.
            return new Uri(Config.Instance.AppBaseUri, PlaylistsPath + extraParams);
        }

        public static Uri Playlist(long playlistId)
        {
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}", PlaylistsPath,
                playlistId));
        }

        public static Uri Curator(string curatorSlug)
        {
            return new Uri(Config.Instance.AppBaseUri, CuratorPath + "/" + curatorSlug);
        }

        public static Uri PlayChannel(long channelId)
        {
            // Example: channel 42 gives /channels/42?play=true.
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?play=true", ChannelsPath, channelId));
        }

        /// <summary>
        /// Optional parts are appended only when set. bannerUrl is escaped, and a showId of 0 means
        /// no show. Example: track 7, no banner and show 3 give /tracks/7?play=true&amp;show=3.
        /// </summary>
        public static Uri PlayTrack(long trackId, string bannerUrl = null, long showId = 0L)
        {
            return new Uri(Config.Instance.AppBaseUri,
                string.Format("{0}/{1}?play=true{2}{3}", TracksPath, trackId,
                    (bannerUrl != null) ? "&banner=" + Uri.EscapeDataString(bannerUrl) : string.Empty,
                    (showId != 0L) ? string.Format("&show={0}", showId) : string.Empty));
        }

        /// <summary>
        /// Handles context and style the same way as the Channel overload with a context, but puts
        /// play=true first and has no popToRoot.
        /// </summary>
        public static Uri PlayChannel(long channelId, AudioPlayer.ChannelListContext listContext,
            string style = null)
        {
            if (string.IsNullOrEmpty(style))
            {
                return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?play=true&context={2}", ChannelsPath,
                    channelId, listContext));
            }
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?play=true&context={2}&style={3}",
                    ChannelsPath, channelId, listContext, style));
        }

        public static Uri PlayPlaylist(long playlistId)
        {
            // Here play is a bare key with no value, unlike the play=true used for channels and
            // tracks.
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}?play", PlaylistsPath,
                playlistId));
        }

        public static Uri Event(long eventId)
        {
            return new Uri(Config.Instance.AppBaseUri, string.Format("{0}/{1}", EventsPath, eventId));
        }

        public static Uri Show(string slug)
        {
            return new Uri(Config.Instance.AppBaseUri, ShowsPath + "/" + slug);
        }

        public static Uri SupportWithSubject(string subject)
        {
            // A null subject becomes an empty subjectLine value; the parameter is not dropped.
            return new Uri(Config.Instance.AppBaseUri, SupportPath + "?subjectLine=" + Uri.EscapeDataString(subject ?? string.Empty));
        }

        public static Uri SupportWithSubjectAndExtra(string subject, string extra)
        {
            // Both values are escaped and nulls become empty strings, so both keys are always
            // present in the query.
            return new Uri(Config.Instance.AppBaseUri, SupportPath + "?subjectLine=" + Uri.EscapeDataString(subject ?? string.Empty) + "&extra=" + Uri.EscapeDataString(extra ?? string.Empty));
        }

        public static Uri SpecificStreamset(IxsaZoApplication.NetworkType type)
        {
            // The network type's enum member name becomes the last path segment.
            return new Uri(Config.Instance.AppBaseUri,
                string.Format("{0}/{1}", AccountStreamSetsPath, type));
        }

        public static Uri SpecificStyle(string name, string key)
        {
            return new Uri(Config.Instance.AppBaseUri, "/style?name=" + name + "&key=" + key);
        }

        public static Uri FavoriteChannels()
        {
            return new Uri(Config.Instance.AppBaseUri, FavoriteChannelsPath);
        }

        public static Uri Calendar()
        {
            return new Uri(Config.Instance.AppBaseUri, CalendarPath);
        }

        public static Uri ScheduledShows()
        {
            return new Uri(Config.Instance.AppBaseUri, ScheduledShowsPath);
        }

        public static Uri SetPasswordForSocial(string network)
        {
            // Example: network x gives /member/forgot?fromsocial=x.
            return new Uri(Config.Instance.AppBaseUri, ForgotPasswordPath + "?" + FromSocialQueryParam + "=" + network);
        }

        #endregion

        /// <summary>
        /// Returns true without calling the handler when the path is empty. Otherwise it returns
        /// whatever the chosen handler method returns. path must not be null, because its Length is
        /// read first. queryParams is passed through unchanged and may be null.
        /// </summary>
        public static bool HandleRoute(IRouteHandler handler, string path, Dictionary<string, string> queryParams = null)
        {
            if(path.Length == 0)
            {
                return true;
            }

            // Searching from index 1 skips the leading slash, so the segment ends at the next '/'
            // or '?'. Example: /channels/42?play=true stops at index 9, giving /channels. A lone /
            // finds no separator, so the whole string is used and it matches RootPath.
            var firstSegmentEnd = path.IndexOfAny(new[] { '/', '?' }, 1);
            // A result of -1 means no separator, so the whole path is used. Because the search
            // starts at 1, a hit is never 0, and > 0 means a separator was found.
            var firstSegmentLength = (firstSegmentEnd > 0) ? firstSegmentEnd : path.Length;
            var firstSegment = path.Substring(0, firstSegmentLength);

            // Matching is exact and case-sensitive, so /Channels, or a path without a leading
            // slash, falls through to DefaultPathHandle.
            switch (firstSegment)
            {
                case SupportPath:
                    // Each handler receives the full path, so sub-routes such as /premium/plans or
                    // /member/forgot are told apart by the handler and not here.
                    return handler.SupportPathHandle(path, queryParams);
                case PremiumPath:
                    return handler.PremiumPathHandle(path, queryParams);
                case AccountPath:
                    return handler.AccountPathHandle(path, queryParams);
                case ChannelsPath:
                    return handler.ChannelsPathHandle(path, queryParams);
                case PlayPath:
                    return handler.PlayPathHandle(path, queryParams);
                case ShowsPath:
                    return handler.ShowsPathHandle(path, queryParams);
                case CalendarPath:
                    return handler.CalendarPathHandle(path, queryParams);
                case PlaylistsPath:
                    return handler.PlaylistsPathHandle(path, queryParams);
                case CuratorsPath:
                    return handler.CuratorPathHandle(path, queryParams);
                case SearchPath:
                    return handler.SearchPathHandle(path, queryParams);
                case EventsPath:
                    return handler.EventsPathHandle(path, queryParams);
                case TracksPath:
                    return handler.TracksPathHandle(path, queryParams);
                case RootPath:
                    return handler.RootPathHandle(path, queryParams);
                case StylePath:
                    return handler.StylePathHandle(path, queryParams);
                case ActivateTrialPath:
                    return handler.ActivateTrialHandle(path, queryParams);
                case BuyInAppPurchasePath:
                    return handler.BuyInAppPurchasePathHandle(path, queryParams);
                case MemberPath:
                    return handler.MemberPathHandle(path, queryParams);
                case MyPath:
                    return handler.MyPathHandle(path, queryParams);
                // /privacy_settings is its own top-level segment, so it is dispatched here and not
                // under /my.
                case PrivacySettingsPath:
                    return handler.PrivacySettingsPathHandle(path, queryParams);
                // Both /curators and /curator go to CuratorPathHandle.
                case CuratorPath:
                    return handler.CuratorPathHandle(path, queryParams);
                default:
                    return handler.DefaultPathHandle(path, queryParams);
            }
        }
    }
}
