/*
 * Exposes a Java error type to .NET with one read-only integer code.
 */
using Android.Runtime;

namespace MoPub.MobileAds
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.mobileads']/interface[@name='MoPubError']"
	[Register ("com/mopub/mobileads/MoPubError", "", "MoPub.MobileAds.IMoPubErrorInvoker")]
	public interface IMoPubError : IJavaObject
	{
		
		/// <java-name>
		/// getIntCode ()I
		/// </java-name>
		int IntCode {
			[Register ("getIntCode", "()I", "GetGetIntCodeHandler:MoPub.MobileAds.IMoPubErrorInvoker, MopubSdkBaseAndroidBinding")]
			get;
		}

	}
}
