/*
 * Holds the sign-in form and turns one sign-in attempt into either a new member session on the app
 * or error text for the screen. Authenticate first clears both error properties and checks for
 * blank fields locally, then calls the service through the interactive retry policy. A service
 * error is mapped onto field messages where it names a known field, and any other failure becomes
 * one general message. Cancellation is passed on to the caller rather than turned into a message.
 * Each property raises PropertyChanged only when its value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// Signing in with e-mail and password. A failure leaves either FieldErrors, by field name
    /// ("email", "password"), or ErrorMessage.
    /// </summary>
    public sealed class LoginViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Keys of FieldErrors; the service's own error keys are mapped onto these two.
        /// </summary>
        public const string EmailFieldName = "email";
        public const string PasswordFieldName = "password";

        /// <summary>
        /// The service names the e-mail field of a session "username".
        /// </summary>
        private const string UsernameFieldName = "username";

        private readonly Logger logger = LogManager.GetLogger(nameof(LoginViewModel));
        private readonly IxsaZoApplication app;

        private string email;
        private string password;
        private string errorMessage;
        private Dictionary<string, string> fieldErrors;

        public LoginViewModel([NotNull] IxsaZoApplication app)
        {
            this.app = app;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
        public string Email
        {
            get => email;
            set
            {
                if (value == email) return;
                email = value;
                OnPropertyChanged();
            }
        }

        [CanBeNull]
        public string Password
        {
            get => password;
            set
            {
                if (value == password) return;
                password = value;
                OnPropertyChanged();
            }
        }

        [CanBeNull]
        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                if (value == errorMessage) return;
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Messages to show beside the fields; the screen removes a field's message as it is
        /// edited.
        /// </summary>
        [CanBeNull]
        public Dictionary<string, string> FieldErrors
        {
            get => fieldErrors;
            private set
            {
                // Dictionaries compare by reference here, so every new dictionary is announced
                // even when its messages match the old ones.
                if (Equals(value, fieldErrors)) return;
                fieldErrors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Signs in and makes the new session the app's; null once FieldErrors or ErrorMessage is
        /// set.
        /// </summary>
        public async Task<MemberSession> Authenticate(CancellationToken token)
        {
            // Clearing both first means a failed attempt never shows errors left over from an
            // earlier one.
            ErrorMessage = null;
            FieldErrors = null;
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
            {
                var blank = new Dictionary<string, string>();
                // Both blank fields are reported together, and whitespace alone counts as blank,
                // e.g. a password of three spaces.
                if (string.IsNullOrWhiteSpace(Email)) blank[EmailFieldName] = "Email can not be left blank.";
                if (string.IsNullOrWhiteSpace(Password)) blank[PasswordFieldName] = "Password can not be left blank.";
                FieldErrors = blank;
                return null;
            }

            try
            {
                var session = await InteractiveRetryPolicy.ExecuteAsync(() => app.Api.AuthenticateMemberSession(Email, Password, token));
                // The session is handed to the app only once the call has returned without an
                // exception.
                app.MemberSession = session;
                logger.Info("Signed in member {0}", session?.Member?.Id);
                return session;
            }
            catch (ErrorsException e)
            {
                logger.ErrorException("Couldn't sign in.", e);
                // A service error with no error table is treated as having no keys, which leads to
                // the fixed general message below.
                var keys = e.Errors?.Keys ?? new List<string>();
                var errors = new Dictionary<string, string>();
                // The username key is folded into the email field; e.g. the message "is invalid"
                // under "username" becomes "Email is invalid." under "email".
                foreach (var key in keys.Where(key => key == EmailFieldName || key == UsernameFieldName || key == PasswordFieldName))
                {
                    var field = key == PasswordFieldName ? PasswordFieldName : EmailFieldName;
                    var message = (field == EmailFieldName ? "Email " : "Password ") + e.Errors.FirstValueForKey(key);
                    // A period is added only when the message lacks one; if both "username" and
                    // "email" are present, the message of whichever key comes later wins.
                    errors[field] = message.EndsWith(".") ? message : message + ".";
                }

                if (errors.Count > 0)
                {
                    FieldErrors = errors;
                }
                else
                {
                    // With no field key, the first error message is shown as it stands; an empty
                    // error table falls back to a fixed text.
                    ErrorMessage = keys.Count > 0 ? e.Errors.FirstValueForKey(keys.First()) : "Couldn't log in.";
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown ahead of the general catch below, so a cancelled attempt sets no
                // message and returns no session.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as no connection, gets one fixed message; the exception
                // is only logged.
                logger.ErrorException("Couldn't sign in.", e);
                ErrorMessage = "Couldn't connect to the server. Check your internet connection and try again.";
            }
            return null;
        }

        public void Dispose()
        {
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
