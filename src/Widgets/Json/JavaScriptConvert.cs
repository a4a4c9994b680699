/*
 * Converts between DateTime and JavaScript ticks, counted from a UTC epoch field so that local
 * times and UTC times map alike.
 */
using System;

namespace BrivaTec.Widgets.Json
{
    /// <summary>
    /// JavaScript ticks: milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static class JavaScriptConvert
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ConvertDateTimeToJavaScriptTicks(DateTime dateTime)
        {
            // Local times are moved to UTC first, and integer division drops sub-millisecond
            // ticks: 15,000 ticks past the epoch give 1.
            return (dateTime.ToUniversalTime().Ticks - _epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime ConvertJavaScriptTicksToDateTime(long javaScriptTicks)
        {
            // The result keeps the epoch's Utc kind.
            return _epoch.AddMilliseconds(javaScriptTicks);
        }
    }
}
