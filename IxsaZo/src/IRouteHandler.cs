/*
 * Twenty route handlers that share one signature: a path string and a string-to-string parameter
 * map, each returning a bool. Their names pair each handler with one area, such as support,
 * premium, channels or search, with RootPathHandle and DefaultPathHandle alongside.
 */
using System.Collections.Generic;

namespace IxsaZo
{
    public interface IRouteHandler
    {
        bool SupportPathHandle(string path, Dictionary<string, string> parameters);
        bool PremiumPathHandle(string path, Dictionary<string, string> parameters);
        bool AccountPathHandle(string path, Dictionary<string, string> parameters);
        bool ChannelsPathHandle(string path, Dictionary<string, string> parameters);
        bool PlayPathHandle(string path, Dictionary<string, string> parameters);
        bool ShowsPathHandle(string path, Dictionary<string, string> parameters);
        bool CalendarPathHandle(string path, Dictionary<string, string> parameters);
        bool PlaylistsPathHandle(string path, Dictionary<string, string> parameters);
        bool MyPathHandle(string path, Dictionary<string, string> parameters);
        bool CuratorPathHandle(string path, Dictionary<string, string> parameters);
        bool SearchPathHandle(string path, Dictionary<string, string> parameters);
        bool EventsPathHandle(string path, Dictionary<string, string> parameters);
        bool TracksPathHandle(string path, Dictionary<string, string> parameters);
        bool RootPathHandle(string path, Dictionary<string, string> parameters);
        bool StylePathHandle(string path, Dictionary<string, string> parameters);
        /// <summary>
        /// Named without Path, yet it takes the same path and parameters as the rest.
        /// </summary>
        bool ActivateTrialHandle(string path, Dictionary<string, string> parameters);
        bool BuyInAppPurchasePathHandle(string path, Dictionary<string, string> parameters);
        bool MemberPathHandle(string path, Dictionary<string, string> parameters);
        /// <summary>
        /// Has the same bool-returning signature as the specific handlers, so one delegate type
        /// fits all twenty.
        /// </summary>
        bool DefaultPathHandle(string path, Dictionary<string, string> parameters);
        /// <summary>
        /// Privacy settings handler, listed after DefaultPathHandle but otherwise alike.
        /// </summary>
        bool PrivacySettingsPathHandle(string path, Dictionary<string, string> parameters);
    }
}
