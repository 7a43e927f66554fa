/*
 * Keeps a running byte count per usage type in the application settings and raises DataUseChanged
 * after each change.
 */
using System;
using IxsaZo.Support;

namespace IxsaZo
{
	public static class DataUseCounter
	{
		public enum UsageType
		{
			Cellular,
			WiFi
		}

		public static event Action<UsageType> DataUseChanged;

		public static void ConsumeData (UsageType usageType, long amount)
		{
			var dataUsage = 0L;
			var settings = SettingsStorage.ApplicationSettings;
			// The key is built from the enum's number, so WiFi gives "dataUsage-1"; reordering the
			// enum would point the types at different stored totals.
			var key = "dataUsage-" + (int)usageType;
			settings.TryGetValue (key, out dataUsage);
			dataUsage += amount;
			// Only ResetCounter calls Save.
			settings [key] = dataUsage;
			DataUseChanged?.Invoke (usageType);
		}

		public static long GetDataConsumed (UsageType usageType)
		{
			var dataUsage = 0L;
			var settings = SettingsStorage.ApplicationSettings;
			var key = "dataUsage-" + (int)usageType;
			settings.TryGetValue (key, out dataUsage);
			return dataUsage;
		}

		public static void ResetCounter (UsageType usageType)
		{
			var settings = SettingsStorage.ApplicationSettings;
			var key = "dataUsage-" + (int)usageType;
			settings [key] = 0L;
			settings.Save ();
			DataUseChanged?.Invoke (usageType);
		}
	}
}
