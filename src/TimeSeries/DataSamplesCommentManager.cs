namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The default manager of the comments on data samples.
    /// </summary>
    public sealed class DataSamplesCommentManager : IDataSamplesCommentManager
    {
    }
}
