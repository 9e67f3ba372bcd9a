/*
 * Configuration that binds an instantly computed series to its inputs. It creates only
 * instant-kind input windows, so the narrowing casts in GetInputWindow and SetupInputWindow hold
 * for the windows it built.
 */
namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Configuration of time series that are computed using an instant compute method (see <see cref="InstantComputeMethodBase"/>).
/// </summary>
internal sealed class InstantComputeMethodConfiguration : ComputeMethodConfigurationBase, IInstantComputeMethodConfiguration
{
    public InstantComputeMethodConfiguration(
        TimeSeriesBase timeSeries,
        IReadOnlyList<TimeSeriesBase> inputTimeSeries)
            : base(timeSeries, inputTimeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(inputTimeSeries, nameof(inputTimeSeries));
    }

    public IServiceProvider ServiceProvider
    {
        get
        {
            // The provider is taken from the computed series each time it is read; it is not
            // stored in this configuration.
            return TimeSeries.ServiceProviderInternal;
        }
    }

    public new InstantComputeMethodConfigurationInputWindow GetInputWindow(TimeSeriesBase input)
    {
        ValidationHelper.IsNotNull(input, nameof(input));

        return (InstantComputeMethodConfigurationInputWindow)base.GetInputWindow(input);
    }

    IInstantComputeMethodConfigurationInputWindow IInstantComputeMethodConfiguration.SetupInputWindow<TValue>(
        TimeSeriesBase<TValue> input)
    {
        ValidationHelper.IsNotNull(input, nameof(input));

        return (IInstantComputeMethodConfigurationInputWindow)SetupInputWindow(input);
    }

    protected override InputTimeSeriesWindowConfigurationBase CreateConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
    {
        // The fluentApi flag is not passed on, because the instant window constructor takes only
        // the computed series and the input.
        return new InstantComputeMethodConfigurationInputWindow(timeSeries, input);
    }
}
