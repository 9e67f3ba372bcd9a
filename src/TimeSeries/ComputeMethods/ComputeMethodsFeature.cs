using FendaVia.Em2s.Diagnostics;
using System.Runtime.CompilerServices;

namespace FendaVia.Em2s.TimeSeries.ComputeMethods
{
    /// <summary>
    /// Defines the compute methods feature.
    /// </summary>
    public enum ComputeMethodsFeature
    {
        /// <summary>
        /// Enables experimental compute methods features (so that they are available for databases). This feature is not safe to use because it was not yet properly tested.
        /// </summary>
        ExperimentalComputeMethods,

        /// <summary>
        /// Enables the legacy '<see cref="OvervaluedDataSampleQualityAttribute"/>' attribute to composite data samples.
        /// Beware! this legacy rule doesn't take into account the hierarchy order of data samples attributes to composite.
        /// By default, this legacy rule is disabled to reflect the intent of the default implementation of IDataSampleQualityMethod. 
        /// </summary>
        LegacyMissingAndInvalidManagementRule,
    }
}
