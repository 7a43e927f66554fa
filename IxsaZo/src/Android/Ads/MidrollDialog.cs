/*
 * Shows a dialog offering to watch an ad or upgrade to premium and exposes the answer as a task.
 * Spawn builds and shows it. WaitForUserChoice returns a task that completes with the pressed
 * button's Choice, or is cancelled when the dialog is dismissed without a button press or when
 * Dispose runs first.
 */
using System;
using System.Threading.Tasks;

using IxsaZo.Android.Activities;
using IxsaZo.Logging;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace IxsaZo.Android.Ads
{
	public class MidrollDialog : IDisposable
	{
		readonly MainActivity activity;

		readonly Logger logger = LogManager.GetLogger ("MidrollDialog");

		AlertDialog dialog;
		TaskCompletionSource<Choice> choiceTaskCs;

		bool madeChoice;

		MidrollDialog (MainActivity activity)
		{
			this.activity = activity;
		}

		public static MidrollDialog Spawn (MainActivity activity)
		{
			var dialog = new MidrollDialog (activity);
			dialog.Show ();
			return dialog;
		}

		public void Dispose ()
		{
			logger.LogCall ("Dispose");

			if (dialog.IsShowing) {
				dialog.Dismiss ();
			}
			dialog = null;

			// Cancels only an unfinished task, since a completed TaskCompletionSource cannot be
			// set again.
			if (!choiceTaskCs.Task.IsCompleted) {
				choiceTaskCs.SetCanceled ();
			}
			choiceTaskCs = null;
		}

		public Task<Choice> WaitForUserChoice ()
		{
			return choiceTaskCs.Task;
		}

		void Show ()
		{
			choiceTaskCs = choiceTaskCs ?? new TaskCompletionSource<Choice> ();

			var layoutInflater = LayoutInflater.From (activity);
			var view = layoutInflater.Inflate (Resource.Layout.MidrollDialog, null);

			dialog = new AlertDialog.Builder (activity)
				.SetView (view)
				.Create ();

			var watchButton = view.FindViewById<Button> (Resource.Id.Midroll_Yes_TextView);
			var noButton = view.FindViewById<Button> (Resource.Id.Midroll_No_TextView);

			watchButton.Click += (s, args) => {
				// madeChoice is set before Dismiss so the dismiss handler does not cancel the task
				// this button is about to complete.
				madeChoice = true;
				dialog.Dismiss ();
				choiceTaskCs.SetResult (Choice.WatchAd);
			};
			noButton.Click += (s, args) => {
				madeChoice = true;
				dialog.Dismiss ();
				choiceTaskCs.SetResult (Choice.UpgradeToPremium);
			};
			dialog.DismissEvent += (s, args) => {
				if (madeChoice) {
					return;
				}
				choiceTaskCs?.SetCanceled ();
			};
			
			dialog.Show ();
		}

		public enum Choice
		{
			WatchAd,
			UpgradeToPremium
		}
	}
}
