using System;
using System.Globalization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// An interval of time whose bounds may be open: a <see langword="null"/> <see cref="Start"/> reaches back
    /// without limit and a <see langword="null"/> <see cref="End"/> forward without limit. Given bounds are
    /// included. Instances are immutable.
    /// </summary>
    public sealed class IntervalTime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTime"/> class.
        /// </summary>
        /// <param name="start">The first time of the interval, or <see langword="null"/> for no lower bound.</param>
        /// <param name="end">The last time of the interval, or <see langword="null"/> for no upper bound.</param>
        /// <exception cref="ArgumentOutOfRangeException">Both bounds are given and <paramref name="end"/> is before <paramref name="start"/>.</exception>
        public IntervalTime(DateTime? start, DateTime? end)
        {
            if (start.HasValue && end.HasValue)
            {
                ValidationHelper.IsLessOrEqualThan(start.Value, end.Value, nameof(start));
            }

            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets the first time of the interval.
        /// </summary>
        /// <value>The start, included, or <see langword="null"/> when the interval has no lower bound.</value>
        public DateTime? Start { get; }

        /// <summary>
        /// Gets the last time of the interval.
        /// </summary>
        /// <value>The end, included, or <see langword="null"/> when the interval has no upper bound.</value>
        public DateTime? End { get; }

        /// <summary>
        /// Tells whether this interval and another one share at least one time; intervals that only touch at a
        /// bound do.
        /// </summary>
        /// <param name="other">The other interval.</param>
        /// <returns><see langword="true"/> when the intervals overlap or touch.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <see langword="null"/>.</exception>
        public bool IntersectsWith(IntervalTime other)
        {
            ValidationHelper.IsNotNull(other, nameof(other));

            return (!Start.HasValue || !other.End.HasValue || Start.Value <= other.End.Value)
                && (!other.Start.HasValue || !End.HasValue || other.Start.Value <= End.Value);
        }

        /// <summary>
        /// Returns the interval as <c>[start, end]</c>, both in ISO 8601, an open bound being written <c>...</c>.
        /// </summary>
        /// <returns>The interval as text.</returns>
        public override string ToString()
        {
            return "[" + (Start.HasValue ? Start.Value.ToString(DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture) : "...") + ", "
                + (End.HasValue ? End.Value.ToString(DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture) : "...") + "]";
        }
    }
}
