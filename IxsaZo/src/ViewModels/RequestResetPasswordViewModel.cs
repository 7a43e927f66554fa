/*
 * Holds the email a user enters to ask for a password reset, and sends that request through the
 * application's API. Email and ErrorMessage raise change notifications only when their value
 * actually changes, so a bound view updates once per edit. RequestResetPassword returns true on
 * success. On failure it logs the exception, puts user-facing text in ErrorMessage and returns
 * false, so callers read ErrorMessage after a false result.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.ViewModels {
    public class RequestResetPasswordViewModel : INotifyPropertyChanged, IDisposable {
        #pragma warning disable CS0169
        [NotNull] private readonly Logger logger = LogManager.GetLogger("RequestResetPasswordViewModel");
        #pragma warning restore CS0169

        [CanBeNull] private String email;
        [CanBeNull] private String errorMessage;

        public RequestResetPasswordViewModel([NotNull] IxsaZoApplication app) {
            App = app;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
        public String Email {
            get => email;
            set {
                // Strings compare by value with ==, so assigning the same text again raises no
                // PropertyChanged.
                if (value == email) return;
                email = value;
                OnPropertyChanged();
            }
        }
        
        [CanBeNull]
        public String ErrorMessage {
            get => errorMessage;
            set {
                if (value == errorMessage) return;
                errorMessage = value;
                OnPropertyChanged();
            }
        }
        
        [NotNull] private IxsaZoApplication App { get; set; }
        
        /// <summary>
        /// A 404 from the API is reported as an unknown address. Any other HTTP status, and any
        /// other exception, gets the connectivity message; that includes cancellation through
        /// token, which the general catch also takes. ErrorMessage is left as it was on success.
        /// </summary>
        [NotNull]
        public async Task<Boolean> RequestResetPassword(CancellationToken token) {
            try {
                await App.Api.SendResetPassword(Email, token);
                return true;
            } catch (IxsaZoAPI.HttpRequestExceptionWithResponse e) {
                logger.ErrorException("Error resetting password", e);
                if (e.HttpExceptionStatusCode == HttpStatusCode.NotFound) {
                    ErrorMessage = "There is no account with that email address.";
                } else {
                    ErrorMessage = "Couldn't reset password. Check your internet connection and try again.";
                }
            } catch (Exception e) {
                logger.ErrorException("Error resetting password", e);
                ErrorMessage = "Couldn't reset password. Check your internet connection and try again.";
            }
            return false;
        }

        public void Dispose() {
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([NotNull, CallerMemberName] String propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
