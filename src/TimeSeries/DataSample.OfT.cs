using System;
using System.Collections.Generic;
using System.Globalization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents an immutable data sample holding a value of type <typeparamref name="TValue"/>.
    /// Two data samples are equal when their time, value and state are equal; the stored time
    /// and the tags are not compared.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class DataSample<TValue> : DataSample, IDataSample<TValue>, IEquatable<DataSample<TValue>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSample{TValue}"/> class: a valid data
        /// sample with the raw status and an unknown quality.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="value">The value.</param>
        public DataSample(DateTime time, TValue value)
            : this(time, value, DataSampleStatus.Raw)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSample{TValue}"/> class: a valid data
        /// sample with the given status and an unknown quality.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="value">The value.</param>
        /// <param name="status">The status.</param>
        public DataSample(DateTime time, TValue value, DataSampleStatus status)
            : this(time, value, false, true, false, DataSampleQuality.Unknown, status, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSample{TValue}"/> class with all its
        /// parts.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="value">The value, ignored when the data sample is missing.</param>
        /// <param name="isMissing">Whether the data sample has no value.</param>
        /// <param name="isValid">Whether the data sample is valid.</param>
        /// <param name="isIgnored">Whether the data sample is ignored.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="status">The status.</param>
        /// <param name="updatedTime">The time at which the data sample was stored, if known.</param>
        /// <param name="tags">The tags.</param>
        internal DataSample(DateTime time, TValue value, bool isMissing, bool isValid, bool isIgnored,
            DataSampleQuality quality, DataSampleStatus status, DateTime? updatedTime, IReadOnlyList<string> tags)
            : base(time, isMissing, isValid, isIgnored, quality, status, updatedTime, tags)
        {
            // A missing data sample has no value, so it holds the default one.
            Value = isMissing ? default : value;
        }

        /// <summary>
        /// Gets the value of the data sample; the default value of <typeparamref name="TValue"/>
        /// when the data sample is missing.
        /// </summary>
        public TValue Value { get; }

        /// <summary>
        /// Creates a missing data sample: it has no value, is valid, has the raw status and an
        /// unknown quality.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <returns>The missing data sample.</returns>
        public static DataSample<TValue> CreateMissing(DateTime time)
        {
            return new DataSample<TValue>(time, default, true, true, false, DataSampleQuality.Unknown, DataSampleStatus.Raw, null, null);
        }

        /// <summary>
        /// Starts building a copy of this data sample.
        /// </summary>
        /// <returns>A builder initialized with the parts of this data sample.</returns>
        public DataSampleBuilder<TValue> Create()
        {
            return new DataSampleBuilder<TValue>(this);
        }

        /// <summary>
        /// Determines whether this data sample has the same time, value and state as another one.
        /// </summary>
        /// <param name="other">The other data sample.</param>
        /// <returns><see langword="true"/> if both data samples are equal; otherwise, <see langword="false"/>.</returns>
        public bool Equals(DataSample<TValue> other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Time == other.Time
                && IsMissing == other.IsMissing
                && IsValid == other.IsValid
                && IsIgnored == other.IsIgnored
                && Quality == other.Quality
                && Status == other.Status
                && EqualityComparer<TValue>.Default.Equals(Value, other.Value);
        }

        /// <summary>
        /// Determines whether this data sample has the same time, value and state as another object.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns><see langword="true"/> if <paramref name="obj"/> is an equal data sample; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as DataSample<TValue>);
        }

        /// <summary>
        /// Returns a hash code built from the time and the value.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return HashCode.Combine(Time, IsMissing, Value);
        }

        /// <summary>
        /// Returns the time, the value (or "Missing") and the state of the data sample.
        /// </summary>
        /// <returns>A text such as "2020-01-01 10:00:00Z 5 (Raw, Unknown)".</returns>
        public override string ToString()
        {
            string value = IsMissing ? "Missing" : Convert.ToString(Value, CultureInfo.InvariantCulture);
            string validity = IsValid ? string.Empty : ", Invalid";
            string ignored = IsIgnored ? ", Ignored" : string.Empty;

            return string.Format(CultureInfo.InvariantCulture, "{0:u} {1} ({2}, {3}{4}{5})",
                Time, value, Status, Quality, validity, ignored);
        }
    }
}
