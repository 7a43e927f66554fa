// Stand-in for Firebase's Xamarin bindings (Firebase, Firebase.Analytics, Firebase.Auth): no app is
// registered, analytics go nowhere, nobody signs in (SignInWithCredentialAsync gives no user).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public const string DefaultAppName = "[DEFAULT]";

        public string Name => DefaultAppName;

        /// <summary>
        /// Always empty here, even after InitializeApp, unlike Firebase, which lists the
        /// initialized apps.
        /// </summary>
        public static IList<FirebaseApp> GetApps(Context context) => new List<FirebaseApp>();
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options) => new FirebaseApp();
    }

    public sealed class FirebaseOptions : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetApplicationId(string applicationId) => this;
            public Builder SetApiKey(string apiKey) => this;
            public Builder SetDatabaseUrl(string databaseUrl) => this;
            public Builder SetGcmSenderId(string gcmSenderId) => this;
            public FirebaseOptions Build() => new FirebaseOptions();
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();
        public void SetAnalyticsCollectionEnabled(bool enabled) { }
    }
}

namespace Firebase.Auth
{
    public abstract class AuthCredential : Java.Lang.Object
    {
        public abstract string Provider { get; }
    }

    public class GoogleAuthProvider : Java.Lang.Object
    {
        /// <summary>
        /// Gives null instead of a credential, unlike Firebase's provider.
        /// </summary>
        public static AuthCredential GetCredential(string idToken, string accessToken) => null;
    }

    public class FacebookAuthProvider : Java.Lang.Object
    {
        public static AuthCredential GetCredential(string accessToken) => null;
    }

    public interface IAuthResult : IJavaObject
    {
        FirebaseUser User { get; }
    }

    public sealed class GetTokenResult : Java.Lang.Object
    {
        public string Token => null;
    }

    public abstract class FirebaseUser : Java.Lang.Object
    {
        public abstract string Uid { get; }
        public abstract string Email { get; }
        public abstract string DisplayName { get; }
        public Task<GetTokenResult> GetIdTokenAsync(bool forceRefresh) => Task.FromResult<GetTokenResult>(null);
    }

    public class FirebaseAuth : Java.Lang.Object
    {
        public static FirebaseAuth Instance { get; } = new FirebaseAuth();

        /// <summary>
        /// Always null, and AuthState is never raised, unlike Firebase Auth, which reports the
        /// signed-in user.
        /// </summary>
        public FirebaseUser CurrentUser => null;

        public event EventHandler<AuthStateEventArgs> AuthState;

        public Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential) => Task.FromResult<IAuthResult>(null);

        public class AuthStateEventArgs : EventArgs
        {
            public AuthStateEventArgs(FirebaseAuth auth) { Auth = auth; }
            public FirebaseAuth Auth { get; }
        }
    }
}
