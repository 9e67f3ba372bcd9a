using System;
using System.Collections;
using System.Collections.Generic;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A collection of values ordered by time, which may hold several values at the same time;
    /// the values at one time keep the order in which they were added. Enumerating it gives the
    /// values in ascending time order. The collection is not thread-safe, and it must not be
    /// changed while one of its enumerations is in use.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public sealed class TimeValuesCollection<T> : ITimeValuesCollection<T>
    {
        private readonly SortedList<DateTime, List<T>> values = new SortedList<DateTime, List<T>>();
        private int count;

        /// <summary>
        /// Initializes a new empty instance of the <see cref="TimeValuesCollection{T}"/> class.
        /// </summary>
        public TimeValuesCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeValuesCollection{T}"/> class holding
        /// the given values.
        /// </summary>
        /// <param name="values">The values, each with its time.</param>
        public TimeValuesCollection(IEnumerable<KeyValuePair<DateTime, T>> values)
        {
            ValidationHelper.IsNotNull(values, nameof(values));

            foreach (KeyValuePair<DateTime, T> value in values)
            {
                Add(value.Key, value.Value);
            }
        }

        /// <inheritdoc />
        public DateTime? FirstTime => values.Count == 0 ? null : values.Keys[0];

        /// <inheritdoc />
        public DateTime? LastTime => values.Count == 0 ? null : values.Keys[values.Count - 1];

        /// <inheritdoc />
        public int Count => count;

        /// <summary>
        /// Adds a value at a time, after the values already at that time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="value">The value.</param>
        public void Add(DateTime time, T value)
        {
            if (!values.TryGetValue(time, out List<T> list))
            {
                list = new List<T>();
                values.Add(time, list);
            }

            list.Add(value);
            count++;
        }

        /// <summary>
        /// Removes the values at a time that match a predicate.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="predicate">The predicate selecting the values to remove.</param>
        /// <returns>The number of values removed.</returns>
        public int Remove(DateTime time, Func<T, bool> predicate)
        {
            ValidationHelper.IsNotNull(predicate, nameof(predicate));

            if (!values.TryGetValue(time, out List<T> list))
            {
                return 0;
            }

            int removed = list.RemoveAll(value => predicate(value));
            count -= removed;

            if (list.Count == 0)
            {
                values.Remove(time);
            }

            return removed;
        }

        /// <summary>
        /// Removes all the values.
        /// </summary>
        public void Clear()
        {
            values.Clear();
            count = 0;
        }

        /// <summary>
        /// Removes the values from a time to another one, both included.
        /// </summary>
        /// <param name="startTime">The earliest time to clear, or <see langword="null"/> for no lower bound.</param>
        /// <param name="endTime">The latest time to clear, or <see langword="null"/> for no upper bound.</param>
        /// <returns>The number of values removed.</returns>
        public int Clear(DateTime? startTime, DateTime? endTime)
        {
            int start = startTime.HasValue ? FindFirstIndexAtOrAfter(startTime.Value) : 0;
            int end = endTime.HasValue ? FindLastIndexAtOrBefore(endTime.Value) : values.Count - 1;

            int removed = 0;
            for (int index = end; index >= start; index--)
            {
                removed += values.Values[index].Count;
                values.RemoveAt(index);
            }

            count -= removed;
            return removed;
        }

        /// <inheritdoc />
        public IEnumerable<T> GetValues(DateTime time)
        {
            if (values.TryGetValue(time, out List<T> list))
            {
                return list.ToArray();
            }

            return Array.Empty<T>();
        }

        /// <inheritdoc />
        public IEnumerable<T> GetValuesAfter(DateTime time)
        {
            for (int index = FindFirstIndexAtOrAfter(time); index < values.Count; index++)
            {
                foreach (T value in values.Values[index])
                {
                    yield return value;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<T> GetValuesBefore(DateTime time)
        {
            for (int index = FindLastIndexAtOrBefore(time); index >= 0; index--)
            {
                List<T> list = values.Values[index];
                for (int position = list.Count - 1; position >= 0; position--)
                {
                    yield return list[position];
                }
            }
        }

        /// <summary>
        /// Gets the latest time at or before a time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The latest time holding values up to <paramref name="time"/>, or <see langword="null"/> if there is none.</returns>
        public DateTime? GetTimeBefore(DateTime time)
        {
            int index = FindLastIndexAtOrBefore(time);
            return index >= 0 ? values.Keys[index] : null;
        }

        /// <summary>
        /// Gets the earliest time at or after a time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The earliest time holding values from <paramref name="time"/> on, or <see langword="null"/> if there is none.</returns>
        public DateTime? GetTimeAfter(DateTime time)
        {
            int index = FindFirstIndexAtOrAfter(time);
            return index < values.Count ? values.Keys[index] : null;
        }

        /// <summary>
        /// Enumerates the values in ascending time order.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (List<T> list in values.Values)
            {
                foreach (T value in list)
                {
                    yield return value;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Finds the index of the earliest time at or after a time; the number of times if there is none.
        /// </summary>
        private int FindFirstIndexAtOrAfter(DateTime time)
        {
            IList<DateTime> keys = values.Keys;
            int low = 0;
            int high = keys.Count;

            while (low < high)
            {
                int middle = low + ((high - low) / 2);
                if (keys[middle] < time)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            return low;
        }

        /// <summary>
        /// Finds the index of the latest time at or before a time; -1 if there is none.
        /// </summary>
        private int FindLastIndexAtOrBefore(DateTime time)
        {
            IList<DateTime> keys = values.Keys;
            int low = 0;
            int high = keys.Count;

            while (low < high)
            {
                int middle = low + ((high - low) / 2);
                if (keys[middle] <= time)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            return low - 1;
        }
    }
}
