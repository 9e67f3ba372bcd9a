/*
 * Holds the settings of a periodic compute method: the calendar that yields compute times, the
 * compute mode (EndPeriod unless changed) and an optional rule for an incomplete last period. The
 * period comes either from an explicit IPeriodicCalendar or from a TimeSpan. A TimeSpan builds a
 * UTC standard calendar, which InLocalTime, WithOffset and SetupPeriodOffset then replace with
 * adjusted calendars, and the two styles reject each other. Check fails without a calendar. The
 * sequence methods delegate to the calendar to list compute times between two UTC instants. Input
 * windows created on the non-fluent path look back one standard period by default.
 */
namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using FendaVia.Em2s.ComputeMethods;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.DataAnnotations;
    using FendaVia.Em2s.Diagnostics;
    using Contract = System.Diagnostics.Contracts.ContractReboot;

    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
    internal sealed class PeriodicComputeMethodConfiguration : ComputeMethodConfigurationBase, IPeriodicComputeMethodConfiguration, IPeriodicComputeMethodConfigurationPeriod
    {
        /// <summary>
        /// Set only through SetupTimeComputeMode after construction.
        /// </summary>
        private PeriodicTimeComputeMode computeMode;
        /// <summary>
        /// Null until one of the SetupPeriod overloads runs, and later calls may replace it with a
        /// new calendar instance.
        /// </summary>
        private IPeriodicCalendar calendar;
        /// <summary>
        /// Null means not configured, and in that case CreatePeriodicSequenceTime keeps the flag
        /// its caller passed.
        /// </summary>
        private bool? computeIncompleteLastPeriod;

        public PeriodicComputeMethodConfiguration(TimeSeriesBase timeSeries, IReadOnlyList<TimeSeriesBase> inputTimeSeries)
            : base(timeSeries, inputTimeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(inputTimeSeries, "inputTimeSeries");

            this.computeMode = PeriodicTimeComputeMode.EndPeriod;
        }

        /// <summary>
        /// Gets the computing mode.
        /// </summary>
        /// <value>The compute mode.</value>
        public PeriodicTimeComputeMode ComputeMode
        {
            get
            {
                return this.computeMode;
            }
        }

        /// <summary>
        /// Gets the calendar.
        /// </summary>
        /// <value>The calendar.</value>
        public IPeriodicCalendar Calendar
        {
            get
            {
                return calendar;
            }
        }

        public bool? ComputeIncompleteLastPeriod
        {
            get
            {
                return computeIncompleteLastPeriod;
            }
        }

        /// <summary>
        /// Gets the service provider.
        /// </summary>
        public FendaVia.Em2s.IServiceProvider ServiceProvider
        {
            get
            {
                return this.TimeSeries.ServiceProviderInternal;
            }
        }

        /// <summary>
        /// The cast holds because CreateConfigurationInputWindow below returns a
        /// PeriodicComputeMethodConfigurationInputWindow in both of its branches.
        /// </summary>
        public new PeriodicComputeMethodConfigurationInputWindow GetInputWindow(TimeSeriesBase input)
        {
            ValidationHelper.IsNotNull(input, "input");
            return (PeriodicComputeMethodConfigurationInputWindow)base.GetInputWindow(input);
        }

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
        [Obsolete("Use the SetupInputWindow(TimeSeriesBase<TValue>) method instead with the fluent configuration.")]
        void IPeriodicComputeMethodConfiguration.SetupInputWindow<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSpan timeWindow, bool includeBeginningDataSample, bool includeEndingDataSample)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            // Unlike the fluent TakeBefore, this legacy path rejects a zero window.
            Contract.Requires<ArgumentException>(timeWindow > TimeSpan.Zero);
            SetupInputWindow(timeSeries, timeWindow, includeBeginningDataSample, includeEndingDataSample);
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationInputWindow IPeriodicComputeMethodConfiguration.SetupInputWindow<TValue>(TimeSeriesBase<TValue> input)
        {
            ValidationHelper.IsNotNull(input, "input");
            return (IPeriodicComputeMethodConfigurationInputWindow)SetupInputWindow(input);
        }

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
        void IPeriodicComputeMethodConfiguration.SetupPeriod(IPeriodicCalendar calendar)
        {
            ValidationHelper.IsNotNull(calendar, "calendar");

            CheckIsEditable();

            // Only a standard calendar blocks this, so one explicit calendar may replace another.
            if (this.calendar is IStandardPeriodicCalendar)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesPeriodicComputeMethodPeriodAlreadyConfigured);
            }

            this.calendar = calendar;
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationPeriod IPeriodicComputeMethodConfiguration.SetupPeriod(TimeSpan period)
        {
            Contract.Requires<ArgumentException>(period > TimeSpan.Zero);

            CheckIsEditable();

            // A standard calendar may be replaced by calling this again, but the new one has a
            // zero offset and UTC time, dropping earlier offset or local-time settings.
            if (calendar != null && !(calendar is IStandardPeriodicCalendar))
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesPeriodicComputeMethodCalendarAlreadyConfigured.FormatCurrentUICulture(calendar));
            }

            // The method returns this so that InLocalTime and WithOffset can chain on the new
            // calendar.
            calendar = new UtcStandardTimePeriodicCalendar(period, TimeSpan.Zero);
            return this;
        }

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
        void IPeriodicComputeMethodConfiguration.SetupPeriodOffset(TimeSpan offset)
        {
            Contract.Requires<ArgumentException>(offset >= TimeSpan.Zero);

            CheckIsEditable();

            // The offset needs a period first, and only a standard calendar can carry an offset.
            if (calendar == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesPeriodicComputeMethodPeriodMustBeConfiguredBeforeOffset);
            }

            var standardCalendar = this.calendar as IStandardPeriodicCalendar;

            if (standardCalendar == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesPeriodicComputeMethodOffsetCannotBeConfiguredWithExplicitCalendar);
            }

            // SetupOffset's return value is stored, so the field must be reassigned for the offset
            // to take effect.
            this.calendar = standardCalendar.SetupOffset(offset);
        }

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
        void IPeriodicComputeMethodConfiguration.SetupTimeComputeMode(PeriodicTimeComputeMode computeMode)
        {
            ValidationHelper.IsDefined(computeMode, "computeMode");

            CheckIsEditable();
            this.computeMode = computeMode;
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationPeriod IPeriodicComputeMethodConfigurationPeriod.InLocalTime(ITimeService timeService)
        {
            CheckIsEditable();

            // An already local calendar is kept as it is, and the passed time service is not used.
            if (calendar is LocalStandardTimePeriodicCalendar)
            {
                return this;
            }

            // The cast expects the UTC calendar created by SetupPeriod(TimeSpan). Its period and
            // offset carry over to the new local calendar.
            var standardCalendar = (UtcStandardTimePeriodicCalendar)calendar;
            calendar = new LocalStandardTimePeriodicCalendar(standardCalendar.Period, standardCalendar.Offset, timeService);
            return this;
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationPeriod IPeriodicComputeMethodConfigurationPeriod.WithOffset(TimeSpan offset)
        {
            CheckIsEditable();

            // The cast goes to the standard interface, so this works on a UTC or a local standard
            // calendar.
            calendar = ((IStandardPeriodicCalendar)calendar).SetupOffset(offset);
            return this;
        }

        IPeriodicComputeMethodConfigurationPeriod IPeriodicComputeMethodConfigurationPeriod.WithComputeWhenLastPeriodIsComplete()
        {
            CheckIsEditable();

            // Setting false makes CreatePeriodicSequenceTime ignore its caller's flag in favour of
            // complete periods only.
            computeIncompleteLastPeriod = false;
            return this;
        }

        IPeriodicComputeMethodConfigurationPeriod IPeriodicComputeMethodConfigurationPeriod.WithComputeWhenLastPeriodIsIncomplete()
        {
            CheckIsEditable();

            computeIncompleteLastPeriod = true;
            return this;
        }

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
        public override void Check()
        {
            // The series name and id go into the message. The base checks run only once a calendar
            // exists.
            if (calendar == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.NoPeriodForPeriodicComputeMethod.FormatCurrentCulture(TimeSeries.Name, TimeSeries.Id));
            }

            base.Check();
        }

        public IEnumerable<DateTime> CreatePeriodicSequenceTime(DateTime startTime, DateTime endTime, bool includeIncompleteLastPeriodIfNotConfigured)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);

            // A configured value wins over the argument. For example, a caller passing true after
            // WithComputeWhenLastPeriodIsComplete gets false.
            if (this.ComputeIncompleteLastPeriod.HasValue)
            {
                includeIncompleteLastPeriodIfNotConfigured = this.ComputeIncompleteLastPeriod.Value;
            }

            return this.Calendar.CreatePeriodicSequenceTime(startTime, endTime, includeIncompleteLastPeriodIfNotConfigured);
        }

        public DateTime? GetFirstPeriod(DateTime startTime, DateTime endTime, bool includeIncompleteLastPeriodIfNotConfigured)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);

            // This path uses the caller's flag directly, bypassing the configured override, and
            // Take(1) stops the calendar enumeration after the first time.
            var dateTimes = this.Calendar.CreatePeriodicSequenceTime(startTime, endTime, includeIncompleteLastPeriodIfNotConfigured).Take(1).ToArray();

            if (dateTimes.Length == 0)
            {
                return null;
            }

            return dateTimes[0];
        }

        public DateTime? GetLastPeriod(DateTime startTime, DateTime endTime, bool includeIncompleteLastPeriodIfNotConfigured)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);

            // The override applies here. If it leaves no times, GetFirstPeriod retries with the
            // caller's unadjusted flag, which may still find one.
            var dateTimes = this.CreatePeriodicSequenceTime(startTime, endTime, includeIncompleteLastPeriodIfNotConfigured).ToArray();

            if (dateTimes.Length == 0)
            {
                return GetFirstPeriod(startTime, endTime, includeIncompleteLastPeriodIfNotConfigured);
            }

            return dateTimes.Last();
        }

        protected override InputTimeSeriesWindowConfigurationBase CreateConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
        {
            if (!fluentApi)
            {
                // If the compute method is configured from an InputTimeSeriesConfiguration, we expect the calendar to be a IStandardPeriodicCalendar,
                // not an explicit calendar
                var standardCalendar = this.calendar as IStandardPeriodicCalendar;

                if (standardCalendar == null)
                {
                    throw new InvalidOperationException(TimeSeriesResources.TimeSeriesWindowAlreadyConfigured);
                }

                // This window is built non-fluent and preset to look back one full period. For
                // example, a 1 h period gives TakeBefore(1 h).
                var configuration = new PeriodicComputeMethodConfigurationInputWindow(timeSeries, input, fluentApi);
                ((IPeriodicComputeMethodConfigurationInputWindow)configuration).TakeBefore(standardCalendar.Period);
                return configuration;
            }

            // The fluent path returns a window with no durations set, and the caller then
            // configures it.
            return new PeriodicComputeMethodConfigurationInputWindow(timeSeries, input, fluentApi);
        }
    }
}
