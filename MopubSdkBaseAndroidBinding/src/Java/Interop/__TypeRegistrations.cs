/*
 * Registers a converter for the Java package com/mopub/mobileads that maps its Java class names to
 * managed types, building the mapping table on first lookup.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {
		static string[] package_com_mopub_mobileads_mappings;

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new[] {
						"com/mopub/mobileads",
					},
					new Converter<string, Type>[]{
						lookup_com_mopub_mobileads_package,
					}
			);
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			var n = TypeManager.LookupTypeMapping (mappings, javaType);
			// An unmapped Java name returns null and skips Type.GetType.
			if (n == null)
				return null;
			return Type.GetType (n);
		}

		static Type lookup_com_mopub_mobileads_package (string klass)
		{
			// Built once and then reused; each entry pairs a Java class path with a managed type
			// name, separated by a colon.
			if (package_com_mopub_mobileads_mappings == null) {
				package_com_mopub_mobileads_mappings = new string[]{
					"com/mopub/mobileads/BuildConfig:MoPub.MobileAds.BuildConfig",
				};
			}
			return Lookup (package_com_mopub_mobileads_mappings, klass);
		}
	}
}
