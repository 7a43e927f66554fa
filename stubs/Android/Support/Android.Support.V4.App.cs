// Stand-in for the Android Support library v4 (Android.Support.V4.App), plain bodies.
using Android.Content;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public virtual Context Context { get; set; }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }
    }
}
