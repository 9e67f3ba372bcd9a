using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods
{
    public static class ComputeMethodsExtensions
    {
        /// <summary>
        /// Determine si un sample dépasse le max gap
        /// </summary>
        /// <param name="samples">samples</param>
        /// <param name="startPeriod">début de la période</param>
        /// <param name="endPeriod">fin de la période</param>
        /// <param name="maxGap">le maxgap. Si null, on retourne false</param>
        public static bool ExceedsMaxGap<T>(this IEnumerable<DataSample<T>> samples, DateTime startPeriod, DateTime endPeriod,
            TimeSpan? maxGap)
        {
            if (!maxGap.HasValue)
                return false;

            // Period bounds are added so gaps before the first and after the last sample count;
            // Distinct keeps a sample at a bound from giving a zero gap.
            var orderedSamples = samples
                .Select(s => s.Time)
                .Concat(new []{startPeriod, endPeriod})
                .Distinct()
                .OrderBy(d => d);

            DateTime? previousSampleTime = null;
            foreach (var sampleTime in orderedSamples)
            {
                if (previousSampleTime.HasValue)
                {
                    TimeSpan? gapFromPreviousSample = sampleTime - previousSampleTime;
                    // The gap must be strictly greater than maxGap: with maxGap 10 min, samples at
                    // 10:00 and 10:10 pass, 10:00 and 10:11 fail.
                    if (gapFromPreviousSample > maxGap.Value)
                    {
                        return true;
                    }
                }

                previousSampleTime = sampleTime;
            }

            // An empty sample set still checks endPeriod minus startPeriod, so a period longer
            // than maxGap with no samples returns true.
            return false;
        }

        public static bool ExceedsMaxGap(this DataSample sample, DateTime referenceDate, TimeSpan? maxGap)
        {
            // Only a reference date after the sample counts; maxGap is rounded to seconds before
            // comparison, so sub-second parts of it are ignored.
            return maxGap.HasValue && referenceDate > sample.Time && referenceDate - sample.Time > maxGap.Value.RoundToSeconds();
        }

        /// <summary>
        /// Yields consecutive pairs of samples in time order, ending with a pair that carries the
        /// last state up to periodEndDate.
        /// </summary>
        public static IEnumerable<StateSwitchPair> GetStateSwitchPairs(this IEnumerable<DataSample<double>>? dataSamples, DateTime periodStartTime, DateTime periodEndDate,
            double onState, bool extendPreviousSampleToStartDate = true)
        {
            if (dataSamples == null)
            {
                yield break;
            }

            DataSample<double>? previousSample = null;
            foreach (var dataSample in dataSamples.OrderBy(o => o.Time))
            {
                // A missing sample yields a pair from that sample to itself and ends the
                // enumeration, so later samples are never paired.
                if (dataSample.IsMissing)
                {
                    // si on trouve un missing, on considère que l'état est actif jusqu'à la fin de la période
                    // et on arrête de calculer les paires
                    yield return new StateSwitchPair(dataSample, dataSample, onState);
                    yield break;
                }

                var sample = dataSample.Create();

                // The time is moved only on the copy; the pair below uses that copy as its end.
                if (extendPreviousSampleToStartDate && dataSample.Time < periodStartTime)
                {
                    // on change la date de l'échantillon à la date de début de période
                    sample.WithTime(periodStartTime);
                }

                if (previousSample != null)
                {
                    // on n'a fait le traitement que s'il y a un état précédent
                    var stateSwitchPair = new StateSwitchPair(previousSample, (DataSample<double>)sample, onState);

                    yield return stateSwitchPair;
                }

                // The copy, possibly moved to periodStartTime, becomes the start of the next pair.
                previousSample = (DataSample<double>)sample;
            }

            // on vient de parcourir les échantillons de l'état
            // si le dernier échantillon de l'état n'est pas en fin de période, on prolonge cet état
            // (on applique l'état du dernier échantillon à la période restante)
            if (previousSample != null && previousSample.Time < periodEndDate)
            {
                yield return new StateSwitchPair(previousSample, (DataSample<double>)previousSample.Create().WithTime(periodEndDate), onState);
            }
        }


        internal static IEnumerable<DataSample> ExtendsBeforePeriodDataSample(this IEnumerable<DataSample> dataSamples,
            TimeSeriesInputDataFilter query, Func<DataSample> getBeginningDataSample)
        {
            // Computed while streaming, so the policy checks below only see it after every input
            // sample has been yielded.
            var hasSampleAtInputDataStartTime = false;
            // In FAI9 we use query.IgnoreMissingValues to decide whether we should return a missing sample or not.
            // But when no value has been previously provided, beginning sample may be missing. We have to always provide a beginning sample.
            // For that, we don't want to follow this rule.

            foreach (var dataSample in dataSamples)
            {
                hasSampleAtInputDataStartTime |= dataSample.Time.Equals(query.InputDataStartTime);
                yield return dataSample;
            }

            // The beginning sample is appended after the input samples, not before; callers
            // needing order must sort.
            if (query.PreviousSampleQueryPolicy == PreviousSampleQueryPolicy.Never)
            {
                // if the policy is defined to not query the previous sample, we don't want to provide one.
                yield break;
            }

            if (query.PreviousSampleQueryPolicy == PreviousSampleQueryPolicy.WhenNoSampleAtStartTime &&
                hasSampleAtInputDataStartTime)
            {
                // if there is at least one value in the provider at time == inputDataStartTime
                // we don't have to provide the previous value returned by store
                yield break;
            }

            
            // The factory is called only when the policy asks for it, so a store lookup is skipped
            // otherwise.
            var beginningDataSample = getBeginningDataSample();

            // We only want to return a beginning sample if it's not missing.
            // In FAI9 we use query.IgnoreMissingValues to decide whether we should return a missing sample or not.
            // But when no value has been previously provided, beginning sample may be missing. We have to always provide a beginning sample.
            // For that, we don't want to follow this rule.
            if (beginningDataSample != null && !beginningDataSample.IsMissing)
            {
                yield return beginningDataSample;
            }
        }

        internal static IEnumerable<DataSample> ExtendsAfterPeriodDataSample(this IEnumerable<DataSample> dataSamples,
            TimeSeriesInputDataFilter query, Func<DataSample> getEndingDataSample)
        {
            foreach (var dataSample in dataSamples)
            {
                yield return dataSample;
            }

            // The ending sample factory is invoked only when the filter asks for the sample after
            // the period.
            if (!query.IncludeDataSampleAfterThePeriod)
            {
                yield break;
            }

            var endingDataSample = getEndingDataSample();

            // we do not take into account query.IgnoreMissingValues.
            if (endingDataSample != null && !endingDataSample.IsMissing)
            {
                yield return endingDataSample;
            }
        }

        internal static IEnumerable<DataSample> IgnoreInvalidDataSamples(this IEnumerable<DataSample> dataSamples,
            TimeSeriesInputDataFilter query)
        {
            if (!query.IgnoreInvalidValues)
            {
                return dataSamples;
            }

            // Deferred filter: validity is read when the result is enumerated, not here.
            return dataSamples.Where(d => d.IsValid);
        }

        internal static IEnumerable<DataSample> IgnoreMissingDataSamples(this IEnumerable<DataSample> dataSamples,
            TimeSeriesInputDataFilter query)
        {
            if (!query.IgnoreMissingValues)
            {
                return dataSamples;
            }

            return dataSamples.Where(d => !d.IsMissing);
        }

        internal static IEnumerable<DataSample> PrependSamplesBeforeStart(this IEnumerable<DataSample> dataSamples,
            TimeSeriesInputDataFilter query, bool legacyFiltering)
        {
            // The extra query covers from the window start to one second before the first returned
            // sample, so it never returns that sample again.
            if (query.FillSamplesBeforeWindowFromStartTime)
            {
                // Assumes the incoming sequence is in time order; FirstOrDefault enumerates it
                // once and the loop below enumerates it again.
                var firstSample = dataSamples.FirstOrDefault(); // on récupère le premier sample à partir de la requête actuelle

                var endFillingTime =
                    firstSample?.Time ??
                    query.InputDataEndTime; // Si aucun DataSample n'a été ramené par la requête, on se base sur la date de fin de entrées

                var previousSampleTime = endFillingTime.AddSeconds(-1);
                // Example: window start 10:00, first sample 10:00 gives 09:59:59, which is before
                // the start, so no extra query runs.
                if (previousSampleTime >= query.InputDataStartTime
                ) // s'il reste des DataSamples entre le début de la période et le premier échantillon ramené
                {
                    // valeur avant du premier sample, jusqu'à 1 seconde avant le premier échantillon
                    var beforeQuery = new IntervalTimeSeriesQuery(query.InputDataStartTime, previousSampleTime);

                    // In legacy mode the invalid and missing filters are pushed into the query;
                    // otherwise prepended samples arrive unfiltered.
                    if (legacyFiltering)
                    {
                        if (query.IgnoreInvalidValues)
                        {
                            beforeQuery.IsValid = true;
                        }

                        if (query.IgnoreMissingValues)
                        {
                            beforeQuery.IsMissing = false;
                        }
                    }

                    foreach (var beforeDataSample in query.TimeSeries.GetDataSamplesInternal(beforeQuery))
                    {
                        yield return beforeDataSample;
                    }
                }
            }

            foreach (var dataSample in dataSamples)
            {
                yield return dataSample;
            }
        }
    }
}
