/*
 * Abstract base for the per-input window settings of compute method configurations. Both the
 * computed series and the input must be non-null.
 */
namespace FendaVia.Em2s.TimeSeries;

internal abstract class ComputeMethodConfigurationInputWindow : InputTimeSeriesWindowConfigurationBase
{
    protected ComputeMethodConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
        : base(timeSeries, input, fluentApi)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(input, nameof(input));
    }
}
