/*
 * Sends one log message to both Android logcat and the app's log file. Each Logger level maps to
 * its matching Log call and a one-letter file prefix. No level filtering happens here; Logger
 * decides beforehand whether to call it.
 */
using Android.Util;
using System;
using IxsaZo.Annotations;
using IxsaZo.Support;

namespace IxsaZo.Logging
{
    public static class LogWriter
    {
        public static void Write([NotNull]string name, Logger.LogLevel level, [NotNull]string message, [CanBeNull]Exception exception)
        {
            var messageToLog = message;
            if (exception != null)
            {
                // The exception text from FormattedBacktrace goes on its own line after the
                // message.
                messageToLog = messageToLog + "\n" + exception.FormattedBacktrace();
            }
            // Null characters are stripped from the combined text before either output receives
            // it.
            messageToLog = messageToLog.Replace("\0", string.Empty);
            // Local time with full month name, two-digit day, unpadded 24-hour hour, minutes,
            // seconds and milliseconds; only the file entry carries this timestamp.
            var timestamp = DateTimeOffset.Now.ToString("MMMM dd H:mm:ss.fff");

            switch (level)
            {
                case Logger.LogLevel.Trace:
                    Log.Verbose(name, messageToLog);
                    LogfileWriter.AppendString("T " + timestamp + " [" + name + "] " + messageToLog);
                    break;
                case Logger.LogLevel.Debug:
                    Log.Debug(name, messageToLog);
                    LogfileWriter.AppendString("D " + timestamp + " [" + name + "] " + messageToLog);
                    break;
                case Logger.LogLevel.Info:
                    Log.Info(name, messageToLog);
                    LogfileWriter.AppendString("I " + timestamp + " [" + name + "] " + messageToLog);
                    break;
                case Logger.LogLevel.Warn:
                    Log.Warn(name, messageToLog);
                    LogfileWriter.AppendString("W " + timestamp + " [" + name + "] " + messageToLog);
                    break;
                case Logger.LogLevel.Error:
                    Log.Error(name, messageToLog);
                    LogfileWriter.AppendString("E " + timestamp + " [" + name + "] " + messageToLog);
                    break;
                // Any value outside the five defined levels, such as a cast integer, lands here
                // and is logged through Log.Wtf with a WTF prefix.
                default:
                    Log.Wtf(name, messageToLog);
                    LogfileWriter.AppendString("WTF " + timestamp + " [" + name + "] " + messageToLog);
                    break;
            }
        }
    }
}
