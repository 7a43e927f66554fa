// Stand-in for Google Play services' Auth and App Indexing Xamarin bindings (Android.Gms.Auth,
// Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn, Android.Gms.AppIndexing): no account signs in;
// builders return themselves; indexing calls complete at once.
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;

namespace Android.Gms.Auth
{
    public class GooglePlayServicesAvailabilityException : Java.Lang.Exception
    {
    }
}

namespace Android.Gms.Auth.Api
{
    public sealed class Auth : Java.Lang.Object
    {
        public static global::Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API { get; } = new global::Android.Gms.Common.Apis.Api();
        public static IGoogleSignInApi GoogleSignInApi { get; } = new PlainSignInApi();

        private sealed class PlainSignInApi : Java.Lang.Object, IGoogleSignInApi
        {
            public Intent GetSignInIntent(GoogleApiClient client) => new Intent();
            public GoogleSignInResult GetSignInResultFromIntent(Intent data) => null;
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi : IJavaObject
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    public class GoogleSignInResult : Java.Lang.Object, IResult
    {
        public bool IsSuccess => false;
        public GoogleSignInAccount SignInAccount => null;
        public Statuses Status => null;
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string Id => null;
        public string IdToken => null;
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public sealed class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions googleSignInOptions) { }
            public Builder RequestIdToken(string serverClientId) => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }
}

namespace Android.Gms.AppIndexing
{
    public sealed class AppIndex : Java.Lang.Object
    {
        public static Api APP_INDEX_API { get; } = new Api();
        public static IAppIndexApi AppIndexApi { get; } = new PlainAppIndexApi();

        private sealed class PlainAppIndexApi : Java.Lang.Object, IAppIndexApi
        {
            public Task<Statuses> StartAsync(GoogleApiClient apiClient, Action action) => Task.FromResult<Statuses>(null);
            public Task<Statuses> EndAsync(GoogleApiClient apiClient, Action action) => Task.FromResult<Statuses>(null);
        }
    }

    public interface IAppIndexApi : IJavaObject
    {
        Task<Statuses> StartAsync(GoogleApiClient apiClient, Action action);
        Task<Statuses> EndAsync(GoogleApiClient apiClient, Action action);
    }

    public class Thing : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetName(string name) => this;
            public Builder SetDescription(string description) => this;
            public Builder SetUrl(Android.Net.Uri url) => this;
            public Thing Build() => new Thing();
        }
    }

    public class Action : Thing
    {
        public new class Builder : Java.Lang.Object
        {
            public Builder(string actionType) { }
            public Builder SetObject(Thing thing) => this;
            public Builder SetActionStatus(string actionStatusType) => this;
            public Action Build() => new Action();
        }
    }
}
