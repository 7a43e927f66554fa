/*
 * Signs in or registers with a social identity supplied by the caller, and stores the returned
 * session on the application only when the server reports it as authenticated. The server result
 * is reduced to a SocialAuthResult whose flags let the caller choose the next step, such as
 * linking to an existing account. Failures set ErrorMessage and return null. Terms and privacy
 * handling comes from the base class, which also receives the application.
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
    public sealed class SocialLoginViewModel : TosAndPrivacyViewModel, INotifyPropertyChanged, IDisposable
    {
        private string errorMessage;
        private readonly Logger logger = LogManager.GetLogger("SocialLoginViewModel");

        public SocialLoginViewModel(IxsaZoApplication app)
            : base(app)
        {
            App = app;
        }

        public event PropertyChangedEventHandler PropertyChanged;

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

        public async Task<SocialAuthResult> AuthenticateOrRegister(SocialIdentity identity, CancellationToken token)
        {
            try
            {
                var result = await DefaultRetryPolicy.ExecuteAsync(() => App.Api.SigninOrLinkSocialIdentity(identity, token));
                if (result.IsAuthenticated)
                {
                    App.MemberSession = result.MemberSession;
                }
                // EmailMissing is not set here, so it stays false in the result this method
                // builds.
                return new SocialAuthResult
                {
                    Authenticated = result.IsAuthenticated,
                    RequiresAccountLink = result.RequiresAccountLink,
                    IsNewUser = result.IsNewUser
                };
            }
            catch (ErrorsException ex)
            {
                logger.ErrorException("Error authenticating. " + ex.Errors, ex);
                // Username or password error keys are shown as bad credentials; other server
                // errors include the exception text.
                if (ex.Errors.Keys.Contains("username") || ex.Errors.Keys.Contains("password"))
                {
                    ErrorMessage = "Invalid Email or Password";
                }
                else
                {
                    ErrorMessage = "Couldn't log in: " + ex;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error authenticating", ex);
                // Anything other than an ErrorsException is treated as a connection failure.
                ErrorMessage = "Couldn't connect to the server. Check your internet connection and try again.";
            }
            return null;
        }

        public void Dispose()
        {

        }

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds plain flags. A null return from AuthenticateOrRegister, not a false flag, is what
        /// signals an error.
        /// </summary>
        public class SocialAuthResult
        {
            public bool Authenticated { get; set; }
            public bool IsNewUser { get; set; }
            public bool RequiresAccountLink { get; set; }
            public bool EmailMissing { get; set; }
        }
    }
}
