/*
 * Lets .NET code receive a Java callback carrying two ConsentStatus values and a flag. The
 * Register attribute ties this interface to the Java interface, and the named invoker type wraps
 * Java-side instances.
 */
using Android.Runtime;

namespace Com.Mopub.Common.Privacy
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentStatusChangeListener']"
	[Register ("com/mopub/common/privacy/ConsentStatusChangeListener", "", "Com.Mopub.Common.Privacy.IConsentStatusChangeListenerInvoker")]
	public interface IConsentStatusChangeListener : IJavaObject
	{
		
		/// <summary>
		/// The JNI signature takes two ConsentStatus objects and a boolean and returns void.
		/// </summary>
		[Register ("onConsentStateChange", "(Lcom/mopub/common/privacy/ConsentStatus;Lcom/mopub/common/privacy/ConsentStatus;Z)V", "GetOnConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_ZHandler:Com.Mopub.Common.Privacy.IConsentStatusChangeListenerInvoker, MopubSdkBaseAndroidBinding")]
		void OnConsentStateChange (ConsentStatus p0, ConsentStatus p1, bool p2);
		
	}
}
