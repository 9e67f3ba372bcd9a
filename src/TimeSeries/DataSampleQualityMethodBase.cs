namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines the minimal behavior for a <see cref="IDataSampleQualityMethod"/> implementation.
/// </summary>
public abstract class DataSampleQualityMethodBase : IDataSampleQualityMethod
{
    public DataSampleQualityMethodBase()
    {
    }

    /// <summary>
    /// Derives a quality from the samples used in a computation.
    /// </summary>
    public abstract DataSampleQuality Compute<TValue>(IReadOnlyCollection<DataSample<TValue>> dataSamples);
}
