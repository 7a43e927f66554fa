// Stand-in for Mono.Android's Android.Views.InputMethods namespace, plain bodies: there is no keyboard.
using System;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        public static InputMethodManager FromContext(Android.Content.Context context) => (InputMethodManager)context.GetSystemService(Android.Content.Context.InputMethodService);
        /// <summary>
        /// No keyboard is shown or hidden; both calls return false.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
        public bool ShowSoftInput(View view, ShowFlags flags) => false;
    }
}
