/*
 * Configures how far an instant compute method reads one input series before and after each
 * compute time. Each side is set either as a fixed duration, through the base Setup methods, or as
 * a recurring period plus offset stored here. The fluent methods validate their arguments, then
 * call CheckBeforeParameters or CheckAfterParameters so that one side never mixes both styles.
 * GetBeforeDuration and GetAfterDuration turn whichever style was chosen into a concrete span for
 * a given time.
 */
namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using FendaVia.Em2s.ComputeMethods;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.DataAnnotations;
    using FendaVia.Em2s.Diagnostics;

    /// <summary>
    /// Defines the input window configuration coming for a time series input for the compute method.
    /// </summary>
    internal sealed class InstantComputeMethodConfigurationInputWindow : ComputeMethodConfigurationInputWindow, IInstantComputeMethodConfigurationInputWindow
    {
        /// <summary>
        /// The third base argument is fixed to true, while the periodic window passes its own
        /// fluentApi flag through.
        /// </summary>
        public InstantComputeMethodConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input)
            : base(timeSeries, input, true)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(input, "input");
        }

        /// <summary>
        /// Stays null until the period overload of TakeBefore sets it. A non-null value makes
        /// GetBeforeDuration ignore BeforeDuration.
        /// </summary>
        public RecurringPeriod BeforeDurationPeriod { get; private set; }

        public TimeSpan BeforeDurationPeriodOffset { get; private set; }

        public RecurringPeriod AfterDurationPeriod { get; private set; }

        public TimeSpan AfterDurationPeriodOffset { get; private set; }

        /// <summary>
        /// With a period, the span runs back from time to the calendar's current boundary, then
        /// adds the offset. For example, if GetCurrent returns 08:00 for 14:30 and the offset is 1
        /// h, the result is 7 h 30 min.
        /// </summary>
        public override TimeSpan GetBeforeDuration(DateTime time)
        {
            if (this.BeforeDurationPeriod == null)
            {
                return BeforeDuration;
            }

            // A new calendar is built on every call from the series' time service, so nothing is
            // cached between calls.
            var timeService = this.timeSeries.ServiceProviderInternal.TryGetService<ITimeService>();
            var calendar = new RecurrentPeriodCalendar(this.BeforeDurationPeriod, timeService);
            return time - calendar.GetCurrent(time) + this.BeforeDurationPeriodOffset;
        }

        public override TimeSpan GetAfterDuration(DateTime time)
        {
            if (this.AfterDurationPeriod == null)
            {
                return AfterDuration;
            }

            var timeService = this.timeSeries.ServiceProviderInternal.TryGetService<ITimeService>();
            var calendar = new RecurrentPeriodCalendar(this.AfterDurationPeriod, timeService);
            // For example, if GetNext returns 18:00 for 14:30 and the offset is zero, the after
            // duration is 3 h 30 min.
            return calendar.GetNext(time) - time + this.AfterDurationPeriodOffset;
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.IncludeBeginningDataSample()
        {
            return (IInstantComputeMethodConfigurationInputWindow)SetupIncludeBeginningDataSample();
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.IncludeEndingDataSample()
        {
            return (IInstantComputeMethodConfigurationInputWindow)SetupIncludeEndingDataSample();
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.TakeBefore(TimeSpan duration)
        {
            // Zero is accepted, and the duration must have no millisecond part.
            ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero, "duration");
            ValidationHelper.HasNoMillisecond(duration, "duration");

            // Passing true throws if a recurring period is already set for the before side.
            CheckBeforeParameters(true);
            return (IInstantComputeMethodConfigurationInputWindow)SetupTakeBefore(duration);
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.TakeAfter(TimeSpan duration)
        {
            ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero, "duration");
            ValidationHelper.HasNoMillisecond(duration, "duration");

            CheckAfterParameters(true);
            return (IInstantComputeMethodConfigurationInputWindow)SetupTakeAfter(duration);
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.TakeBefore(RecurringPeriod period, TimeSpan offset)
        {
            ValidationHelper.IsNotNull(period, "period");

            // Passing false throws only if BeforeDuration is already positive, so an earlier
            // TakeBefore(TimeSpan.Zero) does not block a period.
            CheckIsEditable();
            CheckBeforeParameters(false);

            BeforeDurationPeriod = period;
            BeforeDurationPeriodOffset = offset;

            return this;
        }

        /// <inheritdoc/>
        IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfigurationInputWindow.TakeAfter(RecurringPeriod period, TimeSpan offset)
        {
            ValidationHelper.IsNotNull(period, "period");

            CheckIsEditable();
            CheckAfterParameters(false);

            AfterDurationPeriod = period;
            AfterDurationPeriodOffset = offset;

            return this;
        }

        /// <summary>
        /// The useTimeSpan flag names the style the caller is about to set, and the check throws if
        /// the other style is already present. For example, after TakeBefore(period, offset), a
        /// later TakeBefore(2 h) throws here.
        /// </summary>
        private void CheckBeforeParameters(bool useTimeSpan)
        {
            if ((useTimeSpan && BeforeDurationPeriod != null) ||
                (!useTimeSpan && BeforeDuration > TimeSpan.Zero))
            {
                throw new InvalidInputWindowConfigurationException("You cannot set a duration before with both a timespan and a recurring period.");
            }
        }

        private void CheckAfterParameters(bool useTimeSpan)
        {
            if ((useTimeSpan && AfterDurationPeriod != null) ||
                (!useTimeSpan && AfterDuration > TimeSpan.Zero))
            {
                throw new InvalidInputWindowConfigurationException("You cannot set a duration after with both a timespan and a recurring period.");
            }
        }
    }
}
