namespace FendaVia.Em2s.TimeSeries.DataSamples
{
    /// <summary>
    /// Provides the conversion of scalar data samples to <see cref="DoubleDataSampleInfo"/>.
    /// </summary>
    public static class DoubleDataSampleInfoExtensions
    {
        /// <summary>
        /// Describes a scalar data sample as a <see cref="DoubleDataSampleInfo"/>.
        /// </summary>
        /// <param name="dataSample">The data sample.</param>
        /// <returns>The description of the data sample.</returns>
        public static DoubleDataSampleInfo ToDoubleDataSampleInfo(this DataSample<double> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            return new DoubleDataSampleInfo(
                dataSample.Time,
                dataSample.IsMissing ? null : dataSample.Value,
                dataSample.IsValid,
                dataSample.Quality);
        }
    }
}
