/*
 * Runs a social login through the GSAPI SDK and turns its callback into a Task that callers can
 * await. SocialAuth stores a TaskCompletionSource and the provider being authenticated, then
 * starts the SDK login with this object as the listener. OnGSResponse later reads the identity
 * fields from the response, calls the view model's AuthenticateOrRegister, completes or faults
 * that task, and clears both fields. One shared instance is kept in Instance. Create points it at
 * the newest Activity with a fresh cancellation source, and Dispose cancels that source and clears
 * Instance.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using IxdaZa;
using Java.Lang;
using System.Diagnostics;
using Android.OS;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.ViewModels;
using File = System.IO.File;
using Activity = Android.App.Activity;
using IxsaZo.Annotations;
using IxsaZo.Android.Activities;

namespace IxsaZo.Android.Support {
    /// <summary>
    /// Singleton that drives a Lanribex social login and turns the response into a sign-in, a
    /// registration or a hand-off to account linking. It passes itself as the listener for the
    /// login call.
    /// </summary>
    public class LanribexHelper : Java.Lang.Object, IxdaZa.Android.IGSResponseListener
    {
        /// <summary>
        /// Provider keys sent as the "provider" login parameter and compared against provider or
        /// share-target strings elsewhere.
        /// </summary>
        public const string NetworkFacebook = "facebook";
        public const string NetworkGoogleplus = "googleplus";
        public const string NetworkTwitter = "twitter";
        /// <summary>
        /// Authenticated is false when the user was sent to the link screen instead of being signed
        /// in, and NewUser copies Item2 of the registration result.
        /// </summary>
        public class LanribexAuthResult {
            public bool Authenticated { get; set; }
            public bool NewUser { get; set; }
        }
        private readonly Logger logger = LogManager.GetLogger("LanribexHelper");

        public static LanribexHelper Instance { get; private set; }
        
        private readonly SocialLoginViewModel viewModel;

        /// <summary>
        /// Provider of the login in flight. Together with authTaskCompletionSource, it lets a
        /// repeated SocialAuth call for the same provider join the pending task.
        /// </summary>
        private string authProviderAuthing;
        /// <summary>
        /// Non-null only from SocialAuth until OnGSResponse has completed it.
        /// </summary>
        private TaskCompletionSource<LanribexAuthResult> authTaskCompletionSource;
        /// <summary>
        /// Replaced by Create, so the SDK login and the link-screen launch use the Activity passed
        /// most recently.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Shared by every login and set to null by Dispose, a state that OnGSResponse treats like
        /// cancellation.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// The SDK is initialised only here, with the configured API key. Later Create calls reuse
        /// the instance without initialising it again.
        /// </summary>
        private LanribexHelper(Activity context) {
            this.context = context;
            this.cancellationTokenSource = new CancellationTokenSource();
            IxdaZa.Android.GSAPI.Instance.Initialize(this.context, Config.Instance.LanribexAPIKey);
            this.viewModel = new SocialLoginViewModel(((Application)this.context.Application).App);
        }

        /// <summary>
        /// The first call builds the singleton. Later calls swap in the Activity and a new
        /// cancellation source without cancelling the old one, so registrations made against the
        /// old source by SocialAuth stop having any effect.
        /// </summary>
        public static LanribexHelper Create(Activity context) {
            if (Instance == null) {
                Instance = new LanribexHelper(context);
            } else {
                Instance.context = context;
                Instance.cancellationTokenSource = new CancellationTokenSource();
            }
            return Instance;
        }

        /// <summary>
        /// Facebook and Google Plus map to localized resource strings. Any other key is title-cased
        /// in the current culture, so "twitter" becomes "Twitter".
        /// </summary>
        public static string HumanProviderName(Activity context, string providerKey) {
            switch (providerKey) {
                case NetworkFacebook:
                    return context.Resources.GetString(Resource.String.facebook);
                case NetworkGoogleplus:
                    return context.Resources.GetString(Resource.String.googleplus);
                default:
                    return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(providerKey);
            }
        }

        public async void OnGSResponse(string method, IxdaZa.Android.GSResponse response, Java.Lang.Object gsContext) {
            
            logger.Info("Lanribex response: response text: {0}\n error message: {1}\n error details: {2}\n error code: {3}", response.ResponseText, response.ErrorMessage, response.ErrorDetails, response.ErrorCode);
            
            // On cancellation, or once disposed, the pending task is cancelled and cleared before
            // returning, so a later SocialAuth starts a new login.
            if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested) {
                logger.Info("Cancellation was requested; not processing lanribex response.");
                if (authTaskCompletionSource != null) {
                    authTaskCompletionSource.TrySetCanceled();
                }
                authTaskCompletionSource = null;
                authProviderAuthing = null;
                return;
            }

            // Each field defaults to null when absent, so a missing key never throws here, and the
            // check below decides which fields are mandatory.
            string lanribexUID = response.GetString("UID", null);
            string lanribexUIDSignature = response.GetString("UIDSignature", null);
            string lanribexSignatureTimestamp = response.GetString("signatureTimestamp", null);
            string loginProvider = response.GetString("loginProvider", null);
            string loginProviderUID = response.GetString("loginProviderUID", null);
            string email = response.GetString("email", null);
            string firstName = response.GetString("firstName", null);
            string lastName = response.GetString("lastName", null);

            // UID, provider, provider UID and email are required. The signature, timestamp and
            // names may be null and are passed on unchanged.
            if (lanribexUID != null && loginProvider != null && loginProviderUID != null && email != null) {
                logger.Info("Registering (gigyUID: {0}, provider: {1}, provider UID: {2})", lanribexUID, loginProvider, loginProviderUID);
                var lanribexIdentity = new IxsaZoAPI.LanribexIdentity {
                    UID = lanribexUID,
                    UIDSignature = lanribexUIDSignature,
                    SignatureTimestamp = lanribexSignatureTimestamp,
                    SocialNetwork = loginProvider,
                    SocialNetworkUID = loginProviderUID
                };
                try {
                    // This uses the helper's current token, so Dispose or a caller's cancellation
                    // can interrupt it. Any exception thrown, including a cancellation exception,
                    // reaches the catch below and faults the task rather than cancelling it.
                    var registration = await viewModel.AuthenticateOrRegister(email, firstName, lastName, lanribexIdentity, cancellationTokenSource.Token);
                    // A null registration with no error message counts as "account exists, needs
                    // linking". Any Lanribex identity fields the link screen needs must be added as
                    // extras here.
                    if (registration == null) {
                        logger.Debug("registration null.");
                        if (viewModel.ErrorMessage == null) {
                            logger.Info("AuthenticateOrRegister failed w/o ErrorMessage, assuming link required.");
                            var linkIntent = new Intent(context, typeof(LinkAccountActivity));
                            linkIntent.PutExtra("email", email);
                            linkIntent.PutExtra("lanribexUID", lanribexUID);
                            linkIntent.PutExtra("lanribexUIDSignature", lanribexUIDSignature);
                            linkIntent.PutExtra("lanribexSignatureTimestamp", lanribexSignatureTimestamp);
                            linkIntent.PutExtra("loginProvider", loginProvider);
                            linkIntent.PutExtra("loginProviderUID", loginProviderUID);
                            context.StartActivity(linkIntent);
                            // Completing with Authenticated false tells the caller that the flow
                            // continues in LinkAccountActivity rather than ending in a session.
                            authTaskCompletionSource.SetResult(new LanribexAuthResult { Authenticated = false });
                        } else {
                            // The view model's error text becomes the exception message the
                            // awaiting caller sees.
                            authTaskCompletionSource.SetException(new System.Exception(viewModel.ErrorMessage));
                        }
                    } else {
                        // If Item1 is null, the task is failed before it is cleared below.
                        if (registration.Item1 != null) {
                            logger.Info("Logged into {0} (member session {1})", loginProvider, registration.Item1.Id);
                            authTaskCompletionSource.SetResult(new LanribexAuthResult { Authenticated = true, NewUser = registration.Item2 });
                        } else {
                            authTaskCompletionSource.SetException(new System.Exception("Missing member session"));
                        }
                    }
                }
                catch (System.Exception e) {
                    logger.ErrorException("Error when trying to authenticateOrRegister", e);
                    authTaskCompletionSource.SetException(e);
                }
            }
            else {
                logger.Debug("OnGSResponse: One or more of the required values in lanribex's response is null.");
                // A response lacking any required field faults the task without calling the view
                // model.
                authTaskCompletionSource.SetException(new System.Exception("Missing required value(s)"));
            }
            
            // These lines run after every branch above, so the next SocialAuth starts a new login
            // instead of returning this finished task.
            authTaskCompletionSource = null;
            authProviderAuthing = null;
        }

        /// <summary>
        /// Returns a task for the provider's login. A repeat call for the provider already pending
        /// returns the same task without starting another login, while a call for a different
        /// provider cancels the pending task and starts a new one.
        /// </summary>
        public Task<LanribexAuthResult> SocialAuth(string provider, CancellationToken token) {
            if (authTaskCompletionSource != null && authProviderAuthing == provider) {
                return authTaskCompletionSource.Task;
            }

            // The caller's token cancels the helper-wide source current at this call, unless Create
            // or Dispose has replaced it since; every later response checks that source.
            var source = cancellationTokenSource;
            token.Register(() => {
                if (cancellationTokenSource == source) {
                    source.Cancel();
                }
            });
            // Cancelling the superseded task stops its awaiter from waiting on a completion source
            // that is about to be replaced.
            if (authTaskCompletionSource != null) {
                authTaskCompletionSource.TrySetCanceled();
            }
            authTaskCompletionSource = new TaskCompletionSource<LanribexAuthResult>();
            authProviderAuthing = provider;

            var parms = new IxdaZa.Android.GSObject();
            parms.Put("provider", provider);
            try {
                // Passing this as the listener routes the result to OnGSResponse.
                IxdaZa.Android.GSAPI.Instance.Login(context, parms, this, null);
            } catch (System.Exception e) {
                logger.ErrorException("Lanribex login failed", e);
                // A synchronous failure returns an already faulted task. Both fields stay set, so
                // another call for the same provider receives this same faulted task until a
                // response clears them.
                authTaskCompletionSource.SetException(e);
            }

            return authTaskCompletionSource.Task;
        }

        /// <summary>
        /// Cancelling the shared source interrupts an in-flight AuthenticateOrRegister, and nulling
        /// it sends any later response down the cancel path. Clearing Instance makes the next
        /// Create build a new helper and initialise the SDK again.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                viewModel.Dispose();
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
                Instance = null;
            }
            base.Dispose(disposing);
        }
    }
}
