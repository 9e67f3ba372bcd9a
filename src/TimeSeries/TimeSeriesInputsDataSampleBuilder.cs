/*
 * Collects samples per input series and packages them for computations. The single-sample builder
 * maps each series to a one-element list and rejects duplicates. The multi-sample builder appends
 * to a growing list per series, and building from it checks time order.
 * TimeSeriesInputsDataSamples indexes the lists by series Id and answers point, after and before
 * queries with a binary search. When no sample matches the time exactly, that search returns the
 * bitwise complement of the insertion point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    [Obsolete("Use the Compute() method of the ComputeMethod which take a TimeSeriesInputsDataSamples argument (with a 's' at the end)")]
    public sealed class TimeSeriesInputsDataSampleBuilder
    {
        private readonly Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>> inputDataSamples;

        public TimeSeriesInputsDataSampleBuilder()
        {
            this.inputDataSamples = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();
        }

        public void Add<TValue>(TimeSeriesDataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            this.Add(dataSample.TimeSeries, dataSample.DataSample);
        }

        public void Add<TValue>(TimeSeriesBase<TValue> timeSeries, DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            // Each series may be added only once; a second call for it throws instead of replacing
            // the sample.
            if (this.inputDataSamples.ContainsKey(timeSeries))
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(TimeSeriesResources.TimeSeriesAlreadyAdded, timeSeries.Name));
            }

            this.inputDataSamples.Add(timeSeries, new[] { dataSample });
        }

        public TimeSeriesInputsDataSample Build()
        {
            // The builder's own dictionary is passed on without copying, so samples added after
            // Build also appear in the built instance.
            return new TimeSeriesInputsDataSample(this.inputDataSamples);
        }
    }

    /// <summary>
    /// Lookups go through dataSamplesById, so any series object with the same Id as an input finds
    /// its samples, not only the instance used as key.
    /// </summary>
    public sealed class TimeSeriesInputsDataSamples
    {
        private readonly IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> dataSamples;
        private readonly IReadOnlyDictionary<Guid, IReadOnlyList<DataSample>> dataSamplesById;

        internal TimeSeriesInputsDataSamples(IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> inputsWithDataSamples)
        {
            ValidationHelper.IsNotNull(inputsWithDataSamples, nameof(inputsWithDataSamples));
            ThrowIfUnorderedSamplesFound(inputsWithDataSamples);
            this.dataSamples = inputsWithDataSamples;
            // ToDictionary throws ArgumentException if two input series share an Id.
            this.dataSamplesById = inputsWithDataSamples.ToDictionary(d => d.Key.Id, d => d.Value);
        }

        /// <summary>
        /// This constructor runs no order check, so the lists passed in must already be sorted by
        /// time for the binary-search queries to give correct answers.
        /// </summary>
        internal TimeSeriesInputsDataSamples(IEnumerable<ITimeSeriesDataSamples> inputsWithDataSamples)
        {
            var dictionary = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();
            var dictionaryById = new Dictionary<Guid, IReadOnlyList<DataSample>>();

            foreach (ITimeSeriesDataSamples inputDataSamples in inputsWithDataSamples)
            {
                dictionary.Add(inputDataSamples.TimeSeries, inputDataSamples.DataSamples);
                dictionaryById.Add(inputDataSamples.TimeSeries.Id, inputDataSamples.DataSamples);
            }

            this.dataSamples = dictionary;
            this.dataSamplesById = dictionaryById;
        }

        internal IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> DataSamples
        {
            get { return this.dataSamples; }
        }

        public DataSample<TValue>[] Get<TValue>(TimeSeriesBase<TValue> input)
        {
            ValidationHelper.IsNotNull(input, nameof(input));

            IReadOnlyList<DataSample> list;
            if (!this.dataSamplesById.TryGetValue(input.Id, out list))
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesDoesNotBelong);
            }

            // Returns a new array; Cast throws InvalidCastException when a stored sample is not a
            // DataSample of TValue.
            return list.Cast<DataSample<TValue>>().ToArray();
        }

        public DataSample<TValue> Get<TValue>(TimeSeriesBase<TValue> input, DateTime time)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            IReadOnlyList<DataSample> dataSamplesFound = this.Get((TimeSeriesBase)input);

            int index = Find(dataSamplesFound, time);

            // Floor example: with samples at 10:00, 10:05 and 10:10, querying 10:07 makes Find
            // return ~2, so index becomes 2 - 1 = 1 and the 10:05 sample is returned. Querying
            // 09:00 gives ~0, so index is -1 and null is returned.
            if (index < 0)
            {
                // If an exact match is not found take the floor
                index = ~index - 1;

                if (index < 0)
                {
                    // No floor found then return no sample instead of ceiling
                    return null;
                }
            }

            return (DataSample<TValue>)dataSamplesFound[index];
        }

        /// <summary>
        /// Yields samples from the one at time, or else the next later one, through the end of the
        /// series in ascending order.
        /// </summary>
        public IEnumerable<DataSample<TValue>> GetAfter<TValue>(TimeSeriesBase<TValue> input, DateTime time)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            return this.GetAfter((TimeSeriesBase)input, time).Cast<DataSample<TValue>>();
        }

        /// <summary>
        /// Yields samples from the one at time, or else the latest earlier one, back to the first
        /// sample, newest first.
        /// </summary>
        public IEnumerable<DataSample<TValue>> GetBefore<TValue>(TimeSeriesBase<TValue> input, DateTime time)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            return this.GetBefore((TimeSeriesBase)input, time).Cast<DataSample<TValue>>();
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy; an unknown Id throws
        /// InvalidOperationException.
        /// </summary>
        internal IReadOnlyList<DataSample> Get(TimeSeriesBase input)
        {
            ValidationHelper.IsNotNull(input, nameof(input));

            IReadOnlyList<DataSample> list;
            if (!this.dataSamplesById.TryGetValue(input.Id, out list))
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesDoesNotBelong);
            }

            return list;
        }

        internal IEnumerable<DataSample> GetAfter(TimeSeriesBase input, DateTime time)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            IReadOnlyList<DataSample> dataSamplesFound = this.Get(input);

            int index = Find(dataSamplesFound, time);

            if (index < 0)
            {
                // If an exact match is not found take the ceiling
                index = ~index;
            }

            // When time is past the last sample, the ceiling equals Count and the sequence is
            // empty.
            return GetAfter(dataSamplesFound, index);
        }

        internal IEnumerable<DataSample> GetBefore(TimeSeriesBase input, DateTime time)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            IReadOnlyList<DataSample> dataSamplesFound = this.Get(input);

            int index = Find(dataSamplesFound, time);

            if (index < 0)
            {
                // If an exact match is not found take the floor
                index = ~index - 1;
            }

            // When time is before the first sample, the floor is -1, so nothing is yielded.
            return GetBefore(dataSamplesFound, index).Cast<DataSample>();
        }

        /// <summary>
        /// Lazy iterator: the list is read only when the caller enumerates.
        /// </summary>
        private static IEnumerable<DataSample> GetAfter(IReadOnlyList<DataSample> dataSamplesFound, int index)
        {
            for (int i = index; i < dataSamplesFound.Count; i++)
            {
                yield return dataSamplesFound[i];
            }
        }

        private static IEnumerable<DataSample> GetBefore(IReadOnlyList<DataSample> dataSamplesFound, int index)
        {
            for (int i = index; i >= 0; i--)
            {
                yield return dataSamplesFound[i];
            }
        }

        /// <summary>
        /// Binary search over the time-ordered list. It returns the index of a sample at exactly
        /// time, any one of them if several share it. Otherwise it returns the complement of the
        /// first index whose time is later, for example ~3 when time is after all three samples.
        /// The midpoint is computed as start plus half the span, so start + end cannot overflow.
        /// </summary>
        private static int Find(IReadOnlyList<DataSample> dataSamples, DateTime time)
        {
            var start = 0;
            var end = dataSamples.Count - 1;

            while (start <= end)
            {
                int index = start + ((end - start) >> 1);

                int result = dataSamples[index].Time.CompareTo(time);
                if (result == 0)
                {
                    return index;
                }
                if (result < 0)
                {
                    start = index + 1;
                }
                else
                {
                    end = index - 1;
                }
            }

            return ~start;
        }

        private static void ThrowIfUnorderedSamplesFound(
            IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> inputsWithDataSamples)
        {
            // IsOrdered checks each list using the sample time as key; a single unordered list
            // rejects the whole input.
            if (inputsWithDataSamples.Any(s => !s.Value.IsOrdered(ds => ds.Time)))
            {
                throw new ArgumentException("Samples of inputsWithDataSamples must be ordered by time");
            }
        }
    }

    /// <summary>
    /// Unlike the single-sample builder, repeated adds for one series append to its list in call
    /// order, and Build checks that each list ended up ordered by time.
    /// </summary>
    public sealed class TimeSeriesInputsDataSamplesBuilder
    {
        private readonly IDictionary<TimeSeriesBase, List<DataSample>> inputsDataSamples;

        public TimeSeriesInputsDataSamplesBuilder()
        {
            this.inputsDataSamples = new Dictionary<TimeSeriesBase, List<DataSample>>();
        }

        public void Add<TValue>(TimeSeriesDataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            this.Add(dataSample.TimeSeries, dataSample.DataSample);
        }

        public void Add<TValue>(TimeSeriesDataSamples<TValue> dataSamples)
        {
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

            this.Add(dataSamples.TimeSeries, dataSamples.DataSamples);
        }

        public void Add<TValue>(TimeSeriesBase<TValue> input, params DataSample<TValue>[] dataSamples)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));
            // The cast selects the IEnumerable overload; without it, the array argument would bind
            // back to this params overload and recurse.
            this.Add(input, (IEnumerable<DataSample<TValue>>)dataSamples);
        }

        public void Add<TValue>(TimeSeriesBase<TValue> input, IEnumerable<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

            // IEnumerable<T> covariance lets the typed samples pass as DataSample without copying.
            this.Add((TimeSeriesBase)input, (IEnumerable<DataSample>)dataSamples);
        }

        public TimeSeriesInputsDataSamples Build()
        {
            // Build copies the dictionary but not the lists, which stay shared with the builder
            // and receive later adds.
            return new TimeSeriesInputsDataSamples(
                this.inputsDataSamples.ToDictionary(input => input.Key, input => (IReadOnlyList<DataSample>)input.Value));
        }

        internal void Add(TimeSeriesBase input, IEnumerable<DataSample> dataSamples)
        {
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

            List<DataSample> list;
            // The first add for a series creates its list; later adds extend the same list.
            if (!this.inputsDataSamples.TryGetValue(input, out list))
            {
                list = new List<DataSample>();
                this.inputsDataSamples.Add(input, list);
            }

            foreach (DataSample datatSample in dataSamples)
            {
                list.Add(datatSample);
            }
        }
    }
}
