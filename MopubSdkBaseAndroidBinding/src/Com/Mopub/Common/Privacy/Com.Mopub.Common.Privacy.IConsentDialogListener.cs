/*
 * Declares a Java callback interface that managed code can implement to learn whether a consent
 * dialog loaded, bound to its JNI type through the named invoker.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Mopub.Common.Privacy
{
	[global::Android.Runtime.Register("com/mopub/common/privacy/ConsentDialogListener", "", "Com.Mopub.Common.Privacy.IConsentDialogListenerInvoker")]
	public partial interface IConsentDialogListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		/// <summary>
		/// Signature takes one error-code object and returns void; that Java class is bound to the
		/// managed MoPub.MobileAds.MoPubErrorCode type.
		/// </summary>
		[global::Android.Runtime.Register("onConsentDialogLoadFailed", "(Lcom/mopub/mobileads/MoPubErrorCode;)V", "GetOnConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_Handler:Com.Mopub.Common.Privacy.IConsentDialogListenerInvoker, MopubSdkBaseAndroidBinding")]
		void OnConsentDialogLoadFailed(global::MoPub.MobileAds.MoPubErrorCode p0);

		[global::Android.Runtime.Register("onConsentDialogLoaded", "()V", "GetOnConsentDialogLoadedHandler:Com.Mopub.Common.Privacy.IConsentDialogListenerInvoker, MopubSdkBaseAndroidBinding")]
		void OnConsentDialogLoaded();

	}
}
