using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that recurs on the wall clock of a time zone, such as every day at 02:30 or every 15 minutes; it
    /// gives the occurrence that follows or precedes a UTC time.
    /// </summary>
    /// <remarks>
    /// Periods of a day or more (daily, weekly, monthly, yearly) occur once on each of their local dates: when the
    /// clocks skip their local time (spring forward) they occur as far after the change as the time is after the
    /// last valid one (02:30 in a zone jumping from 02:00 to 03:00 gives 03:30), and when the clocks go through
    /// their local time twice (fall back) they occur at the first pass. Shorter periods (hour, minute, second)
    /// occur at every instant whose wall clock reads one of their times: a skipped reading gives none, a repeated
    /// one gives two, so an hourly period still occurs every hour of elapsed time across the changes.
    /// </remarks>
    public abstract class RecurringPeriod
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringPeriod"/> class.
        /// </summary>
        protected RecurringPeriod()
        {
        }

        /// <summary>
        /// Gets the first occurrence strictly after a time.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone whose wall clock the period follows.</param>
        /// <returns>The UTC time of the next occurrence, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeZone"/> is <see langword="null"/>.</exception>
        public abstract DateTime GetNext(DateTime time, TimeZoneInfo timeZone);

        /// <summary>
        /// Gets the last occurrence strictly before a time.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone whose wall clock the period follows.</param>
        /// <returns>The UTC time of the previous occurrence, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeZone"/> is <see langword="null"/>.</exception>
        public abstract DateTime GetPrevious(DateTime time, TimeZoneInfo timeZone);

        /// <summary>
        /// Gets the first occurrence strictly after a time, for a period that occurs once on each of its local
        /// dates.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="floor">Gives the last local occurrence at or before a local time.</param>
        /// <param name="shift">Gives the local occurrence a number of occurrences after (or, when negative, before) a local occurrence.</param>
        /// <returns>The UTC time of the next occurrence.</returns>
        protected static DateTime GetNextLocalOccurrence(DateTime time, TimeZoneInfo timeZone, Func<DateTime, DateTime> floor, Func<DateTime, int, DateTime> shift)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            DateTime utc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
            // Occurrences are a day or more apart and a clock change moves one by an hour or two at most, so the
            // occurrences before the floor are all before the time: the search starts at the floor.
            DateTime occurrence = floor(ToLocal(utc, timeZone));
            while (true)
            {
                DateTime occurrenceUtc = occurrence.ConvertTimeToUtcWithDaylightSavings(timeZone, true);
                if (occurrenceUtc > utc)
                {
                    return occurrenceUtc;
                }

                occurrence = shift(occurrence, 1);
            }
        }

        /// <summary>
        /// Gets the last occurrence strictly before a time, for a period that occurs once on each of its local
        /// dates.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="floor">Gives the last local occurrence at or before a local time.</param>
        /// <param name="shift">Gives the local occurrence a number of occurrences after (or, when negative, before) a local occurrence.</param>
        /// <returns>The UTC time of the previous occurrence.</returns>
        protected static DateTime GetPreviousLocalOccurrence(DateTime time, TimeZoneInfo timeZone, Func<DateTime, DateTime> floor, Func<DateTime, int, DateTime> shift)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            DateTime utc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
            // The occurrence after the floor can already be past when the time is in the second pass of a
            // repeated hour, so the search starts there and goes back.
            DateTime occurrence = shift(floor(ToLocal(utc, timeZone)), 1);
            while (true)
            {
                DateTime occurrenceUtc = occurrence.ConvertTimeToUtcWithDaylightSavings(timeZone, true);
                if (occurrenceUtc < utc)
                {
                    return occurrenceUtc;
                }

                occurrence = shift(occurrence, -1);
            }
        }

        /// <summary>
        /// Gets the first instant strictly after a time whose wall clock reads a whole number of periods past the
        /// offset, counted from midnight; the period divides a day.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="period">The period.</param>
        /// <param name="offset">The offset of the occurrences within the period.</param>
        /// <returns>The UTC time of the next occurrence.</returns>
        protected static DateTime GetNextAlignedOccurrence(DateTime time, TimeZoneInfo timeZone, TimeSpan period, TimeSpan offset)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            DateTime utc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
            TimeSpan utcOffset = timeZone.GetUtcOffset(utc);
            DateTime candidate = NextAligned(utc, utcOffset, period, offset);
            TimeSpan candidateOffset = timeZone.GetUtcOffset(candidate);
            if (candidateOffset == utcOffset)
            {
                return candidate;
            }

            // The clocks change before the candidate: the answer follows the new offset and comes at or after
            // the change.
            candidate = NextAligned(utc, candidateOffset, period, offset);
            while (timeZone.GetUtcOffset(candidate) != candidateOffset)
            {
                candidate = candidate.Add(period);
            }

            return candidate;
        }

        /// <summary>
        /// Gets the last instant strictly before a time whose wall clock reads a whole number of periods past the
        /// offset, counted from midnight; the period divides a day.
        /// </summary>
        /// <param name="time">A UTC time.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="period">The period.</param>
        /// <param name="offset">The offset of the occurrences within the period.</param>
        /// <returns>The UTC time of the previous occurrence.</returns>
        protected static DateTime GetPreviousAlignedOccurrence(DateTime time, TimeZoneInfo timeZone, TimeSpan period, TimeSpan offset)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            DateTime utc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
            TimeSpan utcOffset = timeZone.GetUtcOffset(utc);
            DateTime candidate = PreviousAligned(utc, utcOffset, period, offset);
            TimeSpan candidateOffset = timeZone.GetUtcOffset(candidate);
            if (candidateOffset == utcOffset)
            {
                return candidate;
            }

            // The clocks change after the candidate: the answer follows the old offset and comes before the change.
            candidate = PreviousAligned(utc, candidateOffset, period, offset);
            while (timeZone.GetUtcOffset(candidate) != candidateOffset)
            {
                candidate = candidate.Subtract(period);
            }

            return candidate;
        }

        /// <summary>
        /// Converts a UTC time to the wall clock of a time zone.
        /// </summary>
        private static DateTime ToLocal(DateTime utc, TimeZoneInfo timeZone)
        {
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Gets the first UTC time strictly after <paramref name="utc"/> that reads, at a fixed UTC offset, a whole
        /// number of periods past the offset.
        /// </summary>
        private static DateTime NextAligned(DateTime utc, TimeSpan utcOffset, TimeSpan period, TimeSpan offset)
        {
            long remainder = Modulo(utc.Ticks + utcOffset.Ticks - offset.Ticks, period.Ticks);
            return new DateTime(utc.Ticks - remainder + period.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Gets the last UTC time strictly before <paramref name="utc"/> that reads, at a fixed UTC offset, a whole
        /// number of periods past the offset.
        /// </summary>
        private static DateTime PreviousAligned(DateTime utc, TimeSpan utcOffset, TimeSpan period, TimeSpan offset)
        {
            long remainder = Modulo(utc.Ticks + utcOffset.Ticks - offset.Ticks, period.Ticks);
            return new DateTime(utc.Ticks - (remainder == 0 ? period.Ticks : remainder), DateTimeKind.Utc);
        }

        /// <summary>
        /// Gives the remainder of a division, from zero up to the divisor.
        /// </summary>
        private static long Modulo(long value, long divisor)
        {
            long remainder = value % divisor;
            return remainder < 0 ? remainder + divisor : remainder;
        }
    }
}
