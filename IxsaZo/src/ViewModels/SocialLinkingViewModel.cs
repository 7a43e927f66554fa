/*
 * Links a social-network identity to an existing account. The caller sets Identity, and the user's
 * Email and Password are copied onto it right before it is sent to the sign-in-or-link API call.
 * When the server reports the result as authenticated, its session becomes the application's
 * session. Failures are turned into a user-facing ErrorMessage, and the method returns null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    public class SocialLinkingViewModel : INotifyPropertyChanged, IDisposable
    {
        private string password;
        private string errorMessage;
        private string email;
        /// <summary>
        /// Must be set before LinkSocialAccount, which writes the credentials into this object and
        /// sends it.
        /// </summary>
        private SocialIdentity identity;
        private readonly Logger logger = LogManager.GetLogger("SocialLinkingViewModel");

        public SocialLinkingViewModel([NotNull] IxsaZoApplication app)
        {
            App = app;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public String Email
        {
            get { return email; }
            set
            {
                if (string.Equals(value, email)) return;
                email = value;
                OnPropertyChanged();
            }
        }

        public SocialIdentity Identity
        {
            get { return identity; }
            set
            {
                if (Equals(value, identity)) return;
                identity = value;
                OnPropertyChanged();
            }
        }

        [CanBeNull]
        public String Password
        {
            get { return password; }
            set
            {
                if (string.Equals(value, password)) return;
                password = value;
                OnPropertyChanged();
            }
        }

        [CanBeNull]
        public String ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (string.Equals(value, errorMessage)) return;
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        IxsaZoApplication App { get; set; }

        public async Task<MemberSession> LinkSocialAccount(CancellationToken token)
        {
            try
            {
                // The credentials are written onto the identity object itself, so the caller's
                // instance still holds them after the call.
                identity.Email = Email;
                identity.Password = Password;
                var result = await DefaultRetryPolicy.ExecuteAsync(() => App.Api.SigninOrLinkSocialIdentity(identity, token));
                // Only an authenticated result replaces the application's session; otherwise the
                // existing session is left alone.
                if (result.IsAuthenticated)
                {
                    App.MemberSession = result.MemberSession;
                }
                logger.Info("Linked {0} to member #{1}", identity.IdentityProvider, result.MemberSession.Member.Id);
                return result.MemberSession;
            }
            catch (ErrorsException ex)
            {
                logger.ErrorException("Error authenticating. " + ex.Errors, ex);
                // A username or password error key means the credentials did not match, so the
                // message suggests the user may have signed up through a different social network.
                // Any other server error is shown with the exception text appended.
                if (ex.Errors.Keys.Contains("username") || ex.Errors.Keys.Contains("password"))
                {
                    ErrorMessage = "Invalid Password. If you think you signed up using a different social network, you may want to go back and try that instead.";
                }
                else
                {
                    ErrorMessage = "Couldn't log in: " + ex;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error authenticating", ex);
                // Any other exception is reported as a connectivity problem.
                ErrorMessage = "Couldn't connect to the server. Check your internet connection and try again.";
            }
            return null;
        }

        public void Dispose()
        {
            
        }

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([NotNull] [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
