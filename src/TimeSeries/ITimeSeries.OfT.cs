namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A time series whose data samples hold values of type <typeparamref name="TValue"/>.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public interface ITimeSeries<TValue> : ITimeSeries
    {
    }
}
