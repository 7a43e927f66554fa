/*
 * Creates Logger instances whose minimum level comes from a per-name override table or, failing
 * that, a global default. The level is read only when GetLogger runs, so later SetLogLevel calls
 * leave loggers already created unchanged.
 */
using System.Collections.Generic;

namespace IxsaZo.Logging
{
    public static class LogManager
    {
        private static readonly Dictionary<string, Logger.LogLevel> LogLevels = new Dictionary<string, Logger.LogLevel>();
        /// <summary>
        /// Debug by default, so Trace messages are dropped unless this or a per-name level is
        /// lowered.
        /// </summary>
        private static Logger.LogLevel defaultLogLevel = Logger.LogLevel.Debug;

        public static Logger GetLogger(string name)
        {
            var logLevel = defaultLogLevel;
            if (LogLevels.ContainsKey(name))
            {
                logLevel = LogLevels[name];
            }
            return new Logger(name, logLevel);
        }

        public static void SetLogLevel(string name, Logger.LogLevel logLevel)
        {
            LogLevels[name] = logLevel;
        }

        public static void SetLogLevel(Logger.LogLevel logLevel)
        {
            defaultLogLevel = logLevel;
        }
    }
}
