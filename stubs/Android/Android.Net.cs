// Stand-in for Mono.Android's Android.Net namespace, plain bodies.
using System;
using Android.Runtime;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
    }
}
