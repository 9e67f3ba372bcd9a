/*
 * Holds one sample per input series for a single computation step, looked up by the series object.
 * The validity properties inspect only the first element of each list, and Get returns that
 * element cast to the requested value type, or null for an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    [Obsolete("Use the Compute() method of the ComputeMethod which take a TimeSeriesInputsDataSamples argument (with a 's' at the end)")]
    public sealed class TimeSeriesInputsDataSample
    {
        private readonly IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> dataSamples;

        internal TimeSeriesInputsDataSample(IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> inputsWithDataSamples)
        {
            ValidationHelper.IsNotNull(inputsWithDataSamples, nameof(inputsWithDataSamples));
            this.dataSamples = inputsWithDataSamples;
        }

        /// <summary>
        /// Copies each series' samples into an array; a series listed twice makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        internal TimeSeriesInputsDataSample(IEnumerable<ITimeSeriesDataSamples> inputsWithDataSamples)
        {
            var dictionary = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();

            foreach (ITimeSeriesDataSamples inputDataSamples in inputsWithDataSamples)
            {
                dictionary.Add(inputDataSamples.TimeSeries, inputDataSamples.DataSamples.ToArray());
            }

            this.dataSamples = dictionary;
        }

        public bool HasMissingValues
        {
            get { return this.dataSamples.Values.Any(dataSample => dataSample[0].IsMissing); }
        }

        public bool HasInvalidValues
        {
            get { return this.dataSamples.Values.Any(dataSample => !dataSample[0].IsMissing && !dataSample[0].IsValid); }
        }

        public bool AllValuesAreValid
        {
            // True when every first sample is present and valid; with no inputs at all, All
            // returns true.
            get { return this.dataSamples.Values.All(dataSample => !dataSample[0].IsMissing && dataSample[0].IsValid); }
        }

        public DataSample<TValue> Get<TValue>(TimeSeriesBase<TValue> input)
        {
            ValidationHelper.IsNotNull(input, nameof(input));

            IReadOnlyList<DataSample> list;

            if (!this.dataSamples.TryGetValue(input, out list))
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesDoesNotBelong);
            }

            if (list.Count == 0)
            {
                return null;
            }

            // Throws InvalidCastException if the stored sample is not a DataSample of TValue.
            return (DataSample<TValue>)list[0];
        }
    }
}
