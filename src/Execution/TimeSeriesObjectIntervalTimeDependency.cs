using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>Compute interval dependency for a <see cref="TimeSeriesBase" />.</summary>
internal sealed class TimeSeriesObjectIntervalTimeDependency : IComputeIntervalTimeDependency
{
    /// <summary><see cref="TimeSeriesObjectConfigurationBase" />.</summary>
    private readonly TimeSeriesObjectConfigurationBase configuration;

    /// <summary><see cref="InputTimeSeriesWindowConfigurationBase" />.</summary>
    private readonly InputTimeSeriesWindowConfigurationBase inputWindowConfiguration;

    /// <summary><see cref="ComputeOptionsBase" />.</summary>
    private readonly ComputeOptionsBase options;

    /// <summary>Initializes a new instance of the <see cref="TimeSeriesObjectIntervalTimeDependency" /> class.</summary>
    /// <param name="configuration"><see cref="configuration" />.</param>
    /// <param name="inputWindowConfiguration"><see cref="inputWindowConfiguration" />.</param>
    /// <param name="options"><see cref="options" />.</param>
    public TimeSeriesObjectIntervalTimeDependency(TimeSeriesObjectConfigurationBase configuration, InputTimeSeriesWindowConfigurationBase inputWindowConfiguration, ComputeOptionsBase options)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
        ValidationHelper.IsNotNull(inputWindowConfiguration, nameof(inputWindowConfiguration));
        ValidationHelper.IsNotNull(options, nameof(options));
        this.configuration = configuration;
        this.inputWindowConfiguration = inputWindowConfiguration;
        this.options = options;
    }

    /// <summary>Direct successor compute interval of a given predecessor compute interval.</summary>
    /// <param name="outputIntervalTime">Predecessor compute interval.</param>
    /// <returns>Successor compute interval.</returns>
    public FiniteIntervalTime GetInputIntervalTime(ComputeIntervalTime outputIntervalTime)
    {
        ValidationHelper.IsNotNull(outputIntervalTime, nameof(outputIntervalTime));
        // Widens the read range backwards by the window's before duration, taken at the interval
        // start, so every input sample the window needs is read; clamped at DateTime.MinValue
        // instead of overflowing.
        DateTime intervalTimeStart = DateTimeHelper.SubtractWithoutExceedMinValue(outputIntervalTime.Start, inputWindowConfiguration.GetBeforeDuration(outputIntervalTime.Start));
        // Widens forward by the after duration taken at the interval end. Example: output [10:00,
        // 11:00] with before 1h and after 15min reads [09:00, 11:15].
        DateTime intervalTimeEnd = DateTimeHelper.AddWithoutExceedMaxValue(outputIntervalTime.End, inputWindowConfiguration.GetAfterDuration(outputIntervalTime.End));
        FiniteIntervalTime intervalTime = new(intervalTimeStart, intervalTimeEnd);
        return intervalTime;
    }

    /// <summary>Direct predecessor compute interval of a given successor compute interval.</summary>
    /// <param name="dependency">Successor compute interval.</param>
    /// <returns>Predecessor compute interval.</returns>
    public FiniteIntervalTime GetOutputIntervalTime(ComputeIntervalTime dependency)
    {
        ValidationHelper.IsNotNull(dependency, nameof(dependency));
        // Inverse of the input mapping: a changed input affects outputs whose after window reaches
        // it, so the start moves back by the after duration, evaluated at the input end.
        DateTime intervalTimeStart = DateTimeHelper.SubtractWithoutExceedMinValue(dependency.Start, inputWindowConfiguration.GetAfterDuration(dependency.End));
        if (configuration.TimeSeries.LastComputeTime is not null)
        {
            // Results after the last compute time were never stored, so the recompute range is
            // pulled back to start there when it is earlier; a later last compute time never
            // shrinks the range.
            if (configuration.TimeSeries.LastComputeTime.Value < intervalTimeStart)
            {
                intervalTimeStart = configuration.TimeSeries.LastComputeTime.Value;
            }
        }
        // Outputs whose before window still covers the changed input lie up to the before duration
        // after it. Example: input [10:00, 11:00], before 1h, after 15min, no last compute time
        // gives [09:45, 12:00].
        DateTime intervalTimeEnd = DateTimeHelper.AddWithoutExceedMaxValue(dependency.End, inputWindowConfiguration.GetBeforeDuration(dependency.Start));
        FiniteIntervalTime intervalTime = new(intervalTimeStart, intervalTimeEnd);
        return intervalTime;
    }
}
