namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The options of a deletion of status records of data samples; there are none yet.
    /// </summary>
    public sealed class TimeSeriesDataSamplesStatusRecordsDeletionOptions
    {
    }
}
