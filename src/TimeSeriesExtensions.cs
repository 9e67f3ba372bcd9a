/*
 * Searches a scalar time series backward from a date for the latest sample matching a predicate,
 * querying one fixed-width window at a time. The synchronous method blocks on the async one.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s
{
   public static class TimeSeriesExtensions
   {
      public static async Task<DataSample<double>?> GetFirstDataSamplesBeforeDateByPredicateAsync(
          this ScalarTimeSeries timeSeries,
          Func<DataSample<double>, bool> predicate,
          DateTime beforeDate,
          bool? dataSampleValidity = null,
          TimeSpan? lookupInterval = null,
          TimeSpan? maxIntervalDepth = null)
      {
         lookupInterval ??= TimeSpan.FromDays(1);
         maxIntervalDepth ??= TimeSpan.FromDays(180);

         var firstDataSampleTime = timeSeries.FirstDataSampleTime;
         // Returns null when the series has no samples or its first sample is not before
         // beforeDate.
         if (firstDataSampleTime is null
             || firstDataSampleTime >= beforeDate)
            return null;

         // Sets the lower bound of the search: with the defaults, 180 days before beforeDate, or
         // the first sample time if that is later.
         var minTime = beforeDate.Add(-maxIntervalDepth.Value);
         if (firstDataSampleTime < minTime)
            firstDataSampleTime = minTime;

         do
         {
            var dataSamples = (await timeSeries.GetDataSamplesAsync(new IntervalTimeSeriesQuery(beforeDate.Add(-lookupInterval.Value), beforeDate) { IsValid = dataSampleValidity })).Where(predicate).ToList();
            if (dataSamples.Any())
               return dataSamples.OrderByDescending(o => o.Time).FirstOrDefault();

            // Example with 24-hour windows, beforeDate at hour 72 and first sample at hour 36:
            // windows 48–72 and 24–48 are queried, then beforeDate is 24, which is not after 36,
            // so the loop ends and null is returned.
            beforeDate = beforeDate.Add(-lookupInterval.Value);
         } while (firstDataSampleTime < beforeDate);

         return null;
      }

      public static DataSample<double>? GetFirstDataSamplesBeforeDateByPredicate(this ScalarTimeSeries timeSeries,
         Func<DataSample<double>, bool> predicate, DateTime beforeDate, bool? dataSampleValidity = null, TimeSpan? intervalTime = null, TimeSpan? maxIntervalDepth = null)
      {
         return AsyncHelper.RunSynchronously(() => timeSeries.GetFirstDataSamplesBeforeDateByPredicateAsync(predicate, beforeDate, dataSampleValidity, intervalTime, maxIntervalDepth));
      }
   }
}
