/*
 * Gives a periodic compute method a fluent input window for one input series. Each interface
 * method validates its durations, delegates to the base Setup method, and casts the result back to
 * the periodic interface. There is no recurring-period option as in the instant window. The
 * fluentApi flag comes from the caller: PeriodicComputeMethodConfiguration passes false on its
 * non-fluent path and then calls TakeBefore with the calendar's period.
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
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Explicit interface implementation")]
    internal sealed class PeriodicComputeMethodConfigurationInputWindow : ComputeMethodConfigurationInputWindow, IPeriodicComputeMethodConfigurationInputWindow
    {
        public PeriodicComputeMethodConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
            : base(timeSeries, input, fluentApi)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(input, "input");
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationInputWindow IPeriodicComputeMethodConfigurationInputWindow.IncludeBeginningDataSample()
        {
            return (IPeriodicComputeMethodConfigurationInputWindow)SetupIncludeBeginningDataSample();
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationInputWindow IPeriodicComputeMethodConfigurationInputWindow.IncludeEndingDataSample()
        {
            return (IPeriodicComputeMethodConfigurationInputWindow)SetupIncludeEndingDataSample();
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationInputWindow IPeriodicComputeMethodConfigurationInputWindow.TakeBefore(TimeSpan duration)
        {
            // Zero is allowed, and the duration must have no millisecond part.
            ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero);
            ValidationHelper.HasNoMillisecond(duration, "duration");

            // No conflict check is made here, unlike the instant window's TakeBefore.
            return (IPeriodicComputeMethodConfigurationInputWindow)SetupTakeBefore(duration);
        }

        /// <inheritdoc/>
        IPeriodicComputeMethodConfigurationInputWindow IPeriodicComputeMethodConfigurationInputWindow.TakeAfter(TimeSpan duration)
        {
            ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero);
            ValidationHelper.HasNoMillisecond(duration, "duration");

            return (IPeriodicComputeMethodConfigurationInputWindow)SetupTakeAfter(duration);
        }
    }
}
