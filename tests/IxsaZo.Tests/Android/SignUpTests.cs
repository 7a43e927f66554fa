using System;
using System.Linq;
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
        private readonly ServiceFixture service;

        public SignUpTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// A Google sign-in, the terms accepted, that the user leaves with back comes back
        /// cancelled: the screen is ready for another try, with no error.
        /// </summary>
        [Fact]
        public void SignUpOffersGoogleAndFacebookBesideEmailAndACancelledGoogleSignInLeavesItReady()
        {
            var crashes = Looper.MainLooper.UncaughtExceptions.Count;
            var app = service.Host.Application;
            app.StartActivity(new Intent(app, typeof(SignupMethodsActivity)));
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            var signUp = service.Host.Top<SignupMethodsActivity>();
            try
            {
                foreach (var button in new[] { Resource.Id.googleButton, Resource.Id.facebookButton, Resource.Id.signInWithEmailButton })
                    Assert.NotNull(signUp.FindViewById<Button>(button).Text);

                Looper.MainLooper.Invoke(() =>
                {
                    signUp.FindViewById<CheckBox>(Resource.Id.signup_checkbox).PerformClick();
                    signUp.FindViewById<Button>(Resource.Id.googleButton).PerformClick();
                });
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));

                Assert.Equal(ViewStates.Gone, signUp.FindViewById<ProgressBar>(Resource.Id.googleButtonProgressBar).Visibility);
                Assert.Equal(ViewStates.Gone, signUp.FindViewById<TextView>(Resource.Id.ErrorMessageLabel).Visibility);
                Assert.True(signUp.IsResumed);
            }
            finally
            {
                Looper.MainLooper.Invoke(signUp.Finish);
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            }
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }
    }
}
