/*
 * Implements the AppsFlyer SDK's conversion listener by logging each callback. Install and
 * app-open data go to the log at debug level as one comma-joined line, and failures are logged as
 * warnings with the SDK's message. Nothing is stored or acted on.
 */
using System.Collections.Generic;
using Com.Appsflyer;
using IxsaZo.Logging;

namespace IxsaZo.Android
{
    /// <summary>
    /// Receives AppsFlyer's attribution of the install and of app opens; it only logs them.
    /// </summary>
    public class AppsFlyerConversionDelegate : Java.Lang.Object, IAppsFlyerConversionListener
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(AppsFlyerConversionDelegate));

        /// <summary>
        /// string.Join formats each entry with KeyValuePair's ToString, which gives text such as
        /// "[key, value], [key2, value2]".
        /// </summary>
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
