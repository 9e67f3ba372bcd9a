using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Duration helpers.
    /// </summary>
    public static class TimeSpanHelper
    {
        /// <summary>
        /// Rounds a duration to the nearest whole second, halves away from zero; for example 1.4 s gives 1 s and
        /// 1.5 s gives 2 s.
        /// </summary>
        /// <param name="value">The duration to round.</param>
        /// <returns>The rounded duration, which has no sub-second part.</returns>
        public static TimeSpan RoundToSeconds(this TimeSpan value)
        {
            long remainder = value.Ticks % TimeSpan.TicksPerSecond;
            if (remainder == 0)
            {
                return value;
            }

            long truncated = value.Ticks - remainder;
            if (Math.Abs(remainder) * 2 >= TimeSpan.TicksPerSecond)
            {
                // Away from zero: one more second in the direction of the sign.
                return remainder > 0
                    ? TimeSpan.FromTicks(truncated + TimeSpan.TicksPerSecond)
                    : TimeSpan.FromTicks(truncated - TimeSpan.TicksPerSecond);
            }

            return TimeSpan.FromTicks(truncated);
        }
    }
}
