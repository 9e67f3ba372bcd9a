using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace FendaVia.Em2s.TimeSeries
{
    internal static partial class TimeSeriesHelper
    {
        /// <summary>
        /// The closed <see cref="Interpolate{TValue}"/> method of each value type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, MethodInfo> interpolateMethods = new ConcurrentDictionary<Type, MethodInfo>();

        /// <summary>
        /// Synchronizes series on the times of their own data samples between two times, both
        /// included: one row per distinct sample time, each row holding one data sample per series,
        /// taken according to the step type of that series (a missing one when the series has none
        /// there). No row is added at <paramref name="startTime"/> or <paramref name="endTime"/>
        /// unless a series has a sample at that time.
        /// </summary>
        /// <param name="timeSeries">The series with their data samples, in ascending time order, and their step types.</param>
        /// <param name="startTime">The first time of the rows, in UTC and whole seconds.</param>
        /// <param name="endTime">The last time of the rows, in UTC and whole seconds.</param>
        /// <returns>The synchronized data samples, in ascending time order; deferred.</returns>
        internal static IEnumerable<SynchronizedDataSamples> SynchronizeSeries(
            this IList<DataSampleStepType> timeSeries,
            DateTime startTime,
            DateTime endTime)
        {
            return SynchronizeSeries(timeSeries, startTime, endTime, false, false);
        }

        /// <summary>
        /// Gets the data sample of a series at a time on the segment joining the last sample at or
        /// before that time and the first sample after it: the sample itself when one is at that
        /// time, otherwise the value interpolated linearly between the two. Returns null when one of
        /// the two samples is absent or missing: nothing is extrapolated. The enumerator is shared
        /// across ascending times, so each call resumes where the previous one stopped, and stays
        /// on the first sample after the time.
        /// </summary>
        private static DataSample DataSampleLinear(IEnumerator<DataSample> enumerator, DateTime time, ref DataSample dataSamplePrevious)
        {
            do
            {
                // Current is null before the first MoveNext.
                if (enumerator.Current != null)
                {
                    if (enumerator.Current.Time == time)
                    {
                        return enumerator.Current;
                    }

                    if (enumerator.Current.Time > time)
                    {
                        if (dataSamplePrevious == null || dataSamplePrevious.IsMissing || enumerator.Current.IsMissing)
                        {
                            return null;
                        }

                        return (DataSample)interpolateMethods
                            .GetOrAdd(GetValueType(enumerator.Current), MakeInterpolateMethod)
                            .Invoke(null, new object[] { dataSamplePrevious, enumerator.Current, time });
                    }

                    dataSamplePrevious = enumerator.Current;
                }
            }
            while (enumerator.MoveNext());

            // No sample after the time: the segment has no end.
            return null;
        }

        /// <summary>
        /// Interpolates linearly between two data samples at a time between theirs. The quality
        /// comes from the two samples, and the result is valid when both are.
        /// </summary>
        private static DataSample<TValue> Interpolate<TValue>(DataSample<TValue> before, DataSample<TValue> after, DateTime time)
        {
            var @operator = TimeSeriesOperator<TValue>.Instance;
            // For example, 10 at 0 s and 20 at 100 s give 12.5 at 25 s.
            var weight = (time - before.Time).TotalSeconds / (after.Time - before.Time).TotalSeconds;
            var value = @operator.Add(before.Value, @operator.ApplyWeight(@operator.Minus(after.Value, before.Value), weight));

            return DataSample.Create(time, value)
                             .WithQuality(new DefaultDataSampleQualityMethod().Compute(new[] { before, after }))
                             .WithValidity(before.IsValid && after.IsValid);
        }

        private static MethodInfo MakeInterpolateMethod(Type valueType)
        {
            return typeof(TimeSeriesHelper)
                .GetMethod(nameof(Interpolate), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(valueType);
        }

        /// <summary>
        /// Gets the <c>TValue</c> of the <see cref="DataSample{TValue}"/> that a data sample is.
        /// </summary>
        private static Type GetValueType(DataSample dataSample)
        {
            var type = dataSample.GetType();
            while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(DataSample<>))
            {
                type = type.BaseType;
            }

            return type.GetGenericArguments()[0];
        }
    }
}
