using Android.Content;
using Android.Net;

namespace IxsaZo.Android.BroadcastReceivers
{
	/// <summary>
	/// Receiver for network changes.
	/// E.g. Wifi on/off.
	/// Requires the system permission for AndroidManifest.xml.
	/// </summary>
	public class NetworkChangeReceiver : BroadcastReceiver
	{
		/// <summary>
		/// The filter is built lazily once and shared by every registration of this receiver.
		/// </summary>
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
				intentFilter.AddAction(ConnectivityManager.ConnectivityAction);
				// The action string is written out in full rather than taken from a constant.
				intentFilter.AddAction("android.net.wifi.WIFI_STATE_CHANGED");
				return intentFilter;
			}
		}

		public override void OnReceive(Context context, Intent intent)
		{
			// Every matching broadcast re-reads the network type, whatever the intent carries.
			Application.Instance.UpdateNetworkType();
		}
	}
}
