/*
 * Holds the two editable fields of the contact form, revalidates them as they change and forwards
 * a valid submission to the adapter given at construction. Each setter raises notifications for
 * its own value and for the computed validity properties that depend on it, so bindings stay
 * current. SubmitFeedback checks validity again, so an incomplete form never reaches the adapter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.ContactSupport;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The contact form: an e-mail address to answer and the feedback are required; the adapter
    /// sends the message.
    /// </summary>
    public sealed class ContactUsViewModel : INotifyPropertyChanged
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly ISubmitFeedbackAdapter submitFeedbackAdapter;

        private string userEmail;
        private string userFeedback;

        public ContactUsViewModel([NotNull] ISubmitFeedbackAdapter submitFeedbackAdapter)
        {
            this.submitFeedbackAdapter = submitFeedbackAdapter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The signed-in member's first and last name, as the form's name field shows them.
        /// </summary>
        public string UserName => IxsaZoApplication.Instance.MemberSession?.Member is { FirstName: { } first, LastName: { } last }
            ? first + " " + last
            : null;

        public string UserEmail
        {
            get => userEmail;
            set
            {
                // Setting the same text again raises nothing.
                if (value == userEmail) return;
                userEmail = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(UserEmailIsValid));
                OnPropertyChanged(nameof(IsFormValid));
            }
        }

        public string UserFeedback
        {
            get => userFeedback;
            set
            {
                if (value == userFeedback) return;
                userFeedback = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsFormValid));
            }
        }

        /// <summary>
        /// Surrounding spaces are ignored here, and the trimmed address is also what gets sent.
        /// </summary>
        public bool UserEmailIsValid => userEmail != null && EmailPattern.IsMatch(userEmail.Trim());

        /// <summary>
        /// Feedback made only of whitespace counts as empty.
        /// </summary>
        public bool IsFormValid => UserEmailIsValid && !string.IsNullOrWhiteSpace(userFeedback);

        /// <summary>
        /// An invalid form is not sent and gives Failed.
        /// </summary>
        public Task<SubmitFeedbackResult> SubmitFeedback()
        {
            if (!IsFormValid)
            {
                return Task.FromResult(new SubmitFeedbackResult { Result = FeedbackResponseResult.Failed, Message = "The form is incomplete." });
            }

            // UserName is null when no member is signed in or either name part is missing.
            return submitFeedbackAdapter.SubmitFeedback(UserName, userEmail.Trim(), userFeedback);
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
