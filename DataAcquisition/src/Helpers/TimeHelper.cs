using System;

namespace DataAcquisition.Helpers
{
    /// <summary>
    /// Time conversions.
    /// </summary>
    public static class TimeHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC (C time_t style, with fractions).
        /// </summary>
        public static double DateTimeToCTime(DateTime time)
        {
            return (time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
