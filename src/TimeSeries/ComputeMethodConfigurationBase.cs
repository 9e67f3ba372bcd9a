namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Configuration of time series that are computed using a compute method (see <see cref="ComputeMethodBase"/>).
/// </summary>
internal abstract class ComputeMethodConfigurationBase : TimeSeriesObjectConfigurationBase
{
    protected ComputeMethodConfigurationBase(
        TimeSeriesBase timeSeries,
        IReadOnlyList<TimeSeriesBase> inputTimeSeries)
            : base(timeSeries, inputTimeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(inputTimeSeries, nameof(inputTimeSeries));
    }

    /// <summary>
    /// The cast assumes that the input windows created for compute-method configurations derive
    /// from ComputeMethodConfigurationInputWindow.
    /// </summary>
    public new ComputeMethodConfigurationInputWindow GetInputWindow(TimeSeriesBase input)
    {
        ValidationHelper.IsNotNull(input, nameof(input));

        return (ComputeMethodConfigurationInputWindow)base.GetInputWindow(input);
    }
}
