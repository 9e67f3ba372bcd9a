using System;
using System.Globalization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A closed interval of time with both bounds given: from <see cref="Start"/> to <see cref="End"/>, both
    /// included. Instances are immutable.
    /// </summary>
    public sealed class FiniteIntervalTime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FiniteIntervalTime"/> class.
        /// </summary>
        /// <param name="start">The first time of the interval.</param>
        /// <param name="end">The last time of the interval; it cannot be before <paramref name="start"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="end"/> is before <paramref name="start"/>.</exception>
        public FiniteIntervalTime(DateTime start, DateTime end)
        {
            ValidationHelper.IsLessOrEqualThan(start, end, nameof(start));

            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets the first time of the interval.
        /// </summary>
        /// <value>The start, included.</value>
        public DateTime Start { get; }

        /// <summary>
        /// Gets the last time of the interval.
        /// </summary>
        /// <value>The end, included.</value>
        public DateTime End { get; }

        /// <summary>
        /// Gives the smallest interval that holds two intervals: from the earlier start to the later end.
        /// </summary>
        /// <param name="first">An interval.</param>
        /// <param name="second">Another interval.</param>
        /// <returns>The interval that covers both.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="first"/> or <paramref name="second"/> is <see langword="null"/>.</exception>
        public static FiniteIntervalTime Merge(FiniteIntervalTime first, FiniteIntervalTime second)
        {
            ValidationHelper.IsNotNull(first, nameof(first));
            ValidationHelper.IsNotNull(second, nameof(second));

            return new FiniteIntervalTime(first.Start < second.Start ? first.Start : second.Start,
                                          first.End > second.End ? first.End : second.End);
        }

        /// <summary>
        /// Tells whether this interval and another one share at least one time; intervals that only touch at a
        /// bound do.
        /// </summary>
        /// <param name="other">The other interval.</param>
        /// <returns><see langword="true"/> when the intervals overlap or touch.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <see langword="null"/>.</exception>
        public bool IntersectsWith(FiniteIntervalTime other)
        {
            ValidationHelper.IsNotNull(other, nameof(other));

            return Start <= other.End && other.Start <= End;
        }

        /// <summary>
        /// Returns the interval as <c>[start, end]</c>, both in ISO 8601.
        /// </summary>
        /// <returns>The interval as text.</returns>
        public override string ToString()
        {
            return "[" + Start.ToString(DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture) + ", "
                + End.ToString(DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture) + "]";
        }
    }
}
