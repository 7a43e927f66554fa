using System;
using IxsaZo.Api;
using IxsaZo.Support;

namespace IxsaZo.Android
{
    public partial class Application
    {
        /// <summary>
        /// Counts the days the app has been used, once a calendar day, so that the rating nag comes
        /// after RatingNagUsageDays days. The count is kept in the settings; -1 means the listener
        /// said no for good.
        /// </summary>
        public void CalculateRatingNag()
        {
            var settings = SettingsStorage.ApplicationSettings;
            if (!nagSettingsLoaded)
            {
                appDaysUsed = settings.TryGetValue(AppDaysUsedSettingKey, out string daysUsed) && int.TryParse(daysUsed, out var days) ? days : 0;
                appLastUsed = settings.TryGetValue(AppLastUsedSettingKey, out double lastUsed)
                    ? IxsaZoAPI.UnixEpoch.AddMilliseconds(lastUsed)
                    : DateTimeOffset.MinValue;
                nagSettingsLoaded = true;
            }

            var now = DateTimeOffset.Now;
            if (AppDaysUsed == -1 || AppLastUsed.IsSameDate(now))
            {
                return;
            }

            AppDaysUsed++;
            AppLastUsed = now;
        }
    }
}
