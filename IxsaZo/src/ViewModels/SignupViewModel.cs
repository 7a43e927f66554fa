/*
 * Drives the email-and-password signup form. AuthenticateOrRegister first tries to sign in with
 * the bound Email and Password; if the server rejects that with an ErrorsException, it registers a
 * new account and then signs in. On success the session is stored on the application and returned
 * with a flag telling whether an account was created. On failure it returns null and reports the
 * problem through either FieldErrors, keyed by the field-name constants, or the general
 * ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    public sealed class SignupViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// These keys are used both for the client-side blank checks and to pick out server errors
        /// that belong to a specific input field.
        /// </summary>
        public const string EmailFieldName = "email";
        public const string PasswordFieldName = "password";

        private string email;
        private string password;
        private string errorMessage;
        private Dictionary<string, string> fieldErrors;
        private readonly Logger logger = LogManager.GetLogger("SignupViewModel");

        public SignupViewModel([NotNull] IxsaZoApplication app)
        {
            App = app;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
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

        public Dictionary<string, string> FieldErrors
        {
            get { return fieldErrors; }
            set
            {
                // Comparison is by reference, so assigning a newly built dictionary always raises
                // a change even if its contents match.
                if (Equals(value, fieldErrors)) return;
                fieldErrors = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        IxsaZoApplication App { get; set; }

        [NotNull]
        public async Task<Tuple<MemberSession, bool>> AuthenticateOrRegister(CancellationToken token)
        {
            // Blank fields stop the call before any network request, and PreValidate has already
            // filled FieldErrors.
            if (!PreValidate())
            {
                return null;
            }
            try
            {
                FieldErrors = null;
                ErrorMessage = null;
                // First, try to authenticate. If that succeeds, carry on.
                // If it fails for any reason, keep going.
                MemberSession session;
                try
                {
                    session = await InteractiveRetryPolicy.ExecuteAsync(() => App.Api.AuthenticateMemberSession(email, Password, token));
                    App.MemberSession = session;
                    return new Tuple<MemberSession, bool>(session, false);
                }
                catch (ErrorsException e)
                {
                    // Only an ErrorsException from the sign-in attempt falls through to
                    // registration. Any other exception skips registration and is reported by the
                    // outer generic catch as a connection problem.
                    logger.Debug("Test login failed, registering instead. {0}", e.Errors);
                }

                // Now try creating the account.
                await InteractiveRetryPolicy.ExecuteAsync(() => App.Api.RegisterAccount(
                    null, null, Email, Password, Password, "mobile", token));
                logger.Info("Registered '{0}'", Email);
                // The registration result is not used. A second sign-in with the same credentials
                // produces the session that is stored and returned.
                session = await InteractiveRetryPolicy.ExecuteAsync(() => App.Api.AuthenticateMemberSession(email, Password, token));
                App.MemberSession = session;
                PushNotificationHelper.UserCompletedSignupWithinApp();
                // True marks a newly created account, as opposed to the false returned from the
                // first sign-in.
                return new Tuple<MemberSession, bool>(session, true);
            }
            catch (ErrorsException ex)
            {
                logger.ErrorException("Error registering. " + ex.Errors, ex);
                // Only server errors keyed to the email or password fields become per-field
                // messages. Any other keys lead to the generic message below.
                var errorKeys = ex.Errors.Keys.Where(k => k == EmailFieldName || k == PasswordFieldName).ToList();
                // We're about to call a bunch of potentially expensive methods. Cache this object to avoid doing that repeatedly.
                if (errorKeys.Any())
                {
                    var cultureInfo = Thread.CurrentThread.CurrentCulture.TextInfo;

                    var errors = new Dictionary<string, string>();
                    foreach (var errorName in errorKeys)
                    {
                        // The message is the title-cased field name plus the value
                        // FirstValueForKey gives for that key. For example, key "email" with "is
                        // taken" becomes "Email is taken", and the check below appends the final
                        // period.
                        errors[errorName] = cultureInfo.ToTitleCase(errorName) + " " + ex.Errors.FirstValueForKey(errorName);
                        // The string is never empty here because it always holds at least the
                        // field name and a space, so reading the last character stays in range.
                        if (errors[errorName][errors[errorName].Length - 1] != '.')
                        {
                            errors[errorName] += ".";
                        }
                    }
                    FieldErrors = errors;
                    ErrorMessage = null;
                }
                else
                {
                    ErrorMessage = "Couldn't create account.";
                    FieldErrors = null;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error registering", ex);
                // Anything that is not an ErrorsException, including network failures, is shown as
                // a connection problem.
                ErrorMessage = "Couldn't connect to the server. Check your internet connection and try again.";
                FieldErrors = null;
            }
            return null;
        }

        public void Dispose()
        {

        }

        bool PreValidate()
        {
            var valid = true;
            // Both fields are checked before returning, so the user sees every blank field at
            // once.
            var errors = new Dictionary<string, string>();
            if (String.IsNullOrWhiteSpace(Email))
            {
                errors[EmailFieldName] = "Email can not be left blank.";
                valid = false;
            }
            if (String.IsNullOrWhiteSpace(Password))
            {
                errors[PasswordFieldName] = "Password can not be left blank.";
                valid = false;
            }

            // Cleared first, so a passing check removes errors left over from an earlier attempt.
            FieldErrors = null;
            if (!valid)
            {
                FieldErrors = errors;
            }

            return valid;
        }

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
