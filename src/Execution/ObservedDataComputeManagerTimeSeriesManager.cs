/*
 * Meets IComputeManagerTimeSeriesManager by checking its arguments and then passing each read or
 * save straight to the series' own internal get and save methods. It keeps no state of its own.
 */
namespace FendaVia.Em2s.Execution;

using FendaVia.Em2s.TimeSeries;

internal sealed class ObservedDataComputeManagerTimeSeriesManager
  : IComputeManagerTimeSeriesManager {
  #region IComputeManagerTimeSeriesManager Members

  public DataSample? GetDataSample(
    TimeSeriesBase timeSeries,
    InstantTimeSeriesQuery query) {
    ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
    ValidationHelper.IsNotNull(query, nameof(query));

    return timeSeries.GetDataSampleInternal(query);
  }

  public DataSample[] GetDataSamples(
      TimeSeriesBase timeSeries,
      IntervalTimeSeriesQuery query) {
    ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
    ValidationHelper.IsNotNull(query, nameof(query));

    return timeSeries.GetDataSamplesInternal(query);
  }

  public IList<DataSample<TValue>> SaveDataSamples<TValue>(
    TimeSeriesBase<TValue> timeSeries,
    IList<DataSample<TValue>> dataSamples) {
    ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
    // The sample items are each checked for null. The list the series' save method returns is then
    // handed back as is.
    ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

    return timeSeries.SaveDataSamplesInternal(dataSamples);
  }

  #endregion
}
