/*
 * Asks the app to refresh its server time whenever the device clock or time zone changes. The
 * static filter is built once, cached, and holds exactly those two actions.
 */
using Android.Content;
using IxsaZo.Logging;

namespace IxsaZo.Android.BroadcastReceivers
{
	/// <summary>
	/// Receiver for time changes.
	/// Catches events for:
	/// - User changing time.
	/// - NITZ updating time - including applying a new timezone.
	/// </summary>
	public class TimeChangeReceiver : BroadcastReceiver
	{
		private readonly Logger logger = LogManager.GetLogger("TimeChangeReceiver");
		private static IntentFilter intentFilter;

		public static IntentFilter IntentFilter
		{
			get
			{
				if (intentFilter != null)
				{
					return intentFilter;
				}

				intentFilter = new IntentFilter();
				intentFilter.AddAction(Intent.ActionTimeChanged);
				intentFilter.AddAction(Intent.ActionTimezoneChanged);
				return intentFilter;
			}
		}

		public override void OnReceive(Context context, Intent intent)
		{
			var action = intent.Action;

			// Any other action is ignored, so an unrelated intent sent to this receiver does
			// nothing.
			switch (action)
			{
				case Intent.ActionTimeChanged:
				case Intent.ActionTimezoneChanged:
					logger.Info("Time change detected, requesting server time update");
					(context.ApplicationContext as Application).App.RefreshServerTime();
					break;
			}
		}
	}
}
