/*
 * Drives the sign-up and log-in activities through the shared service host. Views are clicked on
 * the main looper, and the host then runs whatever activities each click started. The sign-up
 * screen must first show its three sign-in buttons with no spinner; the test then accepts the
 * terms and taps Google and Facebook, and each must come back ready. Next the log-in screen
 * repeats the Facebook round trip and logs in with the seeded account. TapAndComeBack and
 * NoSpinnerShown are the shared checks, and a main-looper exception count taken at the start
 * decides which crashes fail the test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using Xunit;

namespace IxsaZo.Tests.Android
{
    /// <summary>
    /// The sign-up screen as the host runs it, on a device with a current Google Play services.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class SignUpTests
    {
        /// <summary>
        /// Shared fixture from the collection: supplies the host, the app and the seeded account.
        /// </summary>
        private readonly ServiceFixture service;

        public SignUpTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// A Google or Facebook sign-in, the terms accepted, that the user leaves with back comes
        /// back cancelled: the sign-up and log-in screens are ready for another try, with no error,
        /// and the e-mail log-in then signs in.
        /// </summary>
        [Fact]
        public async Task SignUpOffersGoogleAndFacebookBesideEmailAndCancelledSocialSignInsLeaveTheScreensReady()
        {
            // Only exceptions added after this count fail the test at the end, so crashes recorded
            // before this test started are ignored.
            var crashes = Looper.MainLooper.UncaughtExceptions.Count;
            var app = service.Host.Application;
            app.StartActivity(new Intent(app, typeof(SignupMethodsActivity)));
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            var signUp = service.Host.Top<SignupMethodsActivity>();
            try
            {
                foreach (var button in new[] { Resource.Id.googleButton, Resource.Id.facebookButton, Resource.Id.signInWithEmailButton })
                    Assert.True(ServiceFixture.Shown(signUp.FindViewById<Button>(button)) && signUp.FindViewById<Button>(button).Text != null);
                // Before any tap, none of the three progress bars may be shown.
                NoSpinnerShown(signUp);

                // View calls run on the main looper, and the terms box is ticked before either
                // social tap.
                Looper.MainLooper.Invoke(() => signUp.FindViewById<CheckBox>(Resource.Id.signup_checkbox).PerformClick());
                TapAndComeBack(signUp, Resource.Id.googleButton, Resource.Id.googleButtonProgressBar);
                TapAndComeBack(signUp, Resource.Id.facebookButton, Resource.Id.facebookButtonProgressBar);
                Assert.Equal(ViewStates.Gone, signUp.FindViewById<TextView>(Resource.Id.ErrorMessageLabel).Visibility);
            }
            finally
            {
                // Finishing the sign-up screen in finally takes it off the top even after a failed
                // assertion, so Top<LoginActivity> below finds the log-in screen.
                Looper.MainLooper.Invoke(signUp.Finish);
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            }

            app.StartActivity(new Intent(app, typeof(LoginActivity)));
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            var login = service.Host.Top<LoginActivity>();
            NoSpinnerShown(login);
            // The log-in screen uses the same ids, but its e-mail sign-in button must not be
            // shown.
            Assert.False(ServiceFixture.Shown(login.FindViewById(Resource.Id.signInWithEmailButton)));
            TapAndComeBack(login, Resource.Id.facebookButton, Resource.Id.facebookButtonProgressBar);
            Looper.MainLooper.Invoke(() =>
            {
                login.FindViewById<EditText>(Resource.Id.loginEmail).Text = ServiceFixture.SeedEmail;
                login.FindViewById<EditText>(Resource.Id.loginPassword).Text = ServiceFixture.SeedPassword;
                login.FindViewById<Button>(Resource.Id.login).PerformClick();
            });
            // Login completes asynchronously, so the test waits until the screen is finishing
            // before checking that the session holds the seeded e-mail.
            await ServiceFixture.Eventually(() => login.IsFinishing);
            Assert.Equal(ServiceFixture.SeedEmail, service.App.MemberSession.Member.Email);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }

        /// <summary>
        /// Asserts that the Google, Facebook and e-mail progress bars on the given screen are all
        /// hidden.
        /// </summary>
        private static void NoSpinnerShown(global::Android.App.Activity screen) =>
            Assert.All(new[] { Resource.Id.googleButtonProgressBar, Resource.Id.facebookButtonProgressBar, Resource.Id.signInWithEmailProgressBar },
                spinner => Assert.False(ServiceFixture.Shown(screen.FindViewById(spinner))));

        /// <summary>
        /// Taps a social sign-in button; the user leaves its sign-in screen with back, and the
        /// button is ready again.
        /// </summary>
        private void TapAndComeBack(global::Android.App.Activity screen, int button, int progressBar)
        {
            // The host gets 200 ms to run the sign-in screen the tap started; afterwards the
            // spinner must be gone, the button back at full opacity (1) and the calling screen
            // resumed.
            Looper.MainLooper.Invoke(() => screen.FindViewById<Button>(button).PerformClick());
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            Assert.Equal(ViewStates.Gone, screen.FindViewById<ProgressBar>(progressBar).Visibility);
            Assert.Equal(1f, screen.FindViewById<Button>(button).Alpha);
            Assert.True(screen.IsResumed);
        }
    }
}
