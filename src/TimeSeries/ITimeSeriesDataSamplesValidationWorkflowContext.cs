namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The context of the validation workflow of data samples, given to the alarms of a time
    /// series.
    /// </summary>
    public interface ITimeSeriesDataSamplesValidationWorkflowContext
    {
    }
}
