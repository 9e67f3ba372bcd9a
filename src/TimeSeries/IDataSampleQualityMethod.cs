using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the interface that quality methods are required to implement.
    /// </summary>
    public interface IDataSampleQualityMethod
    {
        /// <summary>
        /// Computes the data sample quality using the specified samples.
        /// </summary>
        /// <typeparam name="TValue">Data type.</typeparam>
        /// <param name="dataSamples">Samples.</param>
        /// <returns>Calculated quality of the samples provided via the <paramref name="dataSamples"/> parameter.</returns>
        DataSampleQuality Compute<TValue>(IReadOnlyCollection<DataSample<TValue>> dataSamples);
    }
}
