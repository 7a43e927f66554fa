/*
 * Tracks whether the app has any started activity and raises DidEnterForeground or
 * DidEnterBackground when that changes. Only the started and stopped callbacks do any work: they
 * adjust a live count, wait a one-second grace period, then compare the count with the remembered
 * state. The wait lets one activity stop and another start during a screen change without the app
 * briefly counting as backgrounded.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using IxsaZo.Logging;
using Java.Lang;

namespace IxsaZo.Support
{
	/// <summary>
	/// Monitors app backgrounded state. backgrounded == no foreground activities
	/// </summary>
	public class ApplicationLifecycleListener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
	{
		private readonly Logger logger = LogManager.GetLogger( nameof(ApplicationLifecycleListener) );

		private readonly TimeSpan activityTransitionGracePeriod = TimeSpan.FromSeconds( 1 );

		public event EventHandler DidEnterForeground;
		public event EventHandler DidEnterBackground;

		/// <summary>
		/// Counts started minus stopped activities; it is updated before the delay so the later
		/// check sees both halves of a transition.
		/// </summary>
		private int liveActivities;
		/// <summary>
		/// Starts false, so the first started activity raises DidEnterForeground.
		/// </summary>
		private bool inForeground;

		public async void OnActivityStarted( Activity activity )
		{
			liveActivities++;
			// For example, if activity A stops (count 1 to 0) and B starts (0 to 1) within a
			// second, both delayed checks see a count of 1 while already in the foreground, so no
			// event fires.
			await Task.Delay( activityTransitionGracePeriod );
			CheckBackgroundStateTransition();
		}

		public async void OnActivityStopped( Activity activity )
		{
			liveActivities--;
			await Task.Delay( activityTransitionGracePeriod );
			CheckBackgroundStateTransition();
		}

		public void OnActivityPostCreated( Activity activity, Bundle savedInstanceState ) { }
		public void OnActivityPostDestroyed( Activity activity ) { }
		public void OnActivityPostPaused( Activity activity ) { }
		public void OnActivityPostResumed( Activity activity ) { }
		public void OnActivityPostSaveInstanceState( Activity activity, Bundle outState ) { }
		public void OnActivityPostStarted( Activity activity ) { }
		public void OnActivityPostStopped( Activity activity ) { }
		public void OnActivityPreCreated( Activity activity, Bundle savedInstanceState ) { }
		public void OnActivityPreDestroyed( Activity activity ) { }
		public void OnActivityPrePaused( Activity activity ) { }
		public void OnActivityPreResumed( Activity activity ) { }
		public void OnActivityPreSaveInstanceState( Activity activity, Bundle outState ) { }
		public void OnActivityPreStarted( Activity activity ) { }
		public void OnActivityPreStopped( Activity activity ) { }
		public void OnActivityCreated( Activity activity, Bundle savedInstanceState ) { }
		public void OnActivityDestroyed( Activity activity ) { }
		public void OnActivityPaused( Activity activity ) { }
		public void OnActivityResumed( Activity activity ) { }
		public void OnActivitySaveInstanceState( Activity activity, Bundle outState ) { }

		private void CheckBackgroundStateTransition()
		{
			// Events fire only when the state changes, so repeated checks with the same count
			// raise nothing.
			if( liveActivities > 0 && !inForeground )
			{
				inForeground = true;
				DidEnterForeground?.Invoke( this, EventArgs.Empty );
			}
			else if( liveActivities <= 0 && inForeground )
			{
				inForeground = false;
				DidEnterBackground?.Invoke( this, EventArgs.Empty );
			}
		}
	}
}
