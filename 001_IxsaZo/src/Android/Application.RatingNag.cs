using System;
using System.Collections.Generic;
using Com.Appsflyer;
using IxsaZo.Api;
using IxsaZo.Logging;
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

    /// <summary>
    /// Receives AppsFlyer's attribution of the install and of app opens; it only logs them.
    /// </summary>
    public class AppsFlyerConversionDelegate : Java.Lang.Object, IAppsFlyerConversionListener
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(AppsFlyerConversionDelegate));

        public void OnInstallConversionDataLoaded(IDictionary<string, string> conversionData) =>
            logger.Debug("Install conversion data: {0}", string.Join(", ", conversionData));

        public void OnInstallConversionFailure(string errorMessage) =>
            logger.Warn("Install conversion failed: {0}", errorMessage);

        public void OnAppOpenAttribution(IDictionary<string, string> attributionData) =>
            logger.Debug("App open attribution: {0}", string.Join(", ", attributionData));

        public void OnAttributionFailure(string errorMessage) =>
            logger.Warn("App open attribution failed: {0}", errorMessage);
    }
}
