using System;
using System.Threading;

namespace IxsaZo.Support
{
	/// <summary>
	/// Runs the latest action once, after the timeout passes with no new Trigger. Each Trigger
	/// restarts the wait, and the constructor starts the first one.
	/// </summary>
	public class DebouncedTask
	{
		public TimeSpan DebounceTimeout { get; }

		private readonly CancellationToken cancellationToken = CancellationToken.None;

		private Action action;
		private Timer timer;

		public DebouncedTask(Action initialAction, TimeSpan timeout)
		{
			DebounceTimeout = timeout;
			Trigger(initialAction);
		}

		public void Trigger(Action newAction)
		{
			action = newAction;
			timer?.Dispose();
			// The timer fires once, and Complete cancels it after the run. The action runs
			// on a thread-pool thread.
			timer = new Timer(Complete, null, DebounceTimeout, Timeout.InfiniteTimeSpan);
		}

		public void Complete(object stateInfo = null)
		{
			if( action == null ) 
				return;
			
			action();
			Cancel();
		}

		public void Cancel()
		{
			timer?.Dispose();
			timer = null;
			action = null;
		}
	}
}
