/*
 * Drives the account view models against the shared test service: sign-up, email sign-in, logout,
 * password reset, social sign-in with account linking, and session restore when the app starts
 * again. Every test works on the one IxsaZoApplication the fixture holds, so each successful
 * sign-in replaces App.MemberSession for whatever runs next. Emails built from fresh Guids keep
 * sign-ups from colliding with accounts left behind by earlier tests.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxsaZo.Tests.Jobs
{
    /// <summary>
    /// xUnit gives every class in this collection the same ServiceFixture instance and does not run
    /// them in parallel, which the shared App.MemberSession relies on.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class AccountJobsTests
    {
        private readonly ServiceFixture service;

        public AccountJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        [Fact]
        public async Task SignUpCreatesTheAccountAndSignsInButATakenEmailShowsTheFieldError()
        {
            var email = $"signup.{Guid.NewGuid():N}@example.com";
            var signup = new SignupViewModel(App) { Email = email, Password = "secret123" };

            var result = await signup.AuthenticateOrRegister(CancellationToken.None);

            // A fresh email is registered and signed in, and the second item of the result is
            // expected to be true.
            Assert.True(result.Item2);
            Assert.Equal(email, App.MemberSession.Member.Email);

            var again = new SignupViewModel(App) { Email = email, Password = "another123" };
            // The same email a second time yields a null result and an error under the email field
            // rather than an exception.
            Assert.Null(await again.AuthenticateOrRegister(CancellationToken.None));
            Assert.StartsWith("Email ", again.FieldErrors[SignupViewModel.EmailFieldName]);
        }

        [Fact]
        public async Task SignInWithEmailSetsTheSessionAndAWrongPasswordShowsTheFieldError()
        {
            // A wrong password for the seed account gives a null session and an entry under the
            // password field.
            var wrong = new LoginViewModel(App) { Email = ServiceFixture.SeedEmail, Password = "not-it" };
            Assert.Null(await wrong.Authenticate(CancellationToken.None));
            Assert.True(wrong.FieldErrors.ContainsKey(LoginViewModel.PasswordFieldName));

            var login = new LoginViewModel(App) { Email = ServiceFixture.SeedEmail, Password = ServiceFixture.SeedPassword };
            var session = await login.Authenticate(CancellationToken.None);

            Assert.Same(session, App.MemberSession);
            // Id 1 is expected for the seed account.
            Assert.Equal(1, App.MemberSession.Member.Id);
        }

        [Fact]
        public async Task LogOutEndsTheSessionOnTheServiceAndInTheApp()
        {
            var session = await service.SignInNewMember();

            // Logout is not awaited, so the next line polls until the app has dropped its session.
            new AccountViewModel(App).Logout();

            await ServiceFixture.Eventually(() => App.MemberSession == null);
            // The old key is then rejected by the service, which the API client raises as
            // HttpRequestExceptionWithResponse.
            await Assert.ThrowsAsync<IxsaZoAPI.HttpRequestExceptionWithResponse>(() =>
                App.Api.GetMemberSession(session.Key, CancellationToken.None));
        }

        [Fact]
        public async Task APasswordIsResetWithTheMailedTokenOnceAndOnlyOnce()
        {
            await service.SignInNewMember();
            var email = App.MemberSession.Member.Email;

            var unknown = new RequestResetPasswordViewModel(App) { Email = "nobody@example.com" };
            Assert.False(await unknown.RequestResetPassword(CancellationToken.None));
            Assert.Equal("There is no account with that email address.", unknown.ErrorMessage);

            Assert.True(await new RequestResetPasswordViewModel(App) { Email = email }.RequestResetPassword(CancellationToken.None));
            // The service's test route returns the mailed token as JSON; the email is escaped
            // because it holds characters such as '@' that do not belong unescaped in a path
            // segment.
            var token = (string)JObject.Parse(await service.Get("/test/reset_tokens/" + Uri.EscapeDataString(email)))["token"];

            // A password that fails validation is refused without spending the token, since the
            // next step uses the same token and succeeds.
            var tooShort = new ResetPasswordViewModel(App, token) { Password = "x" };
            Assert.False(await tooShort.ResetPassword(CancellationToken.None));
            Assert.StartsWith("Password ", tooShort.ErrorMessage);

            Assert.True(await new ResetPasswordViewModel(App, token) { Password = "changed123" }.ResetPassword(CancellationToken.None));
            Assert.NotNull(await App.Api.AuthenticateMemberSession(email, "changed123", CancellationToken.None));

            // After one successful reset the token is spent, so a third use fails with the
            // out-of-date message.
            var reused = new ResetPasswordViewModel(App, token) { Password = "again12345" };
            Assert.False(await reused.ResetPassword(CancellationToken.None));
            Assert.Equal("Your reset link is out of date, please request a new one.", reused.ErrorMessage);
        }

        [Fact]
        public async Task ASocialSignInCreatesAProfileOrAsksToLinkAnExistingAccountWithItsPassword()
        {
            // An identity with a new provider token and an unused email makes a new profile and
            // signs it in.
            var fresh = new IxsaZoAPI.SocialIdentity
            {
                IdentityProvider = "google", UserToken = Guid.NewGuid().ToString("N"),
                Email = $"social.{Guid.NewGuid():N}@example.com", DisplayName = "Sam Social"
            };
            var created = await new SocialLoginViewModel(App).AuthenticateOrRegister(fresh, CancellationToken.None);
            Assert.True(created.Authenticated);
            Assert.True(created.IsNewUser);
            Assert.Equal(fresh.Email, App.MemberSession.Member.Email);

            // This identity's email belongs to the seed account, so sign-in stops and asks for
            // that account to be linked instead of signing in.
            var existing = new IxsaZoAPI.SocialIdentity
            {
                IdentityProvider = "facebook", UserToken = Guid.NewGuid().ToString("N"), Email = ServiceFixture.SeedEmail
            };
            var link = await new SocialLoginViewModel(App).AuthenticateOrRegister(existing, CancellationToken.None);
            Assert.True(link.RequiresAccountLink);
            Assert.False(link.Authenticated);

            // Linking checks the account password; a wrong one gives a null session and an error
            // message.
            var wrong = new SocialLinkingViewModel(App) { Identity = existing, Email = ServiceFixture.SeedEmail, Password = "wrong-one" };
            Assert.Null(await wrong.LinkSocialAccount(CancellationToken.None));
            Assert.StartsWith("Invalid Password", wrong.ErrorMessage);

            var linking = new SocialLinkingViewModel(App) { Identity = existing, Email = ServiceFixture.SeedEmail, Password = ServiceFixture.SeedPassword };
            var session = await linking.LinkSocialAccount(CancellationToken.None);
            Assert.Equal(ServiceFixture.SeedEmail, session.Member.Email);
            Assert.Same(session, App.MemberSession);

            // Once linked, the identity alone signs in.
            existing.Password = null;
            Assert.True((await new SocialLoginViewModel(App).AuthenticateOrRegister(existing, CancellationToken.None)).Authenticated);
        }

        [Fact]
        public async Task TheSessionIsRestoredWhenTheAppStartsAgain()
        {
            // StartAgain returns what the app printed as it started again; the asserts search it
            // for the restored member and the screen it reached.
            var session = await service.SignInNewMember();

            var printed = await service.StartAgain();

            Assert.Contains($"Restored the session of member {session.Member.Id}", printed);
            Assert.Contains("host: the app is idle; on screen: MainActivity", printed);

            // A session the service has ended since sends the next start to the tour, not by way of the main screen.
            await App.Api.DeleteMemberSession(session.Key, session.Member.ApiKey, CancellationToken.None);
            printed = await service.StartAgain();
            Assert.Contains("host: the app is idle; on screen: TourFragmentActivity", printed);
            Assert.DoesNotContain("starting activity MainActivity", printed);
        }
    }
}
