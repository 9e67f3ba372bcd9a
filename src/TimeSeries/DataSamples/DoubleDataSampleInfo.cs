using System;

namespace FendaVia.Em2s.TimeSeries.DataSamples
{
    /// <summary>
    /// Describes a saved data sample of a scalar time series, as sent in time series events.
    /// </summary>
    public class DoubleDataSampleInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleDataSampleInfo"/> class.
        /// </summary>
        /// <param name="time">The time of the data sample.</param>
        /// <param name="value">The value, or <see langword="null"/> when the data sample is missing.</param>
        /// <param name="isValid">Whether the data sample is valid.</param>
        /// <param name="quality">The quality of the data sample.</param>
        public DoubleDataSampleInfo(DateTime time, double? value, bool isValid, DataSampleQuality quality)
        {
            Time = time;
            Value = value;
            IsValid = isValid;
            Quality = quality;
        }

        /// <summary>
        /// Gets or sets the time of the data sample.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the value, or <see langword="null"/> when the data sample is missing.
        /// </summary>
        public double? Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data sample is valid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the quality of the data sample.
        /// </summary>
        public DataSampleQuality Quality { get; set; }
    }
}
