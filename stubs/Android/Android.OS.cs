// Stand-in for Mono.Android's Android.OS namespace, plain bodies.
using System;
using Android.Runtime;

namespace Android.OS
{
    public interface IBinder : IJavaObject
    {
    }

    public interface IInterface : IJavaObject
    {
        IBinder AsBinder();
    }

    public class Bundle : Java.Lang.Object
    {
    }
}
