/*
 * Converts between TimeSpan and whole counts of units that are factor seconds long.
 */
using System;

namespace Renrozo.Desktop
{
    public class TimeSpanToIntConverter
    {
        /// <summary>
        /// Truncates toward zero: 90 s with factor 60 gives 1, which converts back to 60 s.
        /// </summary>
        public static int GetIntFromTimespan(TimeSpan timespan, int factor) => (int)(timespan.TotalSeconds / factor);

        public static TimeSpan? GetTimeSpanFromInt(int? int32value, int factor) => int32value is null ? null : TimeSpan.FromSeconds(int32value.Value * factor);

        public static TimeSpan? GetTimeSpanFromLong(long? int64value, int factor) => int64value is null ? null : TimeSpan.FromSeconds(int64value.Value * factor);
    }
}
