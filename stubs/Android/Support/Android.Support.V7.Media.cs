// Stand-in for the Android Support mediarouter library (Android.Support.V7.Media), plain bodies: no
// media route is ever available; builders return themselves.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V7.Media
{
    public sealed class MediaRouter : Java.Lang.Object
    {
        public const int CallbackFlagRequestDiscovery = 4;
        public const int UnselectReasonDisconnected = 1;

        /// <summary>
        /// A new router comes back on every call, where Android's MediaRouter.getInstance returns
        /// one shared router.
        /// </summary>
        public static MediaRouter GetInstance(Context context) => new MediaRouter();

        public System.Collections.Generic.IList<RouteInfo> Routes { get; } = new System.Collections.Generic.List<RouteInfo>();

        public void AddCallback(MediaRouteSelector selector, Callback callback, int flags) { }
        public void RemoveCallback(Callback callback) { }
        /// <summary>
        /// Always false here, and Routes stays empty, unlike the real router, which reports the
        /// routes its providers find.
        /// </summary>
        public bool IsRouteAvailable(MediaRouteSelector selector, int flags) => false;
        public void SelectRoute(RouteInfo route) { }
        public void Unselect(int reason) { }
        public void SetMediaSessionCompat(Android.Support.V4.Media.Session.MediaSessionCompat mediaSession) { }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnProviderAdded(MediaRouter router, ProviderInfo provider) { }
            public virtual void OnProviderRemoved(MediaRouter router, ProviderInfo provider) { }
            public virtual void OnRouteAdded(MediaRouter router, RouteInfo route) { }
            public virtual void OnRouteRemoved(MediaRouter router, RouteInfo route) { }
            public virtual void OnRouteSelected(MediaRouter router, RouteInfo route) { }
            public virtual void OnRouteUnselected(MediaRouter router, RouteInfo route) { }
        }

        public class RouteInfo : Java.Lang.Object
        {
            public Bundle Extras => null;
            public string Id => null;
            public string Name => null;
        }

        public sealed class ProviderInfo : Java.Lang.Object
        {
        }
    }

    public sealed class MediaRouteSelector : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder AddControlCategory(string category) => this;
            public MediaRouteSelector Build() => new MediaRouteSelector();
        }
    }
}
