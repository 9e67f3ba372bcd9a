using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Date helpers: UTC bounds rounded to the second, clamped arithmetic and period rounding.
    /// </summary>
    /// <remarks>
    /// Time series work with UTC dates in whole seconds, so the bounds given here have no sub-second part.
    /// </remarks>
    public static class DateTimeHelper
    {
        /// <summary>
        /// ISO 8601 format of a date and time with its offset (<c>Z</c> for UTC), for example <c>2024-05-01T08:30:00Z</c>.
        /// Sub-second digits are written only when present, and are optional when parsing.
        /// </summary>
        public const string Iso8601Format = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK";

        /// <summary>
        /// Gets the smallest date, marked as UTC.
        /// </summary>
        public static DateTime UtcMinValue { get; } = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>
        /// Gets the smallest UTC date in whole seconds (equal to <see cref="UtcMinValue"/>).
        /// </summary>
        public static DateTime UtcMinValueInSeconds { get; } = UtcMinValue;

        /// <summary>
        /// Gets the largest UTC date in whole seconds: 9999-12-31 23:59:59.
        /// </summary>
        public static DateTime UtcMaxValueInSeconds { get; } =
            new DateTime(DateTime.MaxValue.Ticks - (DateTime.MaxValue.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);

        /// <summary>
        /// Gets the current UTC date and time, truncated to the second.
        /// </summary>
        /// <remarks>
        /// This must stay a public static property: <see cref="MemberPath"/> reads it by name through reflection.
        /// </remarks>
        public static DateTime UtcNowInSeconds
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                return new DateTime(now.Ticks - (now.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Adds a duration to a date; a result past the largest date in whole seconds
        /// (<see cref="UtcMaxValueInSeconds"/>) is clamped to it, and one before <see cref="DateTime.MinValue"/> to that value,
        /// instead of overflowing. The kind of <paramref name="dateTime"/> is kept.
        /// </summary>
        /// <param name="dateTime">The date.</param>
        /// <param name="value">The duration to add; it may be negative.</param>
        /// <returns>The clamped sum.</returns>
        public static DateTime AddWithoutExceedMaxValue(this DateTime dateTime, TimeSpan value)
        {
            return AddClamped(dateTime, value.Ticks);
        }

        /// <summary>
        /// Subtracts a duration from a date; a result before <see cref="DateTime.MinValue"/> is clamped to it, and one past
        /// the largest date in whole seconds (<see cref="UtcMaxValueInSeconds"/>) to that value, instead of overflowing.
        /// The kind of <paramref name="dateTime"/> is kept.
        /// </summary>
        /// <param name="dateTime">The date.</param>
        /// <param name="value">The duration to subtract; it may be negative.</param>
        /// <returns>The clamped difference.</returns>
        public static DateTime SubtractWithoutExceedMinValue(this DateTime dateTime, TimeSpan value)
        {
            if (value.Ticks == long.MinValue)
            {
                // Its negation does not fit in a long; it exceeds the whole DateTime range anyway.
                return AddClamped(dateTime, long.MaxValue);
            }

            return AddClamped(dateTime, -value.Ticks);
        }

        /// <summary>
        /// Sets the kind of an optional date without converting it.
        /// </summary>
        /// <param name="value">The date, possibly <see langword="null"/>.</param>
        /// <param name="kind">The kind to set.</param>
        /// <returns>The date with the given kind; <see langword="null"/> when <paramref name="value"/> is <see langword="null"/>.</returns>
        public static DateTime? SpecifyKind(DateTime? value, DateTimeKind kind)
        {
            return value.HasValue ? DateTime.SpecifyKind(value.Value, kind) : null;
        }

        /// <summary>
        /// Tells whether a date is marked as UTC.
        /// </summary>
        /// <param name="value">The date.</param>
        /// <returns><see langword="true"/> when <see cref="DateTime.Kind"/> is <see cref="DateTimeKind.Utc"/>.</returns>
        public static bool IsUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc;
        }

        /// <summary>
        /// Tells whether a date has a part below the second.
        /// </summary>
        /// <param name="value">The date.</param>
        /// <returns><see langword="true"/> when <paramref name="value"/> is not a whole number of seconds.</returns>
        public static bool HasMilliseconds(DateTime value)
        {
            return value.Ticks % TimeSpan.TicksPerSecond != 0;
        }

        /// <summary>
        /// Rounds a date down to the start of its period. Periods are counted from <see cref="DateTime.MinValue"/>
        /// (a Monday at midnight) shifted by <paramref name="offset"/>; for example, with a one-day period and a 6-hour
        /// offset, 2024-05-01 03:00 gives 2024-04-30 06:00 and 2024-05-01 07:00 gives 2024-05-01 06:00.
        /// The kind of <paramref name="dateTime"/> is kept.
        /// </summary>
        /// <param name="dateTime">The date to round.</param>
        /// <param name="period">The period; it must be greater than zero.</param>
        /// <param name="offset">The offset of the period starts.</param>
        /// <returns>The start of the period holding <paramref name="dateTime"/>, clamped to <see cref="DateTime.MinValue"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="period"/> is zero or negative.</exception>
        public static DateTime Round(DateTime dateTime, TimeSpan period, TimeSpan offset)
        {
            ValidationHelper.IsGreaterThan(period, TimeSpan.Zero, nameof(period));

            long shifted = dateTime.Ticks - offset.Ticks;
            long remainder = shifted % period.Ticks;
            if (remainder < 0)
            {
                remainder += period.Ticks;
            }

            long ticks = dateTime.Ticks - remainder;
            return new DateTime(Math.Max(ticks, DateTime.MinValue.Ticks), dateTime.Kind);
        }

        /// <summary>
        /// Converts a local time of a time zone to UTC, also where daylight saving time makes the local time
        /// skipped or repeated. A skipped time (the clocks jump from 02:00 to 03:00, the time is 02:30) gives, going
        /// forward, the instant after the jump that reads as much past it (03:30) and, going backward, the instant
        /// before the jump that reads as much before it (01:30). A repeated time gives its first instant going
        /// forward and its last one going backward.
        /// </summary>
        /// <param name="dateTime">A local date and time of <paramref name="timeZone"/>; its kind is ignored.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="isForward"><see langword="true"/> when the time was reached by moving forward in time.</param>
        /// <returns>The UTC date and time, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeZone"/> is <see langword="null"/>.</exception>
        public static DateTime ConvertTimeToUtcWithDaylightSavings(this DateTime dateTime, TimeZoneInfo timeZone, bool isForward)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            DateTime local = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            TimeSpan offset;
            if (timeZone.IsInvalidTime(local))
            {
                // The offsets in force a few hours before and after the jump; a jump never lasts that long.
                TimeSpan before = timeZone.GetUtcOffset(local.AddHours(-3));
                TimeSpan after = timeZone.GetUtcOffset(local.AddHours(3));
                offset = isForward ? before : after;
            }
            else if (timeZone.IsAmbiguousTime(local))
            {
                // The larger offset is the one of the first pass.
                TimeSpan[] offsets = timeZone.GetAmbiguousTimeOffsets(local);
                offset = isForward ? offsets.Max() : offsets.Min();
            }
            else
            {
                offset = timeZone.GetUtcOffset(local);
            }

            return DateTime.SpecifyKind(local - offset, DateTimeKind.Utc);
        }

        /// <summary>
        /// Adds ticks to a date, clamping the result to [<see cref="DateTime.MinValue"/>, <see cref="UtcMaxValueInSeconds"/>]
        /// (a date already above the upper bound is not moved down by a positive addition).
        /// </summary>
        private static DateTime AddClamped(DateTime dateTime, long ticks)
        {
            long maxTicks = UtcMaxValueInSeconds.Ticks;
            if (ticks > 0 && dateTime.Ticks > maxTicks - ticks)
            {
                return new DateTime(Math.Max(maxTicks, dateTime.Ticks), dateTime.Kind);
            }

            if (ticks < 0 && ticks < -dateTime.Ticks)
            {
                return new DateTime(DateTime.MinValue.Ticks, dateTime.Kind);
            }

            return new DateTime(dateTime.Ticks + ticks, dateTime.Kind);
        }
    }
}
