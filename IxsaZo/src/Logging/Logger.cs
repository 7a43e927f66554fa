/*
 * A named logger that filters messages against a minimum level fixed at construction and forwards
 * the remaining ones to LogWriter. Format-style methods go through Log, which formats them with
 * string.Format. Exception methods go through LogException, which passes the exception to
 * LogWriter unformatted.
 */
using System;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;

namespace IxsaZo.Logging
{
    public class Logger
    {
        public enum LogLevel
        {
            /// <summary>
            /// Filtering compares the numeric values, so this order sets Trace as the lowest level
            /// and Error as the highest.
            /// </summary>
            Trace, Debug, Info, Warn, Error
        }

        private readonly string name;
        private readonly LogLevel minLevel;

        public Logger([NotNull] string name, LogLevel minLevel)
        {
            this.name = name;
            this.minLevel = minLevel;
        }

        public void Log(LogLevel level, [NotNull]string format, [NotNull]params object[] values)
        {
            // Example: with minLevel Info, a Debug message (1) is below Info (2) and returns here,
            // while a Warn message goes on.
            if (minLevel > level) { return; }
            try
            {
                LogWriter.Write(name, level, string.Format(format, values), null);
            }
            catch (FormatException)
            {
                LogWriter.Write(name, level, format, null);
            }
        }

        public void LogException(LogLevel level, [NotNull]string message, [CanBeNull]Exception exception)
        {
            // Uses the same filter as Log, but the message is passed as is and never given to
            // string.Format, so braces in it need no escaping.
            if (minLevel > level) { return; }
            LogWriter.Write(name, level, message, exception);
        }

        [StringFormatMethod("format")]
        public void Trace([NotNull]string format, [NotNull]params object[] values)
        {
            Log(LogLevel.Trace, format, values);
        }

        [StringFormatMethod("format")]
        public void Debug([NotNull]string format, [NotNull]params object[] values)
        {
            Log(LogLevel.Debug, format, values);
        }

        [StringFormatMethod("format")]
        public void Info([NotNull]string format, [NotNull]params object[] values)
        {
            Log(LogLevel.Info, format, values);
        }

        [StringFormatMethod("format")]
        public void Warn([NotNull]string format, [NotNull]params object[] values)
        {
            Log(LogLevel.Warn, format, values);
        }

        [StringFormatMethod("format")]
        public void Error([NotNull]string format, [NotNull]params object[] values)
        {
            Log(LogLevel.Error, format, values);
        }

        public void WarnException([NotNull]string message, [CanBeNull]Exception exception)
        {
            LogException(LogLevel.Warn, message, exception);
        }

        public void ErrorException([NotNull]string message, [CanBeNull]Exception exception)
        {
            LogException(LogLevel.Error, message, exception);
        }

        /// <summary>
        /// The compiler fills name with the calling member's name, so a bare LogCall() inside Start
        /// logs "Start called" at Debug.
        /// </summary>
        public void LogCall([CallerMemberName] string name = null)
        {
            if (name == null) { return; }
            Log(LogLevel.Debug, "{0} called", name);
        }
    }
}
