// Stand-in for Koush's UrlImageViewHelper (Koush): no image is fetched.
using Android.Widget;

namespace Koush
{
    public static class UrlImageViewHelper
    {
        public static void SetUrlDrawable(ImageView imageView, string url) { }
    }
}
