/*
 * Submits a user's name, email and feedback text asynchronously; FeedbackResponseResult lists the
 * cancelled, sent and failed outcomes.
 */
using System.Threading.Tasks;

namespace IxsaZo.ContactSupport
{
    public enum FeedbackResponseResult
    {
        Cancelled,
        Sent,
        Failed,
    }

    public interface ISubmitFeedbackAdapter
    {
        Task<SubmitFeedbackResult> SubmitFeedback(string userName, string userEmail, string userFeedback);
    }
}
