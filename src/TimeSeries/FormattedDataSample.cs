using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a data sample prepared for display: a copy of a data sample with a converted
    /// value and that value as text.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class FormattedDataSample<TValue> : DataSample<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedDataSample{TValue}"/> class whose
        /// text carries no unit symbol.
        /// </summary>
        /// <param name="dataSample">The data sample whose time and state are copied.</param>
        /// <param name="value">The value to display.</param>
        /// <param name="formattedValue">The value as text.</param>
        public FormattedDataSample(DataSample<TValue> dataSample, TValue value, string formattedValue)
            : this(dataSample, value, formattedValue, formattedValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedDataSample{TValue}"/> class.
        /// </summary>
        /// <param name="dataSample">The data sample whose time and state are copied.</param>
        /// <param name="value">The value to display.</param>
        /// <param name="formattedValue">The value as text.</param>
        /// <param name="formattedValueWithSymbol">The value as text, followed by the unit symbol if any.</param>
        public FormattedDataSample(DataSample<TValue> dataSample, TValue value, string formattedValue, string formattedValueWithSymbol)
            : base(NotNull(dataSample).Time, value, dataSample.IsMissing, dataSample.IsValid, dataSample.IsIgnored,
                dataSample.Quality, dataSample.Status, dataSample.UpdatedTime, dataSample.Tags)
        {
            FormattedValue = formattedValue;
            FormattedValueWithSymbol = formattedValueWithSymbol;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedDataSample{TValue}"/> class for a
        /// missing data sample, whose texts are empty.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="updatedTime">The time at which the data sample was stored, if known.</param>
        private FormattedDataSample(DateTime time, DateTime? updatedTime)
            : base(time, default, true, true, false, DataSampleQuality.Unknown, DataSampleStatus.Raw, updatedTime, null)
        {
            FormattedValue = string.Empty;
            FormattedValueWithSymbol = string.Empty;
        }

        /// <summary>
        /// Gets the value as text.
        /// </summary>
        public string FormattedValue { get; }

        /// <summary>
        /// Gets the value as text, followed by the unit symbol if any.
        /// </summary>
        public string FormattedValueWithSymbol { get; }

        /// <summary>
        /// Creates a formatted missing data sample.
        /// </summary>
        /// <param name="time">The time, in UTC and whole seconds.</param>
        /// <param name="updatedTime">The time at which the data sample was stored, if known.</param>
        /// <returns>The formatted missing data sample.</returns>
        public static FormattedDataSample<TValue> CreateFormattedMissing(DateTime time, DateTime? updatedTime)
        {
            return new FormattedDataSample<TValue>(time, updatedTime);
        }

        private static DataSample<TValue> NotNull(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));
            return dataSample;
        }
    }
}
