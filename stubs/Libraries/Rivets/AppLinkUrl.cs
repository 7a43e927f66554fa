// Stand-in for Rivets (Xamarin's App Links library): AppLinkUrl holds the link it was given, its target
// as a Uri and the target's query parameters.
using System;
using System.Collections.Generic;

namespace Rivets
{
    public class AppLinkUrl
    {
        public AppLinkUrl(string url, string targetUrl)
        {
            Url = new Uri(url);
            TargetUrl = new Uri(targetUrl);
            TargetQueryParameters = new Dictionary<string, string>();
            foreach (var pair in TargetUrl.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                TargetQueryParameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        public Uri Url { get; }
        public Uri TargetUrl { get; }
        public IDictionary<string, string> TargetQueryParameters { get; }
    }
}
