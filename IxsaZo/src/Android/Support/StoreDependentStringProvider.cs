using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using IxsaZo.ViewModels;
using Android.Net;

namespace IxsaZo.Android.Support
{
	/// <summary>
	/// Allows you to choose what string to provide back based on whether or not you are in the Google or Amazon
	///		app store flavor of the app.
	/// </summary>
	public class StoreDependentStringProvider
	{
		private static StoreDependentStringProvider instance;

		/// <summary>
		/// Created on first use and kept for the life of the process.
		/// </summary>
		public static StoreDependentStringProvider Instance => instance ?? (instance = new StoreDependentStringProvider());

		/// <summary>
		/// Read on every call, so it follows the current AppStore. Every store other than Amazon
		/// gets the Google text.
		/// </summary>
		private static bool IsAmazon => Application.Instance.AppStore == Application.AppStores.Amazon;

		public string ProvideString(string toGoogle, string toAmazon)
		{
			return IsAmazon ? toAmazon : toGoogle;
		}

		public int ProvideStringResId(int toGoogle, int toAmazon)
		{
			return IsAmazon ? toAmazon : toGoogle;
		}
	}
}
