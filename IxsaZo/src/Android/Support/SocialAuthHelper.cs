/*
 * Signs a user in with Google or Facebook from an AuthMethodsActivity, turns the provider token
 * into a Firebase credential, and then authenticates or registers with the app backend through
 * SocialLoginViewModel. SocialAuth is the entry point. It starts a provider flow whose result
 * arrives later, through OnActivityResult for Google or the Facebook callback methods, and each
 * path completes a TaskCompletionSource that SocialAuth awaits. One shared instance lives in
 * Instance: Create reuses it with the new activity and a fresh cancellation source, and Dispose
 * clears it. The hosting activity must forward its activity results to OnActivityResult, or
 * neither flow can finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Firebase.Auth;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace IxsaZo.Android.Support
{
	/// <summary>
	/// One object serves as both the Google connection-failure listener and the Facebook login
	/// callback, so both providers report back to the same pending tasks.
	/// </summary>
	public class SocialAuthHelper : Java.Lang.Object, GoogleApiClient.IOnConnectionFailedListener, IFacebookCallback
	{
		/// <summary>
		/// IsAvailable accepts a Play Services version only if its major number is at least this
		/// value. For example, a version name of "10.2.98" yields 10 and is rejected.
		/// </summary>
		private const int MinGooglePlayServicesVersion = 11;
		/// <summary>
		/// OnActivityResult handles only this request code as a Google result and forwards every
		/// other code to the Facebook callback manager.
		/// </summary>
		private const int GoogleSignInRequestCode = 9001;

		public static SocialAuthHelper Instance { get; private set; }

		[CanBeNull]
		public static SocialAuthHelper Create(AuthMethodsActivity context)
		{
			if (!IsAvailable(context))
				return null;

			if (Instance != null)
			{
				Instance.context = context;
				// A new source means a cancellation from an earlier flow no longer blocks Google
				// results. Registrations made by earlier SocialAuth calls become no-ops, because
				// their lambda compares against the current source.
				Instance.cancellationTokenSource = new CancellationTokenSource();
			}
			else
				Instance = new SocialAuthHelper(context);

			return Instance;
		}

		/// <summary>
		/// Returns true only when the Play Services check passes and the version meets the minimum.
		/// A missing package (NameNotFoundException) or an unparseable version name gives false.
		/// </summary>
		public static bool IsAvailable(Context context)
		{
			var applicationLogger = LogManager.GetLogger("SocialAuthHelper");

			try
			{
				if (!Util.IsGooglePlayServicesAvailable(context))
					return false;

				var googlePlayServicesInfo = context.PackageManager.GetPackageInfo("com.google.android.gms", 0);
				// Matches the first run of two to four dot-separated integers, which is the
				// component count Version.Parse accepts. For example, "12.8.74 (100400-...)"
				// yields "12.8.74", giving Major 12.
				var versionRegex = new Regex(@"((?:\d+(?:\.\d+){1,3}))");
				var result = versionRegex.Match(googlePlayServicesInfo.VersionName);
				if (result.Success)
				{
					var version = Version.Parse(result.Value);
					return version.Major >= MinGooglePlayServicesVersion;
				}

				applicationLogger.Warn("Invalid VersionName found for Google Play Services: \"{0}\"\nAssuming this means the gps version is not right, reporting social auth not available.", googlePlayServicesInfo.VersionName);
				return false;
			}
			catch (PackageManager.NameNotFoundException)
			{
			}

			return false;
		}

		private readonly Logger logger = LogManager.GetLogger("SocialAuthHelper");
		private readonly SocialLoginViewModel viewModel;
		private TaskCompletionSource<GoogleSignInResult> googleSigninTaskCompletionSource;
		private TaskCompletionSource<LoginResult> facebookLoginTaskCompletionSource;
		private CancellationTokenSource cancellationTokenSource;

		// firebase and google sign-in apis
		private FirebaseAuth firebaseAuth;
		private GoogleApiClient googleApiClient;
		private ICallbackManager facebookCallbackManager;

		private AuthMethodsActivity context;

		private SocialAuthHelper(AuthMethodsActivity context)
		{
			this.context = context;
			cancellationTokenSource = new CancellationTokenSource();

			// Requesting an ID token makes the Google result carry the IdToken that SocialAuth
			// later passes to GoogleAuthProvider.
			var googleSignInOptions = new GoogleSignInOptions
				.Builder(GoogleSignInOptions.DefaultSignIn)
				.RequestIdToken(context.GetString(Resource.String.request_id_token))
				.RequestEmail()
				.Build();

			// EnableAutoManage ties the client to the activity's lifecycle and reports
			// unresolvable connection failures to OnConnectionFailed on this object.
			googleApiClient = new GoogleApiClient.Builder(context)
				.EnableAutoManage(context, this)
				.AddApi(Auth.GOOGLE_SIGN_IN_API, googleSignInOptions)
				.Build();

			facebookCallbackManager = CallbackManagerFactory.Create();
			// Facebook results reach the callback methods below only after OnActivityResult
			// forwards them to this callback manager.
			LoginManager.Instance.RegisterCallback(facebookCallbackManager, this);

			firebaseAuth = FirebaseAuth.Instance;
			// Dispose removes this subscription.
			firebaseAuth.AuthState += FirebaseAuthOnAuthStateChanged;
			viewModel = new SocialLoginViewModel(((Application)(object)context.Application).App);
		}

		public void OnConnectionFailed(ConnectionResult connectionResult)
		{
			logger.Debug("onConnectionFailed:" + connectionResult);
			Toast
				.MakeText(context, "An unresolvable error has occurred and Google APIs (including Sign-In) will not be available.", ToastLength.Short)
				.Show();
		}

		public void OnCancel()
		{
			// The null-conditional ignores callbacks when no login is pending, and TrySet ignores
			// any that arrive after the task has completed.
			facebookLoginTaskCompletionSource?.TrySetCanceled();
		}

		public void OnError(FacebookException facebookException)
		{
			facebookLoginTaskCompletionSource?.TrySetException(facebookException);
		}

		public void OnSuccess(Java.Lang.Object loginResultObject)
		{
			// A result that is not a LoginResult completes the task with null, which SocialAuth
			// treats as a failed login.
			facebookLoginTaskCompletionSource?.TrySetResult(loginResultObject as LoginResult);
		}

		public async Task<SocialLoginViewModel.SocialAuthResult> SocialAuth(AuthMethod authMethod, CancellationToken token)
		{
			// External cancellation flows into the shared source current at this call, unless
			// Create or Dispose has replaced it since; OnActivityResult checks that source before
			// it accepts a Google result.
			var source = cancellationTokenSource;
			token.Register(() =>
			{
				if (cancellationTokenSource == source)
				{
					source.Cancel();
				}
			});

			// Stays null for any method other than GooglePlus or Facebook, which leads to the
			// exception below.
			AuthCredential credential = null;
			if (authMethod == AuthMethod.GooglePlus)
			{
				// If the sign-in task is cancelled, awaiting it throws to the caller instead of
				// returning a result.
				var signInResult = await StartGoogleAuth(token);
				if (!signInResult.IsSuccess)
				{
					logger.Info("Google SignIn failed.");
					return new SocialLoginViewModel.SocialAuthResult { Authenticated = false };
				}

				logger.Debug("GoogleSignIn success, proceeding to firebase auth...");

				// Google Sign In was successful, authenticate with Firebase
				var googleSignInAccount = signInResult.SignInAccount;
				logger.Debug("firebaseAuthWithGoogleId:" + googleSignInAccount.Id);
				credential = GoogleAuthProvider.GetCredential(googleSignInAccount.IdToken, null);
			}
			else if (authMethod == AuthMethod.Facebook)
			{
				var result = await StartFacebookAuth(token);
				// A null result or a missing access token counts as a failed login, and no
				// Firebase sign-in is attempted.
				if (result?.AccessToken == null)
				{
					logger.Info("Facebook Login failed.");
					return new SocialLoginViewModel.SocialAuthResult { Authenticated = false };
				}

				logger.Debug("Facebook Login success, proceeding to firebase auth...");

				// Facebook Login was successful, authenticate with Firebase
				var accessToken = result.AccessToken;
				logger.Debug("firebaseAuthWithFacebookId:" + accessToken?.UserId);
				credential = FacebookAuthProvider.GetCredential(accessToken?.Token);
			}

			if (credential == null)
				throw new Exception("Invalid social auth provider.");

			var firebaseAuthResult = await firebaseAuth.SignInWithCredentialAsync(credential);
			// The credential's provider id is sent to the backend as the identity provider.
			return await AuthenticateWithBackend(credential.Provider, firebaseAuthResult.User);
		}

		public void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, Intent data)
		{
			logger.Debug($"OnActivityResult:requestCode[{requestCode}], resultCode[{resultCode}]");

			if (requestCode == GoogleSignInRequestCode)
			{
				// Once the shared source is cancelled (through SocialAuth's token or Dispose), the
				// returned intent is discarded and the pending Google task is cancelled.
				if (cancellationTokenSource?.IsCancellationRequested ?? false)
				{
					logger.Info("Cancellation was requested; not processing google response.");
					googleSigninTaskCompletionSource?.TrySetCanceled();
					googleSigninTaskCompletionSource = null;
					return;
				}
				try
				{
					var result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
					googleSigninTaskCompletionSource?.SetResult(result);
				}
				catch (Exception ex)
				{
					googleSigninTaskCompletionSource?.SetException(ex);
				}
				// Clearing the field after every Google result makes the next StartGoogleAuth
				// create a new task.
				googleSigninTaskCompletionSource = null;
			}
			else
			{
				// The Facebook callback manager takes the result code as an int, so the enum is
				// converted here.
				facebookCallbackManager.OnActivityResult(requestCode, Convert.ToInt32(resultCode), data);
			}
		}

		protected Task<GoogleSignInResult> StartGoogleAuth(CancellationToken cancellationToken)
		{
			// While a sign-in is pending, callers share its task and no second sign-in screen is
			// launched.
			if (googleSigninTaskCompletionSource != null && !googleSigninTaskCompletionSource.Task.IsCompleted)
				return googleSigninTaskCompletionSource.Task;

			googleSigninTaskCompletionSource = new TaskCompletionSource<GoogleSignInResult>();

			// An already-cancelled token yields a cancelled task without opening any UI.
			if (cancellationToken.IsCancellationRequested)
				googleSigninTaskCompletionSource.SetCanceled();
			else
			{
				var signInIntent = Auth.GoogleSignInApi.GetSignInIntent(googleApiClient);
				context.StartActivityForResult(signInIntent, GoogleSignInRequestCode);
			}

			return googleSigninTaskCompletionSource.Task;
		}

		protected Task<LoginResult> StartFacebookAuth(CancellationToken cancellationToken)
		{
			// Like StartGoogleAuth, this reuses a pending task and returns a cancelled task when
			// the token is already cancelled.
			if (facebookLoginTaskCompletionSource != null && !facebookLoginTaskCompletionSource.Task.IsCompleted)
				return facebookLoginTaskCompletionSource.Task;

			facebookLoginTaskCompletionSource = new TaskCompletionSource<LoginResult>();

			if (cancellationToken.IsCancellationRequested)
				facebookLoginTaskCompletionSource.SetCanceled();
			else
				LoginManager.Instance.LogInWithReadPermissions(context, new List<string>
				{
					"email",
					"public_profile"
				});

			return facebookLoginTaskCompletionSource.Task;
		}

		/// <summary>
		/// Only logs sign-in state changes. Its token fetch does not affect any result returned to
		/// callers.
		/// </summary>
		protected async void FirebaseAuthOnAuthStateChanged(object sender, FirebaseAuth.AuthStateEventArgs e)
		{
			var user = e.Auth.CurrentUser;
			if (user != null)
			{
				logger.Debug("onAuthStateChanged:signed_in:" + user.Uid);
				// User is signed in
				var tokenResult = await user.GetIdTokenAsync(false);
				logger.Debug("Firebase Token obtained: " + (tokenResult?.Token != null));
			}
			else
				logger.Debug("onAuthStateChanged:signed_out");
		}

		protected async Task<SocialLoginViewModel.SocialAuthResult> AuthenticateWithBackend(string provider, FirebaseUser firebaseUser)
		{
			// Passing false asks for the ID token without forcing a refresh. That token becomes
			// the UserToken sent to the backend.
			var tokenResult = await firebaseUser.GetIdTokenAsync(false);
			var socialIdentity = new IxsaZoAPI.SocialIdentity
			{
				Email = firebaseUser.Email,
				UserToken = tokenResult.Token,
				IdentityProvider = provider,
				DisplayName = firebaseUser.DisplayName
			};

			// If email is missing, request from user
			if (string.IsNullOrEmpty(socialIdentity.Email))
			{
				try
				{
					// The provider may supply no email, so the user is asked for one. If the
					// dialog is cancelled or gets an invalid entry, the method returns
					// EmailMissing instead of contacting the backend.
					socialIdentity.Email = await AskForMissingEmail();
				}
				catch (OperationCanceledException)
				{
					return new SocialLoginViewModel.SocialAuthResult { EmailMissing = true };
				}
			}

			// Uses the shared cancellation source, so cancelling SocialAuth or disposing the
			// helper also reaches the backend call.
			var result = await viewModel.AuthenticateOrRegister(socialIdentity, cancellationTokenSource?.Token ?? CancellationToken.None);

			// Any error message set on the view model turns into an exception, even when a result
			// came back.
			if (viewModel.ErrorMessage != null || result == null)
				throw new Exception(viewModel?.ErrorMessage ?? "Unknown registration error.");

			// When linking is required, LinkAccountActivity receives the full identity as extras,
			// and the result is still returned to the caller.
			if (result.RequiresAccountLink)
			{
				logger.Info("AuthenticateOrRegister failed with link required.");
				var nextIntent = new Intent(context, typeof(LinkAccountActivity));
				nextIntent.PutExtra("email", socialIdentity.Email);
				nextIntent.PutExtra("userToken", socialIdentity.UserToken);
				nextIntent.PutExtra("identityProvider", socialIdentity.IdentityProvider);
				nextIntent.PutExtra("displayName", socialIdentity.DisplayName);
				context.StartActivity(nextIntent);
			}

			return result;
		}

		/// <summary>
		/// The returned task completes with the entered text if it passes IsValidEmail. An empty or
		/// invalid entry shows a toast and cancels the task rather than asking again.
		/// </summary>
		protected Task<string> AskForMissingEmail()
		{
			var tcs = new TaskCompletionSource<string>();

			var builder = new AlertDialog.Builder(context);

			var userInput = new EditText(context)
			{
				InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationEmailAddress
			};

			var cancelledDelegate = new OnDialogCancelledOrDismissed(() => tcs.TrySetCanceled());

			builder.SetTitle("Please provide an email address");
			builder.SetView(userInput);

			// Set up the buttons
			builder.SetPositiveButton("Ok", (obj, args) =>
			{
				if (!string.IsNullOrEmpty(userInput.Text) && userInput.Text.IsValidEmail())
				{
					userInput.CloseKeyboard();
					tcs.TrySetResult(userInput.Text);
				}
				else
				{
					Toast.MakeText(context, "Please enter a valid email address.", ToastLength.Long).Show();
					tcs.TrySetCanceled();
				}
			});

			builder.SetNegativeButton("Cancel", (obj, args) =>
			{
				userInput.CloseKeyboard();
				tcs.TrySetCanceled();
			});

			// Only the cancel listener is registered, so a back press or a tap outside cancels the
			// task. TrySetCanceled does nothing if a button has already completed it.
			builder.SetOnCancelListener(cancelledDelegate);

			builder.Show();
			return tcs.Task;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (firebaseAuth != null)
					firebaseAuth.AuthState -= FirebaseAuthOnAuthStateChanged;
				viewModel?.Dispose();
				// The source is cancelled before disposal so that pending backend calls stop.
				// Setting it to null makes OnActivityResult's null-conditional check skip the
				// cancellation test.
				cancellationTokenSource?.Cancel();
				cancellationTokenSource?.Dispose();
				cancellationTokenSource = null;
				// Clearing Instance makes the next Create build a fresh helper instead of reusing
				// this disposed one.
				Instance = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Adapts Android dialog listener interfaces to a plain Action. Cancel and dismiss both
		/// invoke the same delegate.
		/// </summary>
		private class OnDialogCancelledOrDismissed :
			Java.Lang.Object,
			IDialogInterfaceOnCancelListener,
			IDialogInterfaceOnDismissListener
		{
			private readonly Action onCancelledDelegate;

			public OnDialogCancelledOrDismissed(Action onCancelledDelegate)
			{
				this.onCancelledDelegate = onCancelledDelegate;
			}
			public void OnCancel(IDialogInterface dialog)
			{
				onCancelledDelegate();
			}

			public void OnDismiss(IDialogInterface dialog)
			{
				onCancelledDelegate();
			}
		}
	}
}
