/*
 * Holds a feedback submission's outcome and message; success and cancellation flags are derived
 * from Result.
 */
namespace IxsaZo.ContactSupport
{
	public class SubmitFeedbackResult
	{
		public bool IsSuccess
		{
			get => Result == FeedbackResponseResult.Sent;
		}

		public bool IsCanceled
		{
			get => Result == FeedbackResponseResult.Cancelled;
		}

		public FeedbackResponseResult Result;
		public string Message;
	}
}
