// Stand-in for Visual Studio App Center (Microsoft.AppCenter, .Analytics, .Crashes): nothing is sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Ignores its arguments and starts no service, so nothing is sent.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) { }
        public static void SetUserId(string userId) { }
        public static void SetCustomProperties(CustomProperties customProperties) { }
    }

    public class CustomProperties
    {
        public CustomProperties Set(string key, string value) => this;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) { }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
