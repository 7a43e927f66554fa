// Stand-in for the Android Support library v4 (Android.Support.V4.App), plain bodies.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Context Context { get; set; }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
