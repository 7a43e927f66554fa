/*
 * Registers with the Android runtime's TypeManager one lookup per Java package, seven in all, so a
 * Java class name can be resolved to the managed type that binds it. RegisterPackages hands over
 * the package names and a converter for each; when a converter is asked about a class, it builds
 * its package's table on first use and passes it to Lookup. Lookup finds the managed type name for
 * the Java name and loads it with Type.GetType, returning null when the class has no entry.
 */
using System;
using Android.Runtime;

#pragma warning disable 1591

namespace Java.Interop {

	/// <summary>
	/// All state is the seven static mapping tables, each null until its package's lookup first
	/// runs.
	/// </summary>
	internal class __TypeRegistrations {
		/// <summary>
		/// Each table holds strings of the form JavaName:ManagedName, with the Java name in JNI
		/// slash form.
		/// </summary>
		static string[] package_com_lanribex_socialize_mappings;
		static string[] package_com_lanribex_socialize_android_mappings;
		static string[] package_com_lanribex_socialize_android_event_mappings;
		static string[] package_com_lanribex_socialize_android_login_mappings;
		static string[] package_com_lanribex_socialize_android_login_providers_mappings;
		static string[] package_com_lanribex_socialize_android_ui_mappings;
		static string[] package_com_lanribex_socialize_android_utils_mappings;

		public static void RegisterPackages ()
		{
			// The package names and the converter array below are paired by position, so both must
			// keep the same order and length; a new package needs an entry in each.
			string[] packages = new string [] {
				"com/lanribex/socialize",
				"com/lanribex/socialize/android",
				"com/lanribex/socialize/android/event",
				"com/lanribex/socialize/android/login",
				"com/lanribex/socialize/android/login/providers",
				"com/lanribex/socialize/android/ui",
				"com/lanribex/socialize/android/utils",
			};
			TypeManager.RegisterPackages (
					packages,
					new Converter<string, Type> [] {
						lookup_com_lanribex_socialize_package,
						lookup_com_lanribex_socialize_android_package,
						lookup_com_lanribex_socialize_android_event_package,
						lookup_com_lanribex_socialize_android_login_package,
						lookup_com_lanribex_socialize_android_login_providers_package,
						lookup_com_lanribex_socialize_android_ui_package,
						lookup_com_lanribex_socialize_android_utils_package,
					}
			);
		}

		/// <summary>
		/// Resolves a Java name in two steps: LookupTypeMapping picks the managed name from the
		/// table, then Type.GetType loads it; for the GSObject entry, Type.GetType receives
		/// IxdaZa.Android.GSObject.
		/// </summary>
		static Type Lookup (string[] mappings, string javaType)
		{
			string managedType = TypeManager.LookupTypeMapping (mappings, javaType);

			// No entry for javaType gives null here, and returning early skips Type.GetType.
			if (managedType == null)
				return null;

			// The managed name carries no assembly part, so Type.GetType searches only the calling
			// assembly and mscorlib and returns null if the type is in neither.
			return Type.GetType (managedType);
		}

		/// <summary>
		/// Serves the base package: the first call fills the table, later calls reuse it, and every
		/// call hands it to Lookup with the requested class name.
		/// </summary>
		static Type lookup_com_lanribex_socialize_package (string klass)
		{
			// The null check builds this nine-entry table only once.
			if (package_com_lanribex_socialize_mappings == null)
				package_com_lanribex_socialize_mappings = new string[] {
					"com/lanribex/socialize/Base64:IxdaZa.Android.Base64",
					"com/lanribex/socialize/GSArray:IxdaZa.Android.GSArray",
					"com/lanribex/socialize/GSException:IxdaZa.Android.GSException",
					"com/lanribex/socialize/GSKeyNotFoundException:IxdaZa.Android.GSKeyNotFoundException",
					"com/lanribex/socialize/GSLogger:IxdaZa.Android.GSLogger",
					"com/lanribex/socialize/GSObject:IxdaZa.Android.GSObject",
					"com/lanribex/socialize/GSRequest:IxdaZa.Android.GSRequest",
					"com/lanribex/socialize/GSResponse:IxdaZa.Android.GSResponse",
					"com/lanribex/socialize/SigUtils:IxdaZa.Android.SigUtils",
				};
			return Lookup (package_com_lanribex_socialize_mappings, klass);
		}

