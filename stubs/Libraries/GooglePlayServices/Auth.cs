// Stand-in for Google Play services' Auth and App Indexing Xamarin bindings (Android.Gms.Auth,
// Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn, Android.Gms.AppIndexing): no account signs in (a
// sign-in's result is one that did not succeed);
// builders return themselves; indexing calls complete at once, and the action started last and not
// ended is kept (AppIndex.StartedAction) with its type, status and object's name and URL.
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
            /// <summary>
            /// The returned intent is empty and targets no activity, unlike Play services, whose
            /// intent opens the sign-in screen.
            /// </summary>
            public Intent GetSignInIntent(GoogleApiClient client) => new Intent();
            /// <summary>
            /// The intent is ignored, and the result always reports no success, no account and a
            /// null status, unlike Play services, which reads the sign-in outcome from the intent.
            /// </summary>
            public GoogleSignInResult GetSignInResultFromIntent(Intent data) => new GoogleSignInResult();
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

        /// <summary>
        /// The action started last and not ended since (host side).
        /// </summary>
        public static Action StartedAction { get; private set; }

        private sealed class PlainAppIndexApi : Java.Lang.Object, IAppIndexApi
        {
            public Task<Statuses> StartAsync(GoogleApiClient apiClient, Action action)
            {
                StartedAction = action;
                // Both indexing calls complete at once with a null status instead of the status
                // Play services reports.
                return Task.FromResult<Statuses>(null);
            }

            public Task<Statuses> EndAsync(GoogleApiClient apiClient, Action action)
            {
                if (StartedAction == action) StartedAction = null;
                return Task.FromResult<Statuses>(null);
            }
        }
    }

    public interface IAppIndexApi : IJavaObject
    {
        Task<Statuses> StartAsync(GoogleApiClient apiClient, Action action);
        Task<Statuses> EndAsync(GoogleApiClient apiClient, Action action);
    }

    public class Thing : Java.Lang.Object
    {
        public string Name { get; private set; }
        public Android.Net.Uri Url { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Thing thing = new Thing();
            public Builder SetName(string name) { thing.Name = name; return this; }
            /// <summary>
            /// The description is dropped, so a built Thing keeps only its name and URL.
            /// </summary>
            public Builder SetDescription(string description) => this;
            public Builder SetUrl(Android.Net.Uri url) { thing.Url = url; return this; }
            public Thing Build() => thing;
        }
    }

    public class Action : Thing
    {
        public string Type { get; private set; }
        public string ActionStatus { get; private set; }
        public Thing Object { get; private set; }

        public new class Builder : Java.Lang.Object
        {
            private readonly Action action = new Action();
            public Builder(string actionType) { action.Type = actionType; }
            public Builder SetObject(Thing thing) { action.Object = thing; return this; }
            public Builder SetActionStatus(string actionStatusType) { action.ActionStatus = actionStatusType; return this; }
            public Action Build() => action;
        }
    }
}
