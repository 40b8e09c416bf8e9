using System;
using System.Globalization;
using System.Text;

namespace BridaVo.Helpers
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Canonic form [-][d.]hh:mm:ss[.fff], with fractionDigits (0 to 7) digits of the second
        /// kept and the rest cut off. For example 1 day, 2 h, 3 min and 4.5678 s with 2 digits
        /// gives "1.02:03:04.56".
        /// </summary>
        public static string ToCanonicString(this TimeSpan timeSpan, int fractionDigits = 0)
        {
            fractionDigits = Math.Max(0, Math.Min(7, fractionDigits));

            var builder = new StringBuilder();
            if (timeSpan < TimeSpan.Zero)
            {
                builder.Append('-');
                timeSpan = timeSpan == TimeSpan.MinValue ? TimeSpan.MaxValue : timeSpan.Negate();
            }

            if (timeSpan.Days > 0)
            {
                builder.Append(timeSpan.Days.ToString(CultureInfo.InvariantCulture)).Append('.');
            }

            builder.Append(timeSpan.Hours.ToString("00", CultureInfo.InvariantCulture)).Append(':')
                   .Append(timeSpan.Minutes.ToString("00", CultureInfo.InvariantCulture)).Append(':')
                   .Append(timeSpan.Seconds.ToString("00", CultureInfo.InvariantCulture));

            if (fractionDigits > 0)
            {
                // Ticks within the second, as seven digits, cut to the requested length.
                long fraction = timeSpan.Ticks % TimeSpan.TicksPerSecond;
                builder.Append('.').Append(fraction.ToString("0000000", CultureInfo.InvariantCulture).Substring(0, fractionDigits));
            }

            return builder.ToString();
        }

        /// <summary>
        /// A missing time span is shown as "-".
        /// </summary>
        public static string ToCanonicString(this TimeSpan? timeSpan, int fractionDigits = 0)
        {
            return timeSpan.HasValue ? timeSpan.Value.ToCanonicString(fractionDigits) : "-";
        }
    }
}
