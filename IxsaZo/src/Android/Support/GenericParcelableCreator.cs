/*
 * Adapts a delegate into an Android parcelable creator: CreateFromParcel passes the parcel
 * straight to the supplied function, and NewArray allocates an array of T.
 */
using System;
using Android.Runtime;
using Java.Lang;

namespace IxsaZo.Android.Support
{
    /// <summary>
    /// Handler for parcelable types in Java (via Xamarin)
    /// </summary>
    /// <typeparam name="T">Thetype to create</typeparam>
    public sealed class GenericParcelableCreator<T> : Java.Lang.Object, global::Android.OS.IParcelableCreator where T : Java.Lang.Object, new()
    {
        private readonly Func<global::Android.OS.Parcel, T> createFunc;

        public GenericParcelableCreator(Func<global::Android.OS.Parcel, T> createFromParcelFunc)
        {
            this.createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(global::Android.OS.Parcel source)
        {
            return createFunc(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            // The array has size slots, each starting as null.
            return new T[size];
        }
    }
}
