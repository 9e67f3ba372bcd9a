/*
 * Collects the settings of a TimeSeriesInputDataFilter in a mutable, chainable object, and Build
 * hands the builder itself to the filter's constructor. A builder starts either as a copy of an
 * existing filter or from a series, its input samples and a time window. In the second case every
 * option is off and the policy is None. The series, samples and window are fixed at construction;
 * only the policy and the flags change. Each With method sets one of them and returns the same
 * builder, so calls chain.
 */
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.ComputeMethods
{
    public class TimeSeriesInputDataFilterBuilder
    {
        public TimeSeriesInputDataFilterBuilder(TimeSeriesInputDataFilter filter)
        {
            // Checks the filter before any of its properties are read.
            ValidationHelper.IsNotNull(filter);

            // Copies every setting, including the obsolete flags, so a filter can be rebuilt with
            // one or two options changed through the With methods.
            InputsDataSamples = filter.InputsDataSamples;
            TimeSeries = filter.TimeSeries;
            InputDataStartTime = filter.InputDataStartTime;
            InputDataEndTime = filter.InputDataEndTime;
            PreviousSampleQueryPolicy = filter.PreviousSampleQueryPolicy;
            IgnoreInvalidValues = filter.IgnoreInvalidValues;
            IgnoreMissingValues = filter.IgnoreMissingValues;
            IncludeDataSampleAtEndTime = filter.IncludeDataSampleAtEndTime;
            IncludeDataSampleAfterThePeriod = filter.IncludeDataSampleAfterThePeriod;
            FillSamplesBeforeWindowFromStartTime = filter.FillSamplesBeforeWindowFromStartTime;
        }

        public TimeSeriesInputDataFilterBuilder(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputsDataSamples, DateTime inputDataStartTime, DateTime inputDataEndTime)
        {
            InputsDataSamples = inputsDataSamples;
            TimeSeries = timeSeries;
            InputDataStartTime = inputDataStartTime;
            InputDataEndTime = inputDataEndTime;

            // Every option starts off and must be turned on explicitly with its With method.
            PreviousSampleQueryPolicy = PreviousSampleQueryPolicy.None;
            IgnoreInvalidValues = false;
            IgnoreMissingValues = false;
            IncludeDataSampleAtEndTime = false;
            IncludeDataSampleAfterThePeriod = false;
            FillSamplesBeforeWindowFromStartTime = false;
        }

        public TimeSeriesInputsDataSamples InputsDataSamples { get; }

        public TimeSeriesBase TimeSeries { get; }

        public DateTime InputDataStartTime { get; }

        public DateTime InputDataEndTime { get; }

        public PreviousSampleQueryPolicy PreviousSampleQueryPolicy { get; private set; }

        /// <summary>
        /// Marked obsolete, yet still copied from a source filter and still settable.
        /// </summary>
        [Obsolete("This flag is no longer used")]
        public bool IgnoreInvalidValues { get; private set; }

        [Obsolete("This flag is no longer used")]
        public bool IgnoreMissingValues { get; private set; }

        public bool IncludeDataSampleAtEndTime { get; private set; }

        public bool IncludeDataSampleAfterThePeriod { get; private set; }

        public bool FillSamplesBeforeWindowFromStartTime { get; private set; }

        public TimeSeriesInputDataFilterBuilder WithPreviousSampleQueryPolicy(PreviousSampleQueryPolicy policy)
        {
            PreviousSampleQueryPolicy = policy;
            return this;
        }

        [Obsolete("This flag is no longer used")]
        public TimeSeriesInputDataFilterBuilder WithIgnoreInvalidValues(bool shouldIgnoreInvalid)
        {
            IgnoreInvalidValues = shouldIgnoreInvalid;
            return this;
        }

        [Obsolete("This flag is no longer used")]
        public TimeSeriesInputDataFilterBuilder WithIgnoreMissingValues(bool shouldIgnoreMissing)
        {
            IgnoreMissingValues = shouldIgnoreMissing;
            return this;
        }

        public TimeSeriesInputDataFilterBuilder WithIncludeDataSampleAtEndTime(bool shouldIncludeDataSampleAtEndTime)
        {
            IncludeDataSampleAtEndTime = shouldIncludeDataSampleAtEndTime;
            return this;
        }

        public TimeSeriesInputDataFilterBuilder WithIncludeDataSampleAfterThePeriod(bool shouldIncludeDataSampleAfterThePeriod)
        {
            IncludeDataSampleAfterThePeriod = shouldIncludeDataSampleAfterThePeriod;
            return this;
        }

        /// <summary>
        /// Unlike the other With methods, calling this one with no argument turns the option on.
        /// </summary>
        public TimeSeriesInputDataFilterBuilder WithFillSamplesBeforeWindowFromStartTime(bool shouldFillSamplesBeforeWindowStartTime = true)
        {
            FillSamplesBeforeWindowFromStartTime = shouldFillSamplesBeforeWindowStartTime;
            return this;
        }

        /// <summary>
        /// Build does not reset the builder; calling it again after more With calls hands the
        /// changed settings to a new filter.
        /// </summary>
        public TimeSeriesInputDataFilter Build()
        {
            return new TimeSeriesInputDataFilter(this);
        }
    }
}
