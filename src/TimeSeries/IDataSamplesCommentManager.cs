namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Manages the comments on data samples.
    /// </summary>
    public interface IDataSamplesCommentManager
    {
    }
}
