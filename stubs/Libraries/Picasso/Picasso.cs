// Stand-in for Square's Picasso Xamarin binding (Square.Picasso): no image is fetched; Get() gives no
// bitmap and Into() leaves the target as it is. Request builders return themselves.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        private static readonly Picasso instance = new Picasso();

        public static Picasso With(Context context) => instance;

        public RequestCreator Load(string path) => new RequestCreator();

        public sealed class LoadedFrom : Java.Lang.Object
        {
            public string Name() => null;
        }
    }

    public class RequestCreator : Java.Lang.Object
    {
        public RequestCreator NoFade() => this;
        public RequestCreator Placeholder(int placeholderResId) => this;
        public Bitmap Get() => null;
        public void Into(ImageView target) { }
        public void Into(ITarget target) { }
    }

    public interface ITarget : IJavaObject
    {
        void OnBitmapFailed(Drawable errorDrawable);
        void OnBitmapLoaded(Bitmap bitmap, Picasso.LoadedFrom from);
        void OnPrepareLoad(Drawable placeHolderDrawable);
    }

    public interface ITransformation : IJavaObject
    {
        string Key { get; }
        Bitmap Transform(Bitmap source);
    }
}
