/*
 * Lets a user set a new password using a reset token given at construction, and submits both
 * through the application's API. ResetPassword returns true on success. On failure it logs, fills
 * ErrorMessage with text for the user and returns false, so callers read ErrorMessage after a
 * false result. ErrorMessage can be changed only from inside the class, by ResetPassword or
 * ResetErrorMessage. EnsureLoggedOut ends any current member session, both on the server and in
 * the app.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.ViewModels {
    public class ResetPasswordViewModel : INotifyPropertyChanged, IDisposable {
        #pragma warning disable CS0169
        [NotNull] private readonly Logger logger = LogManager.GetLogger("ResetPasswordViewModel");
        #pragma warning restore CS0169

        [NotNull]
        private IxsaZoApplication App { get; }

        /// <summary>
        /// Sent unchanged with the new password; it is not checked here, so a bad or expired token
        /// only shows up in the API's answer.
        /// </summary>
        private readonly String resetToken;

        [CanBeNull]
        private String password;
        [CanBeNull]
        private String errorMessage;
        
        public ResetPasswordViewModel([NotNull] IxsaZoApplication app, String resetToken) {
            App = app;
            this.resetToken = resetToken;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
        public String Password {
            get => password;
            set {
                if (value == password) return;
                password = value;
                OnPropertyChanged();
            }
        }

        [CanBeNull]
        public String ErrorMessage {
            get => errorMessage;
            private set {
                if (value == errorMessage) return;
                errorMessage = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Validation errors that name the password field produce a message built from the server's
        /// text, and other validation errors get a short generic text. A 404 is shown as an
        /// outdated reset link. Any other failure gets the connectivity message, including
        /// cancellation through token, which the last catch takes.
        /// </summary>
        [NotNull]
        public async Task<Boolean> ResetPassword(CancellationToken token) {
            try {
                await App.Api.ResetPassword(resetToken, Password, token);
                return true;
            } catch (IxsaZoAPI.ErrorsException e) {
                logger.ErrorException("Error resetting password" + e.Errors, e);
                if (e.Errors.Keys.Contains("password")) {
                    // Example: a first password error of "is too short" becomes "Password is too
                    // short."; text already ending in a period gets no second one.
                    var errorMessage = "Password " + e.Errors.FirstValueForKey("password");
                    if (!errorMessage.EndsWith(".", StringComparison.InvariantCulture)) errorMessage += ".";
                    ErrorMessage = errorMessage;
                } else {
                    ErrorMessage = "Couldn't reset password.";
                }
            } catch (IxsaZoAPI.HttpRequestExceptionWithResponse e) {
                logger.ErrorException("Error resetting password", e);
                if (e.HttpExceptionStatusCode == HttpStatusCode.NotFound) {
                    ErrorMessage = ErrorMessage = "Your reset link is out of date, please request a new one.";
                } else {
                    ErrorMessage = ErrorMessage = "Couldn't reset password. Check your internet connection and try again.";
                }
            } catch (Exception e) {
                logger.ErrorException("Error resetting password", e);
                ErrorMessage = "Couldn't reset password. Check your internet connection and try again.";
            }
            return false;
        }
        
        /// <summary>
        /// Does nothing when no session exists. The server-side delete cannot be cancelled, and its
        /// failure is only logged. MemberSession is cleared either way, so the user is signed out
        /// locally even when the server call fails.
        /// </summary>
        public async Task EnsureLoggedOut() {
            if (App.MemberSession != null) {
                try {
                    await App.Api.DeleteMemberSession(App.MemberSession.Key, App.MemberSession.Member.ApiKey, CancellationToken.None);
                } catch (Exception e) {
                    logger.ErrorException("Logout failed because of an exception", e);
                }

                App.MemberSession = null;
            }			
        }

        public void Dispose() {
        }
        
        /// <summary>
        /// Clears a shown error; this notifies only if ErrorMessage held text before.
        /// </summary>
        public void ResetErrorMessage() {
            ErrorMessage = null;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([NotNull, CallerMemberName] String propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
