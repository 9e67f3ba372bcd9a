/*
 * Combines a set of time-stamped data samples into one sample stamped at a given compute instant,
 * and resamples between two neighbouring samples. Aggregate validates its inputs and returns a
 * missing sample when any input is missing or the context reports too wide a gap. Otherwise it
 * dispatches on the aggregation type to a private helper. Each helper returns a sample whose
 * quality comes from DefaultDataSampleQualityMethod and whose validity is true only when every
 * input is valid. The two integrals split the samples into the one before the input window, those
 * inside it and the one after it, then add rectangles or trapezoids measured in hours, or in
 * seconds when ComputationOptions asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods.Aggregation;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.ComputeMethods
{
    /// <summary>
    /// Stateless. Every arithmetic step on T goes through TimeSeriesOperator&lt;T&gt;.Instance
    /// (Add, Minus, Divide, ApplyWeight, Compare, Pow, Sqrt), so each aggregation depends on that
    /// operator handling T.
    /// </summary>
    public static class TimeSeriesAggregation
    {
        #region Public methods

        /// <summary>
        /// Apply the aggregation to the data samples grouped by rule
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="type">Aggregation type</param>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="samples">Data samples</param>
        /// <returns>Data sample</returns>
        public static DataSample<T> Aggregate<T>(AggregateType type, DateTime computeDate, params DataSample<T>[] samples)
        {
            // A null context skips the max-gap check. The integrals then fall back to a window
            // that starts and ends at computeDate, so only samples stamped exactly at computeDate
            // count as in range, and the leading and trailing pieces are left out.
            return Aggregate(type, computeDate, null, samples);
        }

        /// <summary>
        /// Applies the aggregation to the data samples grouped by rule
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="type">Aggregation type</param>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="aggregationContext">The aggregation context</param>
        /// <param name="samples">Data samples</param>
        /// <returns>Data sample</returns>
        public static DataSample<T> Aggregate<T>(AggregateType type,
                                                 DateTime computeDate,
                                                 AggregationContext aggregationContext,
                                                 params DataSample<T>[] samples)
        {
            // Preconditions: samples is non-null, type is a defined enum value, and computeDate is
            // UTC with no millisecond part. The individual samples are not null-checked here.
            ValidationHelper.IsNotNull(samples, "samples");
            ValidationHelper.IsDefined(type, "type");
            ValidationHelper.IsUtcDateTime(computeDate, "computeDate");
            ValidationHelper.HasNoMillisecond(computeDate, "computeDate");

            // An empty input, or a single missing sample, makes the whole result missing. Because
            // of this, the helpers below receive only non-missing, non-empty arrays through this
            // path, and their own IsMissing checks act only as guards.
            if (samples.Length == 0 || samples.Any(s => s.IsMissing))
                return DataSample<T>.CreateMissing(computeDate);

            // The gap check runs only when a context is given. It measures the samples against
            // that context's input window and MaxGap, and a gap that is too large yields a missing
            // sample instead of a value built across the hole.
            if (aggregationContext is not null
                && samples.ExceedsMaxGap(aggregationContext.ComputeContext.InputDataStartTime,
                                         aggregationContext.ComputeContext.InputDataEndTime,
                                         aggregationContext.MaxGap))
                return DataSample<T>.CreateMissing(computeDate);

            DataSample<T> sample;

            // Only the two integrals need the compute context, for the input window and the
            // seconds/hours option. The null-conditional access lets them run without a context.
            switch (type)
            {
                case AggregateType.Minimum:
                    sample = Min(computeDate, samples);
                    break;

                case AggregateType.Maximum:
                    sample = Max(computeDate, samples);
                    break;

                case AggregateType.Sum:
                    sample = Sum(computeDate, samples);
                    break;

                case AggregateType.TrapezoidalIntegral:
                    sample = TrapezoidalIntegral(computeDate, aggregationContext?.ComputeContext, samples);
                    break;

                case AggregateType.RectangleIntegral:
                    sample = RectangleIntegral(computeDate, aggregationContext?.ComputeContext, samples);
                    break;

                case AggregateType.Last:
                    sample = Last(computeDate, samples);
                    break;

                // Because missing samples were already rejected, the count equals the number of
                // samples passed in.
                case AggregateType.Count:
                    sample = Count(computeDate, samples);
                    break;

                case AggregateType.StandardDeviation:
                    sample = StandardDeviation(computeDate, samples);
                    break;

                case AggregateType.Average:
                    sample = Average(computeDate, samples);
                    break;

                case AggregateType.Median:
                    sample = Median(computeDate, samples);
                    break;

                case AggregateType.LinearInterpolation:
                    sample = LinearInterpolation(computeDate, samples);
                    break;

                case AggregateType.Single:
                    sample = Single(computeDate, samples);
                    break;

                // Undefined enum values already fail in IsDefined above. This branch only catches
                // defined values that have no case here.
                default:
                    throw new NotSupportedException($"Aggregation {type} is not supported");
            }

            return sample;
        }

        /// <summary>
        /// Applies the resampling
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="type">Resampling type</param>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="firstSample">Sample before the compute instant</param>
        /// <param name="secondSample">Sample after (or equal to) the compute instant</param>
        /// <param name="maxGap">Max gap between samples to consider linear interpolation.</param>
        /// <returns>Linearly interpolated sample</returns>
        public static DataSample<T> Resample<T>(ResamplingType type,
                                                DateTime computeDate,
                                                DataSample<T> firstSample,
                                                DataSample<T> secondSample,
                                                TimeSpan? maxGap)
        {
            // Either sample may be null, and nothing checks that computeDate lies between them.
            ValidationHelper.IsDefined(type, "type");
            ValidationHelper.IsUtcDateTime(computeDate, "computeDate");
            ValidationHelper.HasNoMillisecond(computeDate, "computeDate");

            // A missing neighbour on either side makes the resampled value missing, whatever the
            // resampling type.
            if ((firstSample is not null && firstSample.IsMissing)
                || (secondSample is not null && secondSample.IsMissing))
                return DataSample<T>.CreateMissing(computeDate);
            
            switch (type)
            {
                // Each guarded case must come before its unguarded twin, because switch cases are
                // tested in order. Example: maxGap 10 min, first at 10:00 and second at 10:15
                // gives a 15 min span, which exceeds 10 min, so the result is missing. The check
                // runs only when both samples exist.
                case ResamplingType.LinearInterpolation when maxGap.HasValue
                                                          && firstSample is not null
                                                          && secondSample is not null 
                                                          && secondSample.Time - firstSample.Time > maxGap.Value:
                {
                    return DataSample<T>.CreateMissing(computeDate);
                }

                case ResamplingType.LinearInterpolation:
                    // Null neighbours are dropped before interpolating. LinearInterpolation then
                    // returns a value only if a sample sits exactly on computeDate or samples lie
                    // on both sides of it.
                    return LinearInterpolation(computeDate, new[] { firstSample, secondSample }.Where(s => s is not null).ToArray());
                
                // For NextValue, the gap is measured from computeDate forward to the next sample,
                // not between the two samples. Example: compute 10:00, next sample 10:20, maxGap
                // 15 min gives missing.
                case ResamplingType.NextValue when maxGap.HasValue && secondSample is not null && secondSample.Time - computeDate > maxGap.Value:
                {
                    return DataSample<T>.CreateMissing(computeDate);
                }
                
                case ResamplingType.NextValue:
                    // Copies the next sample's data and restamps it at computeDate.
                    return secondSample.Create().WithTime(computeDate);

                // For PreviousValue, the gap is measured from the previous sample forward to
                // computeDate.
                case ResamplingType.PreviousValue when maxGap.HasValue && firstSample is not null && computeDate - firstSample.Time > maxGap.Value:
                {
                    return DataSample<T>.CreateMissing(computeDate);
                }

                case ResamplingType.PreviousValue:
                    return firstSample.Create().WithTime(computeDate);

                default:
                    // Reached only for defined ResamplingType values that have no case above.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Applies the linear interpolation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples to interpolate</param>
        /// <returns>Linearly interpolated sample</returns>
        public static DataSample<T> LinearInterpolation<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Sorting a copy by time makes the result independent of the caller's order.
            var samples = dataSamples.OrderBy(ds => ds.Time).ToArray();
            DataSample<T> previousSample = null;
            DataSample<T> nextSample = null;
            // An exact time match is returned unchanged, with its own quality and validity.
            // Otherwise previousSample ends as the latest sample before computeDate and nextSample
            // as the first one after it. The break stops the scan there.
            foreach (var sample in samples)
            {
                if (sample.Time == computeDate)
                    return sample;

                if (sample.Time < computeDate)
                    previousSample = sample;
                else
                {
                    nextSample = sample;
                    break;
                }
            }

            // No extrapolation: a value needs samples on both sides of computeDate.
            if (previousSample is null)
                return DataSample<T>.CreateMissing(computeDate);

            if (nextSample is null)
                return DataSample<T>.CreateMissing(computeDate);

            // Example: 10 at 00:00 and 20 at 00:10, interpolated at 00:04, gives 10 + (10 / 600 s)
            // × 240 s = 14.
            var value = LinearInterpolate(previousSample, nextSample, computeDate);

            // Quality uses only the two bracketing samples, but validity uses every input sample,
            // including those outside the bracket.
            return DataSample.Create(computeDate, value)
                             .WithQuality(GetDataSampleQuality(nextSample, previousSample))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Applies the rectangle integral
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="computeMethodContext">Compute method context</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> RectangleIntegral<T>(DateTime computeDate, IComputeMethodContext computeMethodContext, params DataSample<T>[] dataSamples)
        {
            // The samples are held as a step function: each value lasts until the next sample.
            PartitionSamples(dataSamples, computeDate, computeMethodContext, out var beforeSample, out var rangeSamples, out var afterSample);

            var result = default(T);

            // The context is cast to IServiceProvider to read ComputationOptions. With no context,
            // or no registered option, the weights are in hours. The explicit cast throws if the
            // context does not implement IServiceProvider.
            var computeInSeconds = computeMethodContext is not null
                                           ? ((IServiceProvider)computeMethodContext).TryGetService<IOptions<ComputationOptions>>()?.Value.IntegralComputationInSeconds ?? false
                                           : false;

            // With no sample inside the window, the value before the window is held across the
            // whole window. Example: value 4 over a 1-hour window gives 4 in hours, or 14400 in
            // seconds.
            if (rangeSamples.Count == 0)
            {
                if (beforeSample is not null && computeMethodContext is not null)
                {
                    result = RectangularArea(beforeSample.Value, computeMethodContext.InputDataStartTime, computeMethodContext.InputDataEndTime, computeInSeconds);
                    return DataSample.Create(computeDate, result)
                                     .WithQuality(GetDataSampleQuality(dataSamples))
                                     .WithValidity(GetDataSampleValidity(dataSamples));
                }

                // Without a prior value or a known window there is nothing to hold, so the result
                // is missing.
                return DataSample<T>.CreateMissing(computeDate);
            }

            // Leading piece: the value from before the window lasts from the window start up to
            // the first in-range sample.
            if (beforeSample is not null && computeMethodContext is not null)
                result = RectangularArea(beforeSample.Value, computeMethodContext.InputDataStartTime, rangeSamples[0].Time, computeInSeconds);

            DataSample<T> previousSample = null;

            // Each in-range value is weighted by the time until the next in-range sample. The
            // first iteration only records the sample.
            foreach (var sample in rangeSamples)
            {
                if (previousSample is not null)
                    result = TimeSeriesOperator<T>.Instance.Add(result, RectangularArea(previousSample.Value, previousSample.Time, sample.Time, computeInSeconds));
                previousSample = sample;
            }

            // Trailing piece: the last in-range value is held until the window end. Example:
            // window 00:00–02:00, 2 before it, 4 at 00:30, 6 at 01:30 gives 2×0.5 + 4×1 + 6×0.5 =
            // 8 in hours.
            if (previousSample is not null && computeMethodContext is not null)
                result = TimeSeriesOperator<T>.Instance.Add(result, RectangularArea(previousSample.Value, previousSample.Time, computeMethodContext.InputDataEndTime, computeInSeconds));

            return DataSample.Create(computeDate, result)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the count
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Count<T>(DateTime computeDate, DataSample<T>[] dataSamples)
        {
            // The count is built as a double, so any other T is rejected rather than converted.
            if (typeof(T) != typeof(double))
            {
                throw new NotSupportedException("The types different of double are not supported.");
            }

            var count = (double)dataSamples.Length;

            // Boxing the double to object first is what allows the generic cast to T, which is
            // known to be double here.
            return DataSample.Create(computeDate, (T)(object)count)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the trapezoidal integral
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="computeMethodContext">Compute method context</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> TrapezoidalIntegral<T>(DateTime computeDate, IComputeMethodContext computeMethodContext, params DataSample<T>[] dataSamples)
        {
            // Values between samples are treated as linear, so each interval contributes the mean
            // of its end values times its duration.
            PartitionSamples(dataSamples, computeDate, computeMethodContext, out var beforeSample, out var rangeSamples, out var afterSample);

            var result = default(T);
            var computeInSeconds = computeMethodContext is not null
                                           ? ((IServiceProvider)computeMethodContext).TryGetService<IOptions<ComputationOptions>>()?.Value.IntegralComputationInSeconds ?? false
                                           : false;
            // With no sample inside the window, both neighbours are needed. The values at the
            // window edges are interpolated on the line between them. Example: 0 at −1 h and 4 at
            // +3 h, window 0–2 h, gives edge values 1 and 3, so (1+3)/2 × 2 = 4.
            if (rangeSamples.Count == 0)
            {
                if (computeMethodContext is not null && afterSample is not null && beforeSample is not null)
                {
                    result = TrapezoidalArea(LinearInterpolate(beforeSample, afterSample, computeMethodContext.InputDataStartTime),
                                             LinearInterpolate(beforeSample, afterSample, computeMethodContext.InputDataEndTime),
                                             computeMethodContext.InputDataStartTime,
                                             computeMethodContext.InputDataEndTime,
                                             computeInSeconds);

                    return DataSample.Create(computeDate, result)
                                     .WithQuality(GetDataSampleQuality(dataSamples))
                                     .WithValidity(GetDataSampleValidity(dataSamples));
                }

                return DataSample<T>.CreateMissing(computeDate);
            }

            // Leading trapezoid: runs from the window start, valued on the line from the before
            // sample to the first in-range sample, up to that first sample.
            if (beforeSample is not null && computeMethodContext is not null)
            {
                var af = rangeSamples[0];
                result = TrapezoidalArea(LinearInterpolate(beforeSample, af, computeMethodContext.InputDataStartTime),
                                         af.Value,
                                         computeMethodContext.InputDataStartTime,
                                         af.Time,
                                         computeInSeconds);
            }

            DataSample<T> previousSample = null;

            // One trapezoid for each pair of consecutive in-range samples, added to the running
            // total.
            foreach (var dataSample in rangeSamples)
            {
                if (previousSample is not null)
                    result = TimeSeriesOperator<T>.Instance.Add(TrapezoidalArea(previousSample.Value, dataSample.Value, previousSample.Time, dataSample.Time, computeInSeconds), result);
                previousSample = dataSample;
            }

            // Unlike the rectangle integral, the trailing piece needs a sample after the window,
            // because its end value is interpolated at the window end. Without one, the integral
            // stops at the last in-range sample.
            if (previousSample is not null && afterSample is not null && computeMethodContext is not null)
            {
                var ta = TrapezoidalArea(previousSample.Value,
                                         LinearInterpolate(previousSample, afterSample, computeMethodContext.InputDataEndTime),
                                         previousSample.Time,
                                         computeMethodContext.InputDataEndTime,
                                         computeInSeconds);

                result = TimeSeriesOperator<T>.Instance.Add(result, ta);
            }

            return DataSample.Create(computeDate, result)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the min aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Min<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Seeds the search with the first non-missing sample. If none exists the result is
            // missing.
            var value = Array.Find(dataSamples, s => !s.IsMissing);

            if (value is null || value.IsMissing)
                return DataSample<T>.CreateMissing(computeDate);

            foreach (var s in dataSamples)
            {
                // A positive Compare means the current pick is larger, so the smaller sample
                // replaces it. On ties the earlier sample stays.
                if (!s.IsMissing && TimeSeriesOperator<T>.Instance.Compare(value.Value, s.Value) > 0)
                    value = s;
            }

            return DataSample.Create(computeDate, value.Value)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the max aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Max<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Same seeding as Min: the first non-missing sample, or missing if there is none.
            var value = Array.Find(dataSamples, s => !s.IsMissing);

            if (value is null || value.IsMissing)
                return DataSample<T>.CreateMissing(computeDate);

            foreach (var s in dataSamples)
            {
                // A negative Compare means the current pick is smaller, so the larger sample
                // replaces it. On ties the earlier sample stays.
                if (!s.IsMissing && TimeSeriesOperator<T>.Instance.Compare(value.Value, s.Value) < 0)
                    value = s;
            }

            return DataSample.Create(computeDate, value.Value)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the sum aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Sum<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Starts from default(T) and adds every sample's value. There is no missing-value
            // filter here, since Aggregate has already rejected missing inputs.
            var sum = default(T);
            foreach (var sample in dataSamples)
            {
                sum = TimeSeriesOperator<T>.Instance.Add(sum, sample.Value);
            }

            return DataSample.Create(computeDate, sum)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the average aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Average<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Adds every value, then scales by 1/n. Example: 2, 4 and 6 sum to 12, and 12 × 1/3 =
            // 4. An empty array would give a weight of 1/0, which Aggregate's empty check
            // prevents.
            var average = default(T);
            foreach (var sample in dataSamples)
            {
                average = TimeSeriesOperator<T>.Instance.Add(average, sample.Value);
            }

            average = TimeSeriesOperator<T>.Instance.ApplyWeight(average, 1d / Convert.ToDouble(dataSamples.Length));

            return DataSample.Create(computeDate, average)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the last aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Last<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Takes the latest sample by time. OrderBy is stable, so among samples with equal
            // times the one later in the array wins. An empty array gives null, which becomes
            // missing.
            var lastDataSample = dataSamples.OrderBy(dataSample => dataSample.Time).LastOrDefault();

            if (lastDataSample is null || lastDataSample.IsMissing)
                return DataSample<T>.CreateMissing(computeDate);

            return DataSample.Create(computeDate, lastDataSample.Value)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies the median aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Median<T>(DateTime computeDate, DataSample<T>[] dataSamples)
        {
            // Ordering uses DataSampleComparer<T>. For an even count the two middle samples are
            // averaged. Example: 4 samples give index 2, so elements 1 and 2 are averaged. For an
            // odd count such as 5, element 2 is taken.
            var sortedSamples = dataSamples.OrderBy(d => d, DataSampleComparer<T>.Instance).ToArray();
            var isPairSample = sortedSamples.Length % 2 == 0;
            var index = sortedSamples.Length / 2;

            var medianDataSample = isPairSample
                                       ? Average(computeDate, sortedSamples[index], sortedSamples[index - 1])
                                       : sortedSamples[index];

            if (medianDataSample is null || medianDataSample.IsMissing)
                return DataSample<T>.CreateMissing(computeDate);

            // The median's value is rewrapped, so quality and validity reflect all inputs rather
            // than just the middle one or two.
            return DataSample.Create(computeDate, medianDataSample.Value)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Get the quality of data samples used in aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="dataSamples">Data samples used in aggregation</param>
        /// <returns>Quality of data samples used in aggregation</returns>
        private static DataSampleQuality GetDataSampleQuality<T>(params DataSample<T>[] dataSamples)
        {
            // A new quality method instance is created for each call, and all samples passed in
            // feed it.
            return new DefaultDataSampleQualityMethod().Compute(dataSamples);
        }

        /// <summary>
        /// Get the validity of data samples used in aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="dataSamples">Data samples used in aggregation</param>
        /// <returns>Validity of data samples used in aggregation</returns>
        private static bool GetDataSampleValidity<T>(IEnumerable<DataSample<T>> dataSamples)
        {
            // All returns true for an empty sequence, so no samples counts as valid.
            return dataSamples.All(ds => ds.IsValid);
        }

        /// <summary>
        /// Applies the standard deviation aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> StandardDeviation<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // Only an empty array yields null here, so this is an emptiness check.
            if (dataSamples.OrderBy(dataSample => dataSample.Time).LastOrDefault() is null)
            {
                return DataSample<T>.CreateMissing(computeDate);
            }

            // The mean includes every sample's value. The squared-difference loop below skips
            // missing samples, but the divisor is the full length.
            var average = default(T);
            foreach (var s in dataSamples)
            {
                average = TimeSeriesOperator<T>.Instance.Add(average, s.Value);
            }

            average = TimeSeriesOperator<T>.Instance.ApplyWeight(average, 1d / Convert.ToDouble(dataSamples.Length));

            var sum = default(T);
            foreach (var s in dataSamples)
            {
                if (s.IsMissing)
                    continue;
                var diff = TimeSeriesOperator<T>.Instance.Minus(s.Value, average);
                var pow = TimeSeriesOperator<T>.Instance.Pow(diff, 2);
                sum = TimeSeriesOperator<T>.Instance.Add(sum, pow);
            }

            // Population deviation: divides by n, not n − 1. Example: 2, 4, 4, 4, 5, 5, 7, 9 have
            // mean 5 and squared differences summing to 32, so √(32/8) = 2.
            var result = TimeSeriesOperator<T>.Instance.Sqrt(TimeSeriesOperator<T>.Instance.Divide(sum, dataSamples.Length));

            // Fewer than two samples, or a NaN result (matched only when T is double), gives
            // missing.
            return double.NaN.Equals(result) || dataSamples.Length < 2
                       ? DataSample<T>.CreateMissing(computeDate)
                       : DataSample.Create(computeDate, result)
                                   .WithQuality(GetDataSampleQuality(dataSamples))
                                   .WithValidity(GetDataSampleValidity(dataSamples));
        }

        /// <summary>
        /// Applies a proportionaly linear interpolation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="startSample">Sample at the start of the interpolation</param>
        /// <param name="endSample">Sample at the end of the interpolation</param>
        /// <param name="time">Instant to interpolate</param>
        /// <returns>New interpolated value</returns>
        private static T LinearInterpolate<T>(IDataSample<T> startSample, IDataSample<T> endSample, DateTime time)
        {
            // Computes start + (end − start) / totalSeconds × elapsedSeconds. A time outside the
            // two samples extrapolates along the same line, and the integrals rely on this only
            // between their bracketing samples.
            var timeDiff = time - startSample.Time;
            var valuesDiff = TimeSeriesOperator<T>.Instance.Minus(endSample.Value, startSample.Value);
            var totalTimeDiff = endSample.Time - startSample.Time;

            var value = TimeSeriesOperator<T>.Instance.Add(startSample.Value,
                                                       TimeSeriesOperator<T>.Instance.ApplyWeight(
                                                               TimeSeriesOperator<T>.Instance.Divide(valuesDiff, totalTimeDiff.TotalSeconds),
                                                               timeDiff.TotalSeconds));
            return value;
        }

        /// <summary>
        /// Partition the data samples according to the period
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="dataSamples">Data samples</param>
        /// <param name="instantTime">Compute instant used when no period is known</param>
        /// <param name="computeMethodContext">Compute method context</param>
        /// <param name="beforeSample">Data sample that is before the period</param>
        /// <param name="rangeSamples">List of data samples that are in the period</param>
        /// <param name="afterSample">Data sample that is after the period</param>
        private static void PartitionSamples<T>(IReadOnlyCollection<DataSample<T>> dataSamples,
                                                DateTime instantTime,
                                                IComputeContext computeMethodContext,
                                                out DataSample<T> beforeSample,
                                                out List<DataSample<T>> rangeSamples,
                                                out DataSample<T> afterSample)
        {
            // With a method context the window is its input data range. Otherwise the window
            // collapses to the single compute instant.
            if (computeMethodContext is IComputeMethodContext methodContext)
            {
                Partition(methodContext.InputDataStartTime, methodContext.InputDataEndTime, out beforeSample, out rangeSamples, out afterSample);
                return;
            }

            Partition(instantTime, instantTime, out beforeSample, out rangeSamples, out afterSample);
            return;

            void Partition(DateTime start, DateTime end, out DataSample<T> before, out List<DataSample<T>> range, out DataSample<T> after)
            {
                before = null;
                after = null;
                range = new List<DataSample<T>>();

                // Single pass with no sorting, so it relies on the samples arriving in time order.
                // beforeSample ends as the last sample earlier than start. The range includes both
                // ends. Scanning stops at the first sample past end, so any later samples are
                // ignored.
                foreach (var dataSample in dataSamples)
                {
                    if (dataSample.Time < start)
                    {
                        before = dataSample;
                        continue;
                    }

                    if (dataSample.Time > end)
                    {
                        after = dataSample;
                        return;
                    }

                    range.Add(dataSample);
                }
            }
        }

        /// <summary>
        /// Applies a rectangular area aggregation between 
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="seriesValue">Value</param>
        /// <param name="startTime">Start period instant</param>
        /// <param name="endTime">End period instant</param>
        /// <param name="computeInSeconds">Period in seconds or hours</param>
        /// <returns>Value with aggregation resolution</returns>
        private static T RectangularArea<T>(T seriesValue, DateTime startTime, DateTime endTime, bool computeInSeconds)
        {
            // Value times the interval duration, in hours or seconds as ComputeWeight decides.
            var weight = ComputeWeight(startTime, endTime, computeInSeconds);
            return TimeSeriesOperator<T>.Instance.ApplyWeight(seriesValue, weight);
        }

        /// <summary>
        /// Computes the duration of the period, in seconds or hours
        /// </summary>
        /// <param name="startTime">Start period instant</param>
        /// <param name="endTime">End period instant</param>
        /// <param name="computeInSeconds">Period in seconds or hours</param>
        /// <returns>Duration of the period</returns>
        private static double ComputeWeight(DateTime startTime, DateTime endTime, bool computeInSeconds)
        {
            // Hours are the default. Example: 90 minutes gives 1.5, or 5400 when seconds are
            // requested. A negative span gives a negative weight.
            if (!computeInSeconds)
            {
                return (endTime - startTime).TotalHours;
            }

            return (endTime - startTime).TotalSeconds;
        }

        /// <summary>
        /// Applies a trapezoidal area aggregation between 
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="firstValue">First value</param>
        /// <param name="secondValue">Second value</param>
        /// <param name="startTime">Start period instant</param>
        /// <param name="endTime">End period instant</param>
        /// <param name="computeInSeconds">Period in seconds or hours</param>
        /// <returns>Value with aggregation resolution</returns>
        private static T TrapezoidalArea<T>(T firstValue, T secondValue, DateTime startTime, DateTime endTime, bool computeInSeconds)
        {
            // The mean of the two end values times the duration. Example: 2 and 4 over 30 minutes
            // gives 3 × 0.5 = 1.5 in hours.
            var weight = ComputeWeight(startTime, endTime, computeInSeconds) / 2;

            var sum = TimeSeriesOperator<T>.Instance.Add(firstValue, secondValue);

            return TimeSeriesOperator<T>.Instance.ApplyWeight(sum, weight);
        }

        /// <summary>
        /// Applies the single aggregation
        /// </summary>
        /// <typeparam name="T">Measure type</typeparam>
        /// <param name="computeDate">The compute instant</param>
        /// <param name="dataSamples">Data samples</param>
        /// <returns>Data sample</returns>
        private static DataSample<T> Single<T>(DateTime computeDate, params DataSample<T>[] dataSamples)
        {
            // SingleOrDefault returns null for an empty array and throws InvalidOperationException
            // when more than one sample is passed.
            var singleSample = dataSamples.SingleOrDefault();

            if (singleSample is null || singleSample.IsMissing)
                return DataSample<T>.CreateMissing(computeDate);

            return DataSample.Create(computeDate, singleSample.Value)
                             .WithQuality(GetDataSampleQuality(dataSamples))
                             .WithValidity(GetDataSampleValidity(dataSamples));
        }

        #endregion
    }
}
