using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Builds a <see cref="DataSample{TValue}"/>. The builder is mutable: each <c>With</c> method
    /// changes this builder and returns it, so calls can be chained or made one by one.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public sealed class DataSampleBuilder<TValue>
    {
        private readonly List<string> tags;
        private DateTime time;
        private TValue value;
        private bool isMissing;
        private bool isValid;
        private bool isIgnored;
        private DataSampleQuality quality;
        private DataSampleStatus status;
        private DateTime? updatedTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSampleBuilder{TValue}"/> class with the
        /// parts of an existing data sample.
        /// </summary>
        /// <param name="dataSample">The data sample to copy.</param>
        public DataSampleBuilder(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            time = dataSample.Time;
            value = dataSample.Value;
            isMissing = dataSample.IsMissing;
            isValid = dataSample.IsValid;
            isIgnored = dataSample.IsIgnored;
            quality = dataSample.Quality;
            status = dataSample.Status;
            updatedTime = dataSample.UpdatedTime;
            tags = new List<string>(dataSample.Tags);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSampleBuilder{TValue}"/> class for a
        /// valid data sample with the raw status and an unknown quality.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="value">The value.</param>
        public DataSampleBuilder(DateTime time, TValue value)
        {
            this.time = time;
            this.value = value;
            isValid = true;
            quality = DataSampleQuality.Unknown;
            status = DataSampleStatus.Raw;
            tags = new List<string>();
        }

        /// <summary>
        /// Sets the value; the data sample is then no longer missing.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithValue(TValue value)
        {
            this.value = value;
            isMissing = false;
            return this;
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithTime(DateTime time)
        {
            this.time = time;
            return this;
        }

        /// <summary>
        /// Sets the quality.
        /// </summary>
        /// <param name="quality">The quality.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithQuality(DataSampleQuality quality)
        {
            this.quality = quality;
            return this;
        }

        /// <summary>
        /// Sets the validity.
        /// </summary>
        /// <param name="isValid">Whether the data sample is valid.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithValidity(bool isValid)
        {
            this.isValid = isValid;
            return this;
        }

        /// <summary>
        /// Marks the data sample as invalid.
        /// </summary>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> Invalid()
        {
            return WithValidity(false);
        }

        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithStatus(DataSampleStatus status)
        {
            ValidationHelper.IsNotNull(status, nameof(status));

            this.status = status;
            return this;
        }

        /// <summary>
        /// Adds a tag after the tags already set.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>This builder.</returns>
        public DataSampleBuilder<TValue> WithTag(string tag)
        {
            ValidationHelper.IsNotNull(tag, nameof(tag));

            tags.Add(tag);
            return this;
        }

        /// <summary>
        /// Sets the time at which the data sample was stored; used by the stores.
        /// </summary>
        /// <param name="updatedTime">The time at which the data sample was stored, or <see langword="null"/>.</param>
        /// <returns>This builder.</returns>
        internal DataSampleBuilder<TValue> WithUpdatedTime(DateTime? updatedTime)
        {
            this.updatedTime = updatedTime;
            return this;
        }

        /// <summary>
        /// Builds the data sample from the parts set so far.
        /// </summary>
        /// <returns>The data sample.</returns>
        public DataSample<TValue> Build()
        {
            return new DataSample<TValue>(time, value, isMissing, isValid, isIgnored, quality, status, updatedTime, tags.ToArray());
        }

        /// <summary>
        /// Builds the data sample of a builder.
        /// </summary>
        /// <param name="builder">The builder, or <see langword="null"/>.</param>
        public static implicit operator DataSample<TValue>(DataSampleBuilder<TValue> builder)
        {
            return builder?.Build();
        }
    }
}
