/*
 * Sample access for the compute manager: one sample for an instant query, an array for an interval
 * query, and saving of typed samples, which returns a list.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    internal interface IComputeManagerTimeSeriesManager
    {
        DataSample GetDataSample(TimeSeriesBase timeSeries, InstantTimeSeriesQuery query);
        DataSample[] GetDataSamples(TimeSeriesBase timeSeries, IntervalTimeSeriesQuery query);

        IList<DataSample<TValue>> SaveDataSamples<TValue>(TimeSeriesBase<TValue> timeSeries, IList<DataSample<TValue>> dataSamples);
    }
}
