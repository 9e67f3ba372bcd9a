/*
 * Aligns several time series onto one shared, sorted list of timestamps and yields one row per
 * timestamp holding one sample per series. SynchronizeSeries gathers every sample time, plus the
 * optional start and end, then sorts and de-duplicates them and passes them to
 * ResampleDataSamples. ResampleDataSamples walks one forward-only enumerator per series and lets
 * GetDataSample pick a sample by the series step type. The enumerators and the per-series previous
 * sample persist across timestamps, so times must be visited in ascending order and each series'
 * samples must already be ordered by time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    internal static partial class TimeSeriesHelper
    {
        public static TraceSource TraceSource
        {
            get { return ExecutionApplicationTrace.Source; }
        }

        /// <summary>
        /// Validation runs at call time, but sampling runs only as the result is enumerated.
        /// Example: series A has samples at 10:00 and 10:05 and series B at 10:02, with start
        /// 10:01, end 10:05 and the beginning included. The time vector is then 10:00, 10:01,
        /// 10:02, 10:05; the 10:00 row is skipped, leaving three rows.
        /// </summary>
        internal static IEnumerable<SynchronizedDataSamples> SynchronizeSeries(
            IList<DataSampleStepType> timeSeries,
            DateTime startTime,
            DateTime endTime,
            bool includeBeginningDataSample,
            bool includeEndingDataSample)
        {
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
            ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
            ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
            ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));

            IEnumerable<DateTime> timeVector = timeSeries.SelectMany(ts => ts.DataSamples).Select(dataSample => dataSample.Time);

            if (includeBeginningDataSample)
            {
                timeVector = startTime.AsEnumerable().Concat(timeVector);
            }
            if (includeEndingDataSample)
            {
                timeVector = timeVector.Concat(endTime.AsEnumerable());
            }

            // The sorted set merges times shared by several series and orders them ascending,
            // which the forward-only enumerators below depend on.
            var sortedTimeVector = new SortedSet<DateTime>(timeVector);

            // Rows before startTime are still resampled, so each series' previous sample is
            // already set when the first kept row is produced. TakeWhile stops at the first row
            // after endTime.
            return ResampleDataSamples(timeSeries.ToList(), sortedTimeVector)
                .SkipWhile(ts => ts.Time < startTime)
                .TakeWhile(ts => ts.Time <= endTime);
        }

        /// <summary>
        /// Dispatches on the step type and stores the chosen sample back into dataSamplePrevious,
        /// which the caller keeps per series between timestamps. For BackwardStep the stored value
        /// is simply the sample found at or after time.
        /// </summary>
        private static DataSample GetDataSample(IEnumerator<DataSample> series, DateTime time, TimeSeriesStepType selectType, ref DataSample dataSamplePrevious)
        {
            switch (selectType)
            {
                case TimeSeriesStepType.ForwardStep:
                    dataSamplePrevious = DataSampleBefore(series, time, ref dataSamplePrevious);
                    break;
                case TimeSeriesStepType.LinearSegment:
                    dataSamplePrevious = DataSampleLinear(series, time, ref dataSamplePrevious);
                    break;
                case TimeSeriesStepType.BackwardStep:
                    dataSamplePrevious = DataSampleAfter(series, time);
                    break;
            }

            return dataSamplePrevious;
        }

        /// <summary>
        /// Advances the shared enumerator until it reaches a sample at or past time. It returns an
        /// exact match, returns null when the first sample already lies after time and nothing was
        /// kept, and otherwise returns the kept previous sample. The enumerator is not reset, so
        /// the sample that stopped the scan is examined first on the next call.
        /// </summary>
        private static DataSample DataSampleBefore(IEnumerator<DataSample> enumerator, DateTime time, ref DataSample dataSamplePrevious)
        {
            do
            {
                if (enumerator.Current != null)
                {
                    if (enumerator.Current.Time == time)
                    {
                        return enumerator.Current;
                    }
                    else if (enumerator.Current.Time > time)
                    {
                        if (dataSamplePrevious == null)
                        {
                            return null;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (dataSamplePrevious == null)
                {
                    dataSamplePrevious = enumerator.Current;
                }
            }
            while (enumerator.MoveNext());

            return dataSamplePrevious;
        }

        /// <summary>
        /// Returns the first sample whose time is at or after time and leaves the enumerator on it,
        /// so the next call starts from there. Once the series is exhausted it returns null.
        /// </summary>
        private static DataSample DataSampleAfter(IEnumerator<DataSample> enumerator, DateTime time)
        {
            do
            {
                if (enumerator.Current != null)
                {
                    if (enumerator.Current.Time >= time)
                    {
                        return enumerator.Current;
                    }
                }
            }
            while (enumerator.MoveNext());

            return null;
        }

        /// <summary>
        /// Current is null before the first move and keeps the last sample after MoveNext returns
        /// false. The scans above rely on both to detect the unstarted state and to resume across
        /// calls.
        /// </summary>
        private class DataSampleEnumerator : IEnumerator<DataSample>
        {
            private readonly IEnumerator<DataSample> innerEnumerator;

            private DataSample current;

            public DataSampleEnumerator(IEnumerator<DataSample> enumerator)
            {
                ValidationHelper.IsNotNull(enumerator, nameof(enumerator));

                this.innerEnumerator = enumerator;
            }

            public DataSample Current
            {
                get
                {
                    return this.current;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return this.Current; }
            }

            void IDisposable.Dispose()
            {
                GC.SuppressFinalize(this);
            }

            public bool MoveNext()
            {
                if (this.innerEnumerator.MoveNext())
                {
                    this.current = this.innerEnumerator.Current;
                    return true;
                }

                return false;
            }

            public void Reset()
            {
                this.innerEnumerator.Reset();
            }
        }

        /// <summary>
        /// Iterator body: the enumerators and befores array are created on first enumeration and
        /// shared by every timestamp, so each series is read once from start to end.
        /// </summary>
        private static IEnumerable<SynchronizedDataSamples> ResampleDataSamples(IList<DataSampleStepType> timeSeries, IEnumerable<DateTime> timeVector)
        {
            int timeSeriesNumber = timeSeries.Count;
            DataSample[] befores = new DataSample[timeSeriesNumber];
            DataSampleEnumerator[] dataSampleEnumerator = new DataSampleEnumerator[timeSeriesNumber];
            for (int i = 0; i < timeSeriesNumber; i++)
            {
                dataSampleEnumerator[i] = new DataSampleEnumerator(timeSeries[i].DataSamples.GetEnumerator());
            }

            foreach (DateTime time in timeVector)
            {
                var syncDataSamples = new List<ITimeSeriesDataSample>();
                for (int i = 0; i < timeSeriesNumber; i++)
                {
                    DataSample dataSamplePrevious = befores[i];
                    DataSample dataSample = GetDataSample(dataSampleEnumerator[i], time, timeSeries[i].StepType, ref dataSamplePrevious);
                    befores[i] = dataSamplePrevious;
                    if (dataSample == null)
                    {
                        // When no sample applies, the series builds a missing sample stamped with
                        // this time, so every row has one entry per series in input order.
                        dataSample = timeSeries[i].TimeSeries.CreateMissingDataSample(time);
                    }

                    ITimeSeriesDataSample timeSeriesDataSample = timeSeries[i].TimeSeries.CreateTimeSeriesDataSample(dataSample);
                    syncDataSamples.Add(timeSeriesDataSample);
                }

                yield return new SynchronizedDataSamples(time, syncDataSamples);
            }
        }
    }
}
