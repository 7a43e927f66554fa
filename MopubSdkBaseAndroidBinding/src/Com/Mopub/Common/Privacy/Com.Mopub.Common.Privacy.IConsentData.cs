/*
 * Gives C# a typed view of a Java consent-data interface, so managed code can read consent details
 * from a Java object or implement the interface for Java callers. The type attribute binds it to
 * the JNI type com/mopub/common/privacy/ConsentData and names an invoker type that wraps Java
 * instances. Each getter and method carries three things: its Java name, its JNI signature, and a
 * connector string. The connector names a handler factory on that invoker, which is used when
 * managed code implements the interface.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Mopub.Common.Privacy
{
	[global::Android.Runtime.Register("com/mopub/common/privacy/ConsentData", "", "Com.Mopub.Common.Privacy.IConsentDataInvoker")]
	public partial interface IConsentData : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		/// <summary>
		/// Each string property maps to a parameterless Java getter; the JNI signature
		/// "()Ljava/lang/String;" means no arguments and a java.lang.String result, marshalled to a
		/// C# string.
		/// </summary>
		string ConsentedPrivacyPolicyVersion
		{
			[global::Android.Runtime.Register("getConsentedPrivacyPolicyVersion", "()Ljava/lang/String;", "GetGetConsentedPrivacyPolicyVersionHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string ConsentedVendorListIabFormat
		{
			[global::Android.Runtime.Register("getConsentedVendorListIabFormat", "()Ljava/lang/String;", "GetGetConsentedVendorListIabFormatHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string ConsentedVendorListVersion
		{
			[global::Android.Runtime.Register("getConsentedVendorListVersion", "()Ljava/lang/String;", "GetGetConsentedVendorListVersionHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string CurrentPrivacyPolicyLink
		{
			[global::Android.Runtime.Register("getCurrentPrivacyPolicyLink", "()Ljava/lang/String;", "GetGetCurrentPrivacyPolicyLinkHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string CurrentPrivacyPolicyVersion
		{
			[global::Android.Runtime.Register("getCurrentPrivacyPolicyVersion", "()Ljava/lang/String;", "GetGetCurrentPrivacyPolicyVersionHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string CurrentVendorListIabFormat
		{
			[global::Android.Runtime.Register("getCurrentVendorListIabFormat", "()Ljava/lang/String;", "GetGetCurrentVendorListIabFormatHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string CurrentVendorListLink
		{
			[global::Android.Runtime.Register("getCurrentVendorListLink", "()Ljava/lang/String;", "GetGetCurrentVendorListLinkHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		string CurrentVendorListVersion
		{
			[global::Android.Runtime.Register("getCurrentVendorListVersion", "()Ljava/lang/String;", "GetGetCurrentVendorListVersionHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		/// <summary>
		/// Signature "()Z" returns a JNI boolean, so this maps to a plain bool, and the Java name
		/// keeps its is prefix instead of get.
		/// </summary>
		bool IsForceGdprApplies
		{
			[global::Android.Runtime.Register("isForceGdprApplies", "()Z", "GetIsForceGdprAppliesHandler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")] get;
		}

		/// <summary>
		/// Same Java name as the CurrentPrivacyPolicyLink getter but a different signature taking
		/// one String, so JNI treats it as a separate overload and it is bound as a method rather
		/// than a property.
		/// </summary>
		[global::Android.Runtime.Register("getCurrentPrivacyPolicyLink", "(Ljava/lang/String;)Ljava/lang/String;", "GetGetCurrentPrivacyPolicyLink_Ljava_lang_String_Handler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")]
		string GetCurrentPrivacyPolicyLink(string p0);

		/// <summary>
		/// Overload of getCurrentVendorListLink taking one String; only the signature tells it
		/// apart from the CurrentVendorListLink getter.
		/// </summary>
		[global::Android.Runtime.Register("getCurrentVendorListLink", "(Ljava/lang/String;)Ljava/lang/String;", "GetGetCurrentVendorListLink_Ljava_lang_String_Handler:Com.Mopub.Common.Privacy.IConsentDataInvoker, MopubSdkBaseAndroidBinding")]
		string GetCurrentVendorListLink(string p0);

	}
}
