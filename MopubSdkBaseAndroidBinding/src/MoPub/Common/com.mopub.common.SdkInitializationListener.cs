/*
 * Exposes a Java callback with no arguments to .NET, so Java code can notify .NET code that
 * implements it.
 */
using Android.Runtime;

namespace MoPub.Common
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.common']/interface[@name='SdkInitializationListener']"
	[Register ("com/mopub/common/SdkInitializationListener", "", "MoPub.Common.ISdkInitializationListenerInvoker")]
	public interface ISdkInitializationListener : IJavaObject
	{
		
		/// <summary>
		/// The signature ()V means no parameters and no return value.
		/// </summary>
		[Register ("onInitializationFinished", "()V", "GetOnInitializationFinishedHandler:MoPub.Common.ISdkInitializationListenerInvoker, MopubSdkBaseAndroidBinding")]
		void OnInitializationFinished ();
		
	}
}
