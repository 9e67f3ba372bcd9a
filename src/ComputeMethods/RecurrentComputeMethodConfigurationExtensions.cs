using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>Extensions methods for <see cref="RecurrentComputeMethodBase{TValue}"/> classes.</summary>
public static class RecurrentComputeMethodConfigurationExtensions
{
    /// <summary>Configure the compute method to use the compute period specified.
    /// With <see cref="PeriodicTimeComputeMode.StartPeriod"/> the period is taken after the run time,
    /// otherwise it is taken before the run time.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="mode">The computation mode.</param>
    /// <param name="period">The period.</param>
    /// <returns>The configuration instance.</returns>
    public static IPeriodicComputeMethodConfigurationInputWindow WithComputePeriod(this IPeriodicComputeMethodConfigurationInputWindow configuration, PeriodicTimeComputeMode mode, TimeSpan period)
    {
        // In StartPeriod mode the period lies after the run time; any other mode takes it before
        // the run time.
        if (mode == PeriodicTimeComputeMode.StartPeriod)
        {
            configuration.TakeAfter(period);
        }
        else
        {
            configuration.TakeBefore(period);
        }

        // The same instance is returned so the call can be chained.
        return configuration;
    }
}
