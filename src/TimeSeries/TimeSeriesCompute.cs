using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
	/// <summary>
	/// Static class that represents different calculations over a time serie.
	/// </summary>
	public static class TimeSeriesCompute
	{
		/// <summary>
		///  Returns the rectangle integral over the given time serie.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="dataSamples">Time serie to be evaluated</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Integral calculed over the given time serie</returns>
		public static DataSample<T> RectangleIntegral<T>(IEnumerable<DataSample<T>> dataSamples, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));
            ValidationHelper.IsNotNull(options, nameof(options));

            // The integral is always stamped at options.Time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            DataSample<T>[] validDataSamplesCollection = dataSamples.ToArray();

                // An empty series has nothing to report, so the result is null and not a missing
                // sample.
                if (validDataSamplesCollection.Length == 0)
                {
                    return null;
                }
                
                // One sample bounds no interval, so the integral cannot be formed and a missing
                // sample stamped at options.Time is returned.
                if (validDataSamplesCollection.Length == 1)
                {
                    return DataSample<T>.CreateMissing(options.Time.Value);
                }

            T accumulatedValue = default;
            // Missing samples are dropped here, so the span across a gap is charged to the last
            // present value before it.
            DataSample<T>[] validDataSamples = validDataSamplesCollection.Where(ds => !ds.IsMissing).ToArray();
            if (validDataSamples.Length == 1)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }
            // Samples are taken in the order they are given, with no sorting. An out-of-order pair
            // gives a negative span, and that interval then subtracts from the total.
            for (var i = 1; i < validDataSamples.Length; i++)
            {
                var previousDatetime = validDataSamples[i - 1].Time;
                var difference = validDataSamples[i].Time - previousDatetime;
                var previousValue = validDataSamples[i - 1].Value;

                // This is a left rectangle rule. Each value is held from its own time until the
                // next sample, so the last sample's value never adds to the integral. For example,
                // 4 at 0 s followed by 6 at 60 s adds 4 × 60 = 240.
                var calculateValue = TimeSeriesOperator<T>.Instance.ApplyWeight(previousValue, difference.TotalSeconds);
                accumulatedValue = TimeSeriesOperator<T>.Instance.Add(accumulatedValue, calculateValue);
            }

            // The loop weights each value by a span in seconds, and this step divides by 3600 so
            // the result is value × hours. For example, a value of 10 held for 1800 s accumulates
            // 18000, which becomes 5.
            accumulatedValue = TimeSeriesOperator<T>.Instance.ApplyWeight(accumulatedValue, 1 / 3600d);
            DataSample<T>[] dataSamplesValid = validDataSamplesCollection.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            // Invalid and missing samples are counted against the full input, including the
            // missing ones the loop skipped. This count drives validity, and quality is also
            // computed over the full input.
            int dataSamplesCount = validDataSamplesCollection.Length - dataSamplesValid.Length;
            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, validDataSamplesCollection.Length, dataSamplesCount);
            var quality = options.QualityMethod.Compute(validDataSamplesCollection);
            return DataSample
                .Create(options.Time.Value, accumulatedValue)
                .WithQuality(quality)
                .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the number of data samples of a time serie
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="dataSamples">Time serie to be evaluated</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Number of data samples of the given time serie</returns>
		public static DataSample<T> Count<T>(IEnumerable<DataSample<T>> dataSamples, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));
            ValidationHelper.IsNotNull(options, nameof(options));

            // The count is always stamped at options.Time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            // The count is built as a double and cast through object, and that cast only succeeds
            // when T is double, so any other T is refused up front.
            if (typeof(T) != typeof(double))
            {
                throw new NotSupportedException("CountTypeOfDataSample");
            }
            
            DataSample<T>[] validDataSamplesCollection = dataSamples.ToArray();
            DataSample<T>[] dataSamplesValid = validDataSamplesCollection.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            int dataSamplesCount = validDataSamplesCollection.Length - dataSamplesValid.Length;

            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, validDataSamplesCollection.Length, dataSamplesCount);

            DataSampleQuality quality = options.QualityMethod.Compute(validDataSamplesCollection);

            // Every sample is counted, including invalid and missing ones. The valid share only
            // affects the validity flag. An empty series gives a count of 0.
            double valueToBeReturned = validDataSamplesCollection.Length;

            return DataSample
                    .Create(options.Time.Value, (T)(object)valueToBeReturned)
                    .WithQuality(quality)
                    .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the value for an exact date on a serie by performing a liear interpolation
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="dataSamples">Time serie to be evaluated</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <param name="maximumGap">
		/// The maximum relative gap between two dates to make the interpolation.
		/// A missing data sample is returned otherwise.
		/// </param>
		/// <returns>
		/// The inteporlated data sample for the current time. If there is no data sample
		/// after or before the expected time, <b>or if both are separated by a time span
		/// greater than <paramref name="maximumGap"/></b>, then
		/// the result is a missing data sample.
		/// </returns>
		public static DataSample<T> LinearInterpolation<T>(IEnumerable<DataSample<T>> dataSamples, TimeSeriesComputeAggregationOptions options, TimeSpan? maximumGap)
        {
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));
            ValidationHelper.IsNotNull(options, nameof(options));
            
            // Interpolation needs a target time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            // The samples are sorted by time so the scan below can stop at the first valid sample
            // at or after the requested time.
            DataSample<T>[] orderedDataSamples = dataSamples.OrderBy(ds => ds.Time).ToArray();
            DataSample<T>[] validDataSamplesCollection = orderedDataSamples.Where(ds => !ds.IsInvalidOrMissing()).ToArray();

            if (orderedDataSamples.Length == 0)
            {
                return null;
            }

            if (validDataSamplesCollection.Length == 0)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }

            DataSample<T> lowerDataSample = null, higherDataSample = null;

            for (var index = 0; index < validDataSamplesCollection.Length; index++)
            {
                // An exact time match is returned as it stands, keeping its own quality and
                // validity, with no interpolation.
                if (validDataSamplesCollection[index].Time == options.Time.Value)
                {
                    return validDataSamplesCollection[index];
                }

                // Because the array is sorted, this keeps overwriting lowerDataSample until it
                // holds the last valid sample before the requested time.
                if (validDataSamplesCollection[index].Time < options.Time.Value)
                {
                    lowerDataSample = validDataSamplesCollection[index];
                }
                else
                {
                    higherDataSample = validDataSamplesCollection[index];
                    // This is the first valid sample after the requested time, and nothing further
                    // is needed.
                    break;
                }
            }

            // With no neighbour on one side of the requested time the method does not extrapolate,
            // and returns a missing sample.
            if (lowerDataSample == null)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }

            if (higherDataSample == null)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }
            
            TimeSpan difference = higherDataSample.Time - lowerDataSample.Time;
            // The gap is measured between the two neighbours, not from the requested time. A null
            // maximumGap means no limit.
            if (maximumGap.HasValue && difference > maximumGap.Value)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }

            // The operator offers only Add and ApplyWeight, so subtraction is done by weighting
            // with -1 and then adding.
            var negativeLowerValue = TimeSeriesOperator<T>.Instance.ApplyWeight(lowerDataSample.Value, -1);
            var latticeDifference = TimeSeriesOperator<T>.Instance.Add(higherDataSample.Value, negativeLowerValue);
            var timeDifference = options.Time.Value - lowerDataSample.Time;
            var calculateValue = TimeSeriesOperator<T>.Instance.ApplyWeight(latticeDifference, timeDifference.TotalSeconds);
            // The value is lower + (higher − lower) × elapsed / span. For example, 10 at t0 and 20
            // at t0 + 100 s, asked for at t0 + 25 s, give 10 + 10 × 25 / 100 = 12.5. The span
            // cannot be zero here, because the two neighbours lie strictly on either side of the
            // requested time.
            var calculateValueFinish = TimeSeriesOperator<T>.Instance.ApplyWeight(calculateValue, 1 / difference.TotalSeconds);

            var value = TimeSeriesOperator<T>.Instance.Add(calculateValueFinish, lowerDataSample.Value);
            // Quality only takes into account the two neighbours used, not the whole series.
            var quality = options.QualityMethod.Compute(new[] {higherDataSample, lowerDataSample});

            var dataSampleCount = 0;
            if (higherDataSample.IsMissing || !higherDataSample.IsValid)
            {
                dataSampleCount += 1;
            }
            if (lowerDataSample.IsMissing || !higherDataSample.IsValid)
            {
                dataSampleCount += 1;
            }

            // Validity is judged over just the two neighbours.
            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, 2, dataSampleCount);

            return DataSample
                    .Create(options.Time.Value, value)
                    .WithQuality(quality)
                    .WithValidity(dataSamplesValidity);
        }
		/// <summary>
		/// Returns the trapezoidal integral over the given time serie.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="dataSamples">Time serie to be evaluated</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Integral calculed over the given time serie</returns>
		public static DataSample<T> TrapezoidalIntegral<T>(IEnumerable<DataSample<T>> dataSamples, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));
            ValidationHelper.IsNotNull(options, nameof(options));

            // The integral is always stamped at options.Time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            // Missing samples are removed before the empty and single-sample checks, so a series
            // with only one present sample yields a missing result.
            DataSample<T>[] validDataSamplesCollection = dataSamples.Where(ds => !ds.IsMissing).ToArray();

            if (validDataSamplesCollection.Length == 0)
            {
                return null;
            }
            
            if (validDataSamplesCollection.Length == 1)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }

            T accumulatedValue = default;

            // As with the rectangle rule, the order given is used as is. Samples are expected in
            // ascending time, because a backwards step gives a negative area.
            for (var i = 1; i < validDataSamplesCollection.Length; i++)
            {
                var previousDatetime = validDataSamplesCollection[i - 1].Time;
                var currentDatetime = validDataSamplesCollection[i].Time;
                var previousValue = validDataSamplesCollection[i - 1].Value;
                var currentValue = validDataSamplesCollection[i].Value;

                var sumValue = TimeSeriesOperator<T>.Instance.Add(previousValue, currentValue);
                // This is the trapezoid rule, (a + b) / 2 × Δt, where halving the span stands in
                // for averaging the two values. For example, 4 and 6 sixty seconds apart give 10 ×
                // 30 = 300, which the step after the loop turns into 300 / 3600 ≈ 0.083.
                var difference = (currentDatetime - previousDatetime).TotalSeconds / 2.0;

                var height = TimeSeriesOperator<T>.Instance.ApplyWeight(sumValue, difference);
                accumulatedValue = TimeSeriesOperator<T>.Instance.Add(height, accumulatedValue);
            }

            // Converts value × seconds into value × hours.
            accumulatedValue = TimeSeriesOperator<T>.Instance.ApplyWeight(accumulatedValue, 1 / 3600d);

            DataSample<T>[] dataSamplesValid = validDataSamplesCollection.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            int dataSamplesCount = validDataSamplesCollection.Length - dataSamplesValid.Length;

            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, validDataSamplesCollection.Length, dataSamplesCount);

            var quality = options.QualityMethod.Compute(validDataSamplesCollection);
            return DataSample
                .Create(options.Time.Value, accumulatedValue)
                .WithQuality(quality)
                .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the lower value of a date-tagged time serie values
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the lower value,</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Minimum value of the time series in a DateTime</returns>
		public static DataSample<T> Min<T>(IEnumerable<DataSample<T>> timeSeries, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(options, nameof(options));

            var timeSerieArray = timeSeries.ToArray();
            DataSample<T>[] validDataSamplesCollection = timeSerieArray.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            DataSample<T> lowerDataSample = null;

            if (timeSerieArray.Length == 0)
            {
                return null;
            }

            if (validDataSamplesCollection.Length == 0)
            {
                // When there is no valid sample and no options.Time, there is no time to stamp a
                // missing sample with, so the result is null.
                return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value) : null;
            }

            lowerDataSample = validDataSamplesCollection.First();
            for (var index = 0; index < validDataSamplesCollection.Length; index++)
            {
                // Only a strictly smaller value replaces the current one, so among equal minima
                // the first in input order is kept.
                if (TimeSeriesOperator<T>.Instance.Compare(lowerDataSample.Value, validDataSamplesCollection[index].Value) > 0)
                {
                    lowerDataSample = validDataSamplesCollection[index];
                }
            }
            int dataSamplesCount = timeSerieArray.Length - validDataSamplesCollection.Length;
            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, timeSerieArray.Length, dataSamplesCount);

            // Quality is computed over all the input samples, including the invalid and missing
            // ones.
            var quality = options.QualityMethod.Compute(timeSerieArray);
            // Without options.Time the result carries the time of the minimum sample itself.
            // Otherwise it is stamped at options.Time.
            if (!options.Time.HasValue)
            {
                return DataSample
                        .Create(lowerDataSample.Time, lowerDataSample.Value)
                        .WithQuality(quality)
                        .WithValidity(dataSamplesValidity);
            }
            return DataSample
                    .Create(options.Time.Value, lowerDataSample.Value)
                    .WithQuality(quality)
                    .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the lower value of a date-tagged time serie values for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the lower value,</param>
		/// <param name="time">Time for which we want to obtain the minimum value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		[Obsolete("Use the Min(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Min<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold)
		{
			// The threshold is a percentage from 0 to 100. A byte can never be negative, so only
			// the upper bound matters.
			ContractReboot.Requires<ArgumentException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

			var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
			return Min(timeSeries, time, validityThreshold, dataSampleQualityMethod);
		}

		/// <summary>
		/// Returns the lower value of a date-tagged time serie values for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples.</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the lower value,</param>
		/// <param name="time">Time for which we want to obtain the minimum value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		[Obsolete("Use the Min(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Min<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold, IDataSampleQualityMethod dataSampleQualityMethod)
		{
			ContractReboot.Requires<ArgumentException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));

            // The explicit time is wrapped into options. Because Time is always set, Min never
            // falls back to the time of the sample it found.
            var options = new TimeSeriesComputeAggregationOptions { Time = time, ValidityThreshold = validityThreshold, QualityMethod = dataSampleQualityMethod};
			return Min(timeSeries, options);
		}

		/// <summary>
		///  Returns the highest value of a date-tagged time serie values
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the highest value,</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Maximum value of the time series in a DateTime</returns>
		public static DataSample<T> Max<T>(IEnumerable<DataSample<T>> timeSeries, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(options, nameof(options));

            var timeSerieArray = timeSeries.ToArray();
            DataSample<T>[] validDataSamplesCollection = timeSerieArray.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            DataSample<T> higherDataSample = null;

            if (timeSerieArray.Length == 0)
            {
                return null;
            }

            if (validDataSamplesCollection.Count() == 0)
            {
                // When there is no valid sample and no options.Time, the result is null.
                return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value): null;
            }

            higherDataSample = validDataSamplesCollection.First();
            for (var index = 0; index < validDataSamplesCollection.Length; index++) {
                // Only a strictly larger value replaces the current one, so among equal maxima the
                // first in input order is kept.
                if (TimeSeriesOperator<T>.Instance.Compare(higherDataSample.Value, validDataSamplesCollection[index].Value) < 0) {
                    higherDataSample = validDataSamplesCollection[index];
                }
            }
            int dataSamplesCount = timeSerieArray.Length - validDataSamplesCollection.Length;
            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, timeSerieArray.Length, dataSamplesCount);
            var quality = options.QualityMethod.Compute(timeSerieArray);
            // Without options.Time the result carries the time of the maximum sample itself.
            if (!options.Time.HasValue)
            {
                return DataSample
                        .Create(higherDataSample.Time, higherDataSample.Value)
                        .WithQuality(quality)
                        .WithValidity(dataSamplesValidity);
            }
            return DataSample
                .Create(options.Time.Value, higherDataSample.Value)
                .WithQuality(quality)
                .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the higher value of a date-tagged time serie values for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the higher values,</param>
		/// <param name="time"> Time for which we want to obtain the maximum value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		[Obsolete("Use the Max(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Max<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

			var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
			return Max(timeSeries, time, validityThreshold, dataSampleQualityMethod);
		}

		/// <summary>
		/// Returns the higher value of a date-tagged time serie values for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series that we want to retrieve the higher value,</param>
		/// <param name="time">Time for which we want to obtain the maximum value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		/// <returns>Maximum value of the time series in a DateTime</returns>
		[Obsolete("Use the Max(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Max<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold, IDataSampleQualityMethod dataSampleQualityMethod)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));

            // The explicit time is wrapped into options. Because Time is always set, Max never
            // falls back to the time of the sample it found.
            var options = new TimeSeriesComputeAggregationOptions { Time = time, ValidityThreshold = validityThreshold, QualityMethod = dataSampleQualityMethod};
            return Max(timeSeries, options);

		}

		/// <summary>
		/// Returns the sum of all the values of a time series
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series with all the values</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>The sum of all the values of a time series</returns>
		public static DataSample<T> Sum<T>(IEnumerable<DataSample<T>> timeSeries, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(options, nameof(options));

            // The threshold is a percentage from 0 to 100. A byte can never be negative, so only
            // the upper bound matters.
            ContractReboot.Requires<ArgumentException>(options.ValidityThreshold >= 0 && options.ValidityThreshold <= 100, null);

            // The sum is always stamped at options.Time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            var timeSerieArray = timeSeries.ToArray();
            DataSample<T>[] validDataSamplesCollection = timeSerieArray.Where(ds => !ds.IsInvalidOrMissing()).ToArray();

            if (timeSerieArray.Length == 0)
            {
                return null;
            }

            if (validDataSamplesCollection.Count() == 0)
            {
                return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value) : null;
            }

            // The sum starts from default(T). It uses only the valid samples, while validity is
            // judged against the whole input.
            T sum = default;
            foreach (DataSample<T> dataSample in validDataSamplesCollection.Where(delegate (DataSample<T> t) {
                return !t.IsMissing;
            }))
            {
                sum = TimeSeriesOperator<T>.Instance.Add(sum, dataSample.Value);
            }


            int dataSamplesCount = timeSerieArray.Length - validDataSamplesCollection.Length;
            if (dataSamplesCount == timeSerieArray.Length)
            {
                return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value) : null;
            }

            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, timeSerieArray.Length, dataSamplesCount);

            var quality = options.QualityMethod.Compute(timeSerieArray);
            return DataSample
                .Create(options.Time.Value, sum)
                .WithQuality(quality)
                .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the sum of all the values of a time series for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series with all the values.</param>
		/// <param name="time">Time for where we want to sum.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		[Obsolete("Use the Sum(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Sum<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

			var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
			return Sum(timeSeries, time, validityThreshold, dataSampleQualityMethod);
		}

		/// <summary>
		/// Returns the sum of all the values of a time series for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples.</typeparam>
		/// <param name="timeSeries">Time series with all the values.</param>
		/// <param name="time">Time for where we want to sum.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		[Obsolete("Use the Sum(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Sum<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold, IDataSampleQualityMethod dataSampleQualityMethod)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));

            // The explicit time is wrapped into options. Sum requires options.Time, and this
            // wrapper always sets it.
            var options = new TimeSeriesComputeAggregationOptions { Time = time, ValidityThreshold = validityThreshold, QualityMethod = dataSampleQualityMethod}; 
            return Sum(timeSeries, options);
		}

		/// <summary>
		/// Returns the Average of all the values of a time series
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series with all the values</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>The average of all the valid values of a time series</returns>
		public static DataSample<T> Average<T>(IEnumerable<DataSample<T>> timeSeries, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(options, nameof(options));

            ContractReboot.Requires<ArgumentException>(options.ValidityThreshold >= 0 && options.ValidityThreshold <= 100, null);

            // The average is always stamped at options.Time, so a missing time is rejected.
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            DataSample<T>[] timeSerieArray = timeSeries.ToArray();
            DataSample<T>[] validDataSamplesCollection = timeSerieArray.Where(ds => !ds.IsInvalidOrMissing()).ToArray();

            if (timeSerieArray.Length == 0)
            {
                return null;
            }
            if (validDataSamplesCollection.Count() == 0)
            {
                return options.Time.HasValue? DataSample<T>.CreateMissing(options.Time.Value) : null;
            }

            T sum = default;
            foreach (DataSample<T> dataSample in validDataSamplesCollection.Where(delegate (DataSample<T> t) {
                return !t.IsMissing;
            }))
            {
                sum = TimeSeriesOperator<T>.Instance.Add(sum, dataSample.Value);
            }

            // This is the number of invalid or missing samples, which is used for the validity
            // share.
            int dataSamplesCount = timeSerieArray.Length - validDataSamplesCollection.Length;
            if (dataSamplesCount == timeSerieArray.Length)
            {
                return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value) : null;
            }

            // The sum is divided by the number of valid samples only. For example, valid values 2,
            // 4 and 6 give 12 × (1 / 3) = 4. The weight is computed in float precision.
            sum = TimeSeriesOperator<T>.Instance.ApplyWeight(sum, 1 / (float)validDataSamplesCollection.Length);
            bool dataSamplesValidity = GetTheDataSamplesValidity(options.ValidityThreshold, timeSerieArray.Length, dataSamplesCount);

            var quality = options.QualityMethod.Compute(timeSerieArray);
            return DataSample
                .Create(options.Time.Value, sum)
                .WithQuality(quality)
                .WithValidity(dataSamplesValidity);
        }

		/// <summary>
		/// Returns the Average of all the values of a time series for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="timeSeries">Time series with all the values.</param>
		/// <param name="time">Epoch for where we want to find for the average value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		[Obsolete("Use the Average(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Average<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

			var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
			return Average(timeSeries, time, validityThreshold, dataSampleQualityMethod);
		}

		/// <summary>
		/// Returns the Average of all the values of a time series for the specified time.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples.</typeparam>
		/// <param name="timeSeries">Time series with all the values.</param>
		/// <param name="time">Epoch for where we want to find for the average value.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		[Obsolete("Use the Average(IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead")]
        public static DataSample<T> Average<T>(IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold, IDataSampleQualityMethod dataSampleQualityMethod)
		{
			ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

			ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));

            // The explicit time is wrapped into options. Average requires options.Time, and this
            // wrapper always sets it.
            var options = new TimeSeriesComputeAggregationOptions { Time = time, ValidityThreshold = validityThreshold, QualityMethod = dataSampleQualityMethod}; 
            return Average(timeSeries, options);
		}

		/// <summary>
		/// Returns the time aggregation value for the given time series.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="type">Aggregation type that must be performed.</param>
		/// <param name="timeSeries">Time Series that must be evaluated.</param>
		/// <param name="time">Epoch that must be reported.</param>
		/// <returns>Aggregated value for the given time span.</returns>
		[Obsolete(" Use the Aggregate(AggregateType, IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead ")]
        public static DataSample<T> Aggregate<T>(AggregateType type, IEnumerable<DataSample<T>> timeSeries, DateTime time)
        {
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

            // The default quality method is used when the caller gives none.
            var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
            return Aggregate(type, timeSeries, time, dataSampleQualityMethod);
        }

		/// <summary>
		/// Returns the time aggregation value for the given time series.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="type">Aggregation type that must be performed.</param>
		/// <param name="timeSeries">Time Series that must be evaluated.</param>
		/// <param name="time">Epoch that must be reported.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		/// <returns>Aggregated value for the given time span.</returns>
		[Obsolete(" Use the Aggregate(AggregateType, IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead ")]
        public static DataSample<T> Aggregate<T>(AggregateType type, IEnumerable<DataSample<T>> timeSeries, DateTime time, IDataSampleQualityMethod dataSampleQualityMethod)
        {
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));

            ValidationHelper.IsDefined(type, nameof(type));
            // Passing a validity threshold of 0 means the validity flag always comes out true.
            return Aggregate(type, timeSeries, time, 0, dataSampleQualityMethod);
        }

		/// <summary>
		/// Returns the time aggregation value for the given time series.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="type">Aggregation type that must be performed.</param>
		/// <param name="timeSeries">Time Series that must be evaluated.</param>
		/// <param name="time">Epoch that must be reported.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <returns>Aggregated value for the given time span.</returns>
		[Obsolete(" Use the Aggregate(AggregateType, IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead ")]
        public static DataSample<T> Aggregate<T>(AggregateType type, IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold)
        {
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
            ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);

            var dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
            return Aggregate(type, timeSeries, time, validityThreshold, dataSampleQualityMethod);
        }

		/// <summary>
		/// Returns the time aggregation value for the given time series.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="type">Aggregation type that must be performed.</param>
		/// <param name="timeSeries">Time Series that must be evaluated.</param>
		/// <param name="options">The options involved in the time serie computation</param>
		/// <returns>Aggregated value for the given time span.</returns>
		public static DataSample<T> Aggregate<T>(AggregateType type, IEnumerable<DataSample<T>> timeSeries, TimeSeriesComputeAggregationOptions options)
        {
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(options, nameof(options));
            ContractReboot.Requires<ArgumentOutOfRangeException>(options.ValidityThreshold >= 0 && options.ValidityThreshold <= 100, null);

            var timeSerieArray = timeSeries.ToArray();

            // Unknown types are not rejected here. Any type not matched below falls through to
            // Average.
            if (type == AggregateType.Minimum)
            {
                // The original sequence is passed on, not timeSerieArray, so the input is
                // enumerated again by the callee.
                return Min(timeSeries, options);
            }
            else if (type == AggregateType.Maximum)
            {
                return Max(timeSeries, options);
            }
            else if (type == AggregateType.Sum)
            {
                return Sum(timeSeries, options);
            }
            else if (type == AggregateType.TrapezoidalIntegral)
            {
                return TrapezoidalIntegral(timeSeries, options);
            }
            else if (type == AggregateType.RectangleIntegral)
            {
                return RectangleIntegral(timeSeries, options);
            }
            else if (type == AggregateType.Last)
            {
                if (timeSeries.Count() == 0)
                {
                    return null;
                }

                // Last only considers samples flagged valid, ordered by time. OrderBy is stable,
                // so among equal times the sample that comes later in the input wins.
                DataSample<T>[] validDataSamplesCollection = timeSerieArray.Where(ds => ds.IsValid).OrderBy(dataSample => dataSample.Time).ToArray();
                DataSample<T> lastDataSample = validDataSamplesCollection.LastOrDefault();

                // When there is no valid sample, a missing sample is returned stamped at
                // options.Time, or null if no time is set.
                if (lastDataSample == null || lastDataSample.IsMissing)
                {
                    return options.Time.HasValue ? DataSample<T>.CreateMissing(options.Time.Value) : null;
                }

                var qualityLast = options.QualityMethod.Compute(timeSeries.ToArray());
                // Validity here counts every sample not flagged valid as invalid.
                bool dataSampleValidity = GetTheDataSamplesValidity(options.ValidityThreshold, timeSerieArray.Length, timeSerieArray.Length - validDataSamplesCollection.Length);

                // Without options.Time the result carries the time of the last valid sample
                // itself.
                if (!options.Time.HasValue)
                {
                    return DataSample
                            .Create(lastDataSample.Time, lastDataSample.Value)
                            .WithQuality(qualityLast)
                            .WithValidity(dataSampleValidity);
                }

                return DataSample
                        .Create(options.Time.Value, lastDataSample.Value)
                        .WithQuality(qualityLast)
                        .WithValidity(dataSampleValidity);
            }
            else if (type == AggregateType.Count)
            {

                return Count<T>(timeSeries, options);
            }
            else if (type == AggregateType.Median || type == AggregateType.StandardDeviation)
            {
                return MedianOrStandardDeviation(type, timeSerieArray, options);
            }

            // AggregateType.Average and any other type that is not listed above end up here.
            return Average(timeSeries, options);

        }

		/// <summary>
		/// Returns the time aggregation value for the given time series.
		/// </summary>
		/// <typeparam name="T">Data type that represents the value of the data samples</typeparam>
		/// <param name="type">Aggregation type that must be performed.</param>
		/// <param name="timeSeries">Time Series that must be evaluated.</param>
		/// <param name="time">Epoch that must be reported.</param>
		/// <param name="validityThreshold">Validity threshold.</param>
		/// <param name="dataSampleQualityMethod">Data sample quality calculation method.</param>
		/// <returns>Aggregated value for the given time span.</returns>
		[Obsolete(" Use the Aggregate(AggregateType, IEnumerable<DataSample<T>>, TimeSeriesComputeAggregationOptions) instead ")]
        public static DataSample<T> Aggregate<T>(AggregateType type, IEnumerable<DataSample<T>> timeSeries, DateTime time, byte validityThreshold, IDataSampleQualityMethod dataSampleQualityMethod)
        {
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
            ContractReboot.Requires<ArgumentOutOfRangeException>(validityThreshold >= 0 && validityThreshold <= 100, null);
            ValidationHelper.IsNotNull(dataSampleQualityMethod, nameof(dataSampleQualityMethod));
            // The older overloads only wrap their arguments into options and forward them, so
            // every rule lives in the options-based overloads.
            var options = new TimeSeriesComputeAggregationOptions { Time = time, ValidityThreshold = validityThreshold, QualityMethod = dataSampleQualityMethod}; 
            return Aggregate(type, timeSeries, options);
        }

        /// <summary>
        /// Applies the median or the standard deviation of the valid samples, stamped at
        /// <see cref="TimeSeriesComputeAggregationOptions.Time"/>, with the validity threshold and
        /// quality of the other aggregations.
        /// </summary>
        /// <typeparam name="T">The type of the values.</typeparam>
        /// <param name="type">Median or standard deviation.</param>
        /// <param name="dataSamples">The data samples.</param>
        /// <param name="options">The aggregation options.</param>
        /// <returns>The aggregated data sample, or null when there is no sample.</returns>
        private static DataSample<T> MedianOrStandardDeviation<T>(AggregateType type, DataSample<T>[] dataSamples, TimeSeriesComputeAggregationOptions options)
        {
            if (!options.Time.HasValue)
            {
                throw new ArgumentException(TimeSeriesResources.TimeNull, nameof(options));
            }

            if (dataSamples.Length == 0)
            {
                return null;
            }

            DataSample<T>[] validDataSamples = dataSamples.Where(ds => !ds.IsInvalidOrMissing()).ToArray();
            if (validDataSamples.Length == 0)
            {
                return DataSample<T>.CreateMissing(options.Time.Value);
            }

            DataSample<T> result = FendaVia.Em2s.ComputeMethods.TimeSeriesAggregation.Aggregate(type, options.Time.Value, validDataSamples);
            if (result.IsMissing)
            {
                return result;
            }

            return DataSample
                .Create(options.Time.Value, result.Value)
                .WithQuality(options.QualityMethod.Compute(dataSamples))
                .WithValidity(GetTheDataSamplesValidity(options.ValidityThreshold, dataSamples.Length, dataSamples.Length - validDataSamples.Length));
        }

        /// <summary>
        /// Works out whether enough of the samples are valid. The share of valid samples is turned
        /// into a percentage and cut down to a whole number before it is compared with
        /// validityThreshold. For example, 10 samples with 3 invalid give (10 - 3) / 10 = 0.7,
        /// which becomes 70, so a threshold of 70 passes and 71 fails. With 2 valid out of 3 the
        /// share is 66.66…, which becomes 66, so a threshold of 67 fails.
        /// </summary>
        private static bool GetTheDataSamplesValidity(byte validityThreshold, int dataSamplesCount, int invalidDataSamplesCount)
        {
            float validDataSamplesCount = (float)(dataSamplesCount - invalidDataSamplesCount) / (float)dataSamplesCount;
            byte indicatorValidityThreshold = ((byte)(validDataSamplesCount * 100));
            // The comparison is inclusive, so a threshold of 0 always passes and a threshold of
            // 100 passes only when no sample is invalid.
            if (indicatorValidityThreshold >= validityThreshold) {
                return true;
            }
            return false;
        }

    }
}
