using System;

namespace Renrozo
{
    public static class TimeUtility
    {
        /// <summary>
        /// 시간 데이터를 재생에 필요한 문자열로 변환합니다.
        /// </summary>
        /// <param name="value">시간 데이터</param>
        /// <returns>문자열</returns>
        public static string ToPlaybackString(this TimeSpan value)
        {
            int hours = value.Hours;
            // Days are folded into hours, so 1 day 2 h shows as 26 rather than wrapping at 24.
            string hour = (value.Days * 24 + hours).ToString(a.xt.똣());
            string minute = value.Minutes.ToString(a.xt.똣());
            string second = value.Seconds.ToString(a.xt.똣());
            return hour + a.xt.똙() + minute + a.xt.똙() + second;
        }

        /// <summary>
        /// 시간 데이터를 재생에 필요한 문자열로 변환합니다.
        /// </summary>
        /// <param name="value">시간 데이터</param>
        /// <returns>문자열</returns>
        public static (string, string, string) ToPlaybackParts(this TimeSpan value)
        {
            int hours = value.Hours;
            string hour = (value.Days * 24 + hours).ToString(a.xt.똣());
            string minute = value.Minutes.ToString(a.xt.똣());
            string second = value.Seconds.ToString(a.xt.똣());
            return (hour, minute, second);
        }

        /// <summary>
        /// 시간 데이터를 약식 문자열로 변환합니다.
        /// </summary>
        /// <param name="value">시간 데이터</param>
        /// <returns>문자열</returns>
        public static string ToHoursString(this TimeSpan value)
        {
            // Rounding toward zero truncates, e.g. 1.99 hours shows as 1.9, not 2.0.
            return Math.Round(value.TotalHours, 1, MidpointRounding.ToZero).ToString(a.xt.똾());
        }

        public static string ToMinutesString(this TimeSpan value)
        {
            return Math.Round(value.TotalMinutes, 1, MidpointRounding.ToZero).ToString(a.xt.똾());
        }

        public static string ToSecondsString(this TimeSpan value)
        {
            // Seconds are formatted without rounding.
            return value.TotalSeconds.ToString(a.xt.똾());
        }
    }
}
