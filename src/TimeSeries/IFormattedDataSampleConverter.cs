namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represent the object performing the conversion of DataSample object.
    /// </summary>
    public interface IFormattedDataSampleConverter
    {
        /// <summary>
        /// Converts a <see cref="DataSample{T}"/> to <see cref="FormattedDataSample{T}"/>. Conversion is done for the provided <paramref name="timeSeries"/>.
        /// </summary>
        /// <param name="timeSeries">Source of the <paramref name="dataSample"/>.</param>
        /// <param name="dataSample">Represents the data sample to be converted.</param>
        /// <returns>Represents converted data sample.</returns>
        FormattedDataSample<double> GetFormattedDataSample(ScalarTimeSeries timeSeries, DataSample<double> dataSample);

        /// <summary>
        /// Converts the user data sample value to the ones defined in the reference unit.
        /// </summary>
        /// <param name="timeSeries">Source of the user data sample value to convert.</param>
        /// <param name="userDataSampleValue">value to convert.</param>
        /// <returns>The converted reference data sample value or null if the value is not valid.</returns>
        double? ConvertToReferenceUnitValue(TimeSeriesBase timeSeries, double? userDataSampleValue);
    }
}
