// Stand-in for the Facebook SDK's Xamarin bindings (Xamarin.Facebook, Xamarin.Facebook.Login,
// Xamarin.Facebook.AppEvents): nobody logs in. The login starts the SDK's own activity for a
// result, which is outside the app, and its result reaches the registered callback.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Xamarin.Facebook
{
    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public class CallbackManagerFactory : Java.Lang.Object
    {
        public static ICallbackManager Create() => new PlainCallbackManager();

        internal sealed class PlainCallbackManager : Java.Lang.Object, ICallbackManager
        {
            internal IFacebookCallback LoginCallback;

            public bool OnActivityResult(int requestCode, int resultCode, Intent data)
            {
                if (requestCode != Login.LoginManager.LoginRequestCode || LoginCallback == null) return false;
                if (resultCode == (int)Result.Canceled) LoginCallback.OnCancel();
                else LoginCallback.OnError(new FacebookException());
                return true;
            }
        }
    }

    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Java.Lang.Exception
    {
    }

    public sealed class AccessToken : Java.Lang.Object
    {
        public string Token => null;
        public string UserId => null;
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        public Xamarin.Facebook.AccessToken AccessToken => null;
    }

    public class LoginManager : Java.Lang.Object
    {
        // The login activity's request code; the app hands every result but its Google sign-in's to
        // the callback manager.
        internal const int LoginRequestCode = 1000;

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(Xamarin.Facebook.ICallbackManager callbackManager, Xamarin.Facebook.IFacebookCallback callback) =>
            ((Xamarin.Facebook.CallbackManagerFactory.PlainCallbackManager)callbackManager).LoginCallback = callback;

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions) =>
            activity.StartActivityForResult(new Intent().SetClassName(activity.PackageName, "com.facebook.FacebookActivity"), LoginRequestCode);
    }
}

// Imported by the app's billing code, which uses no type from it; a namespace with no type is not
// written to the assembly, so it holds one internal placeholder.
namespace Xamarin.Facebook.AppEvents
{
    internal static class __NamespacePlaceholder
    {
    }
}
