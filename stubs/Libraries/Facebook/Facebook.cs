// Stand-in for the Facebook SDK's Xamarin bindings (Xamarin.Facebook, Xamarin.Facebook.Login,
// Xamarin.Facebook.AppEvents): nobody logs in; the callback manager and login manager hold nothing.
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

        private sealed class PlainCallbackManager : Java.Lang.Object, ICallbackManager
        {
            public bool OnActivityResult(int requestCode, int resultCode, Intent data) => false;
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
        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(Xamarin.Facebook.ICallbackManager callbackManager, Xamarin.Facebook.IFacebookCallback callback) { }
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions) { }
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
