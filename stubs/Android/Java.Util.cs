// Stand-in for Mono.Android's Java.Util namespaces (Java.Util, Java.Util.Concurrent, Java.Util.Concurrent.Atomic), plain bodies.
using System;
using Android.Runtime;

namespace Java.Util.Concurrent
{
    public class ConcurrentHashMap : Java.Lang.Object
    {
    }
}
