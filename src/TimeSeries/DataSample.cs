using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the base class of the immutable data samples of a time series: a time, in UTC
    /// and whole seconds, with its state. The value is held by <see cref="DataSample{TValue}"/>.
    /// </summary>
    public abstract class DataSample
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSample"/> class.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="isMissing">Whether the data sample has no value.</param>
        /// <param name="isValid">Whether the data sample is valid.</param>
        /// <param name="isIgnored">Whether the data sample is ignored.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="status">The status.</param>
        /// <param name="updatedTime">The time at which the data sample was stored, if known.</param>
        /// <param name="tags">The tags.</param>
        private protected DataSample(DateTime time, bool isMissing, bool isValid, bool isIgnored,
            DataSampleQuality quality, DataSampleStatus status, DateTime? updatedTime, IReadOnlyList<string> tags)
        {
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));
            ValidationHelper.IsNotNull(status, nameof(status));

            Time = time;
            IsMissing = isMissing;
            IsValid = isValid;
            IsIgnored = isIgnored;
            Quality = quality;
            Status = status;
            UpdatedTime = updatedTime;
            Tags = tags ?? Array.Empty<string>();
        }

        /// <summary>
        /// Gets the time of the data sample, in UTC and whole seconds.
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// Gets a value indicating whether the data sample has no value.
        /// </summary>
        public bool IsMissing { get; }

        /// <summary>
        /// Gets a value indicating whether the data sample is valid.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Gets a value indicating whether the data sample is ignored.
        /// </summary>
        public bool IsIgnored { get; }

        /// <summary>
        /// Gets the quality of the data sample.
        /// </summary>
        public DataSampleQuality Quality { get; }

        /// <summary>
        /// Gets the status of the data sample.
        /// </summary>
        public DataSampleStatus Status { get; }

        /// <summary>
        /// Gets the time at which the data sample was stored, or <see langword="null"/> for a
        /// data sample that was not read from a store.
        /// </summary>
        public DateTime? UpdatedTime { get; }

        /// <summary>
        /// Gets the tags of the data sample, such as the names of the validators it failed.
        /// </summary>
        public IReadOnlyList<string> Tags { get; }

        /// <summary>
        /// Starts building a data sample with the given time and value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="value">The value.</param>
        /// <returns>A builder of a valid data sample with the raw status and an unknown quality.</returns>
        public static DataSampleBuilder<TValue> Create<TValue>(DateTime time, TValue value)
        {
            return new DataSampleBuilder<TValue>(time, value);
        }
    }
}