		static Type lookup_com_lanribex_socialize_android_package (string klass)
		{
			// Java nested classes written with $ pair with managed names that use a slash, as in
			// GSAPI$LoginBehavior and GSAPI/LoginBehavior.
			if (package_com_lanribex_socialize_android_mappings == null)
				package_com_lanribex_socialize_android_mappings = new string[] {
					"com/lanribex/socialize/android/GSAPI:IxdaZa.Android.GSAPI",
					"com/lanribex/socialize/android/GSAPI$LoginBehavior:IxdaZa.Android.GSAPI/LoginBehavior",
					"com/lanribex/socialize/android/GSLoginRequest:IxdaZa.Android.GSLoginRequest",
					"com/lanribex/socialize/android/GSLoginRequest$LoginRequestType:IxdaZa.Android.GSLoginRequest/LoginRequestType",
					"com/lanribex/socialize/android/GSPluginFragment:IxdaZa.Android.GSPluginFragment",
					"com/lanribex/socialize/android/GSSession:IxdaZa.Android.GSSession",
					"com/lanribex/socialize/android/GSWebBridge:IxdaZa.Android.GSWebBridge",
					"com/lanribex/socialize/android/GSWebBridge$GSWebBridgeActions:IxdaZa.Android.GSWebBridge/GSWebBridgeActions",
				};
			return Lookup (package_com_lanribex_socialize_android_mappings, klass);
		}

		/// <summary>
		/// The event package table holds a single class, GSWebBridgeListener; any other name in
		/// that package resolves to null here.
		/// </summary>
		static Type lookup_com_lanribex_socialize_android_event_package (string klass)
		{
			if (package_com_lanribex_socialize_android_event_mappings == null)
				package_com_lanribex_socialize_android_event_mappings = new string[] {
					"com/lanribex/socialize/android/event/GSWebBridgeListener:IxdaZa.Android.Event.GSWebBridgeListener",
				};
			return Lookup (package_com_lanribex_socialize_android_event_mappings, klass);
		}

		/// <summary>
		/// Builds the login package table of two classes on the first call, then resolves through
		/// Lookup.
		/// </summary>
		static Type lookup_com_lanribex_socialize_android_login_package (string klass)
		{
			if (package_com_lanribex_socialize_android_login_mappings == null)
				package_com_lanribex_socialize_android_login_mappings = new string[] {
					"com/lanribex/socialize/android/login/LoginProviderFactory:IxdaZa.Android.Login.LoginProviderFactory",
					"com/lanribex/socialize/android/login/ProviderSelection:IxdaZa.Android.Login.ProviderSelection",
				};
			return Lookup (package_com_lanribex_socialize_android_login_mappings, klass);
		}

		/// <summary>
		/// The login providers table has seven classes, built once and shared by every later lookup
		/// in this package.
		/// </summary>
		static Type lookup_com_lanribex_socialize_android_login_providers_package (string klass)
		{
			if (package_com_lanribex_socialize_android_login_providers_mappings == null)
				package_com_lanribex_socialize_android_login_providers_mappings = new string[] {
					"com/lanribex/socialize/android/login/providers/FacebookProvider:IxdaZa.Android.Login.Providers.FacebookProvider",
					"com/lanribex/socialize/android/login/providers/LanribexBrowserProvider:IxdaZa.Android.Login.Providers.LanribexBrowserProvider",
					"com/lanribex/socialize/android/login/providers/LanribexProvider:IxdaZa.Android.Login.Providers.LanribexProvider",
					"com/lanribex/socialize/android/login/providers/LanribexWebViewProvider:IxdaZa.Android.Login.Providers.LanribexWebViewProvider",
					"com/lanribex/socialize/android/login/providers/GooglePlusProvider:IxdaZa.Android.Login.Providers.GooglePlusProvider",
					"com/lanribex/socialize/android/login/providers/LoginProvider:IxdaZa.Android.Login.Providers.LoginProvider",
					"com/lanribex/socialize/android/login/providers/WebLoginActivity:IxdaZa.Android.Login.Providers.WebLoginActivity",
				};
			return Lookup (package_com_lanribex_socialize_android_login_providers_mappings, klass);
		}

		/// <summary>
		/// The UI package table has three classes: HostActivity, PluginPresentor and
		/// WebViewFragment.
		/// </summary>
		static Type lookup_com_lanribex_socialize_android_ui_package (string klass)
		{
			if (package_com_lanribex_socialize_android_ui_mappings == null)
				package_com_lanribex_socialize_android_ui_mappings = new string[] {
					"com/lanribex/socialize/android/ui/HostActivity:IxdaZa.Android.UI.HostActivity",
					"com/lanribex/socialize/android/ui/PluginPresentor:IxdaZa.Android.UI.PluginPresentor",
					"com/lanribex/socialize/android/ui/WebViewFragment:IxdaZa.Android.UI.WebViewFragment",
				};
			return Lookup (package_com_lanribex_socialize_android_ui_mappings, klass);
		}

		/// <summary>
		/// The utils package table has one class, SimpleRunnableQueue; like the others it stays in
		/// its static field after the first call.
		/// </summary>
		static Type lookup_com_lanribex_socialize_android_utils_package (string klass)
		{
			if (package_com_lanribex_socialize_android_utils_mappings == null)
				package_com_lanribex_socialize_android_utils_mappings = new string[] {
					"com/lanribex/socialize/android/utils/SimpleRunnableQueue:IxdaZa.Android.Utils.SimpleRunnableQueue",
				};
			return Lookup (package_com_lanribex_socialize_android_utils_mappings, klass);
		}
	}
}
