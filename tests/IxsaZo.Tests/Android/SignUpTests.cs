using System;
using Android.Content;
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

        [Fact]
        public void SignUpOffersGoogleAndFacebookBesideEmail()
        {
            var app = service.Host.Application;
            app.StartActivity(new Intent(app, typeof(SignupMethodsActivity)));
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(200));
            var signUp = service.Host.Top<SignupMethodsActivity>();
            try
            {
                foreach (var button in new[] { Resource.Id.googleButton, Resource.Id.facebookButton, Resource.Id.signInWithEmailButton })
                    Assert.NotNull(signUp.FindViewById<Button>(button).Text);
            }
            finally
            {
                signUp.Finish();
            }
        }
    }
}
