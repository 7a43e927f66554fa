/*
 * A custom formatter for string.Format: GetFormat hands itself out as the ICustomFormatter. Format
 * turns a number given with the "fs" format into a size in powers of 1024, up to TB. Any other
 * format or argument is formatted as usual with the current culture.
 */
using System;
using System.Globalization;

namespace IxsaZo.Streaming
{
    /// <summary>
    /// Formats a byte count given with the "fs" format as a readable size, such as "1.5 MB".
    /// </summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format != "fs" || arg == null || arg is string || !(arg is IConvertible))
            {
                return arg is IFormattable formattable
                    ? formattable.ToString(format, CultureInfo.CurrentCulture)
                    : arg?.ToString() ?? string.Empty;
            }

            var size = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
            var unit = 0;
            // Examples: 1536 gives "1.5 KB" through "{0:0.#}", and 1000 stays "1000 B". Sizes past
            // TB stay in TB, so 2^51 bytes gives "2048 TB".
            while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", size, Units[unit])
                : string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1}", size, Units[unit]);
        }
    }
}
