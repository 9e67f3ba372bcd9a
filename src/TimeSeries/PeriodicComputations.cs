namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Diagnostics;

    /// <summary>
    /// Holds the settings for recomputing periodic results: whether recomputation is forced, and
    /// the period and offset used for it.
    /// </summary>
    public class PeriodicComputations
    {
        /// <summary>
        /// Gets or sets a value indicating if the periodic computations are always recomputed.
        /// </summary>
        public bool ForcePeriodicComputations { get; set; }

        /// <summary>
        /// Gets or sets the period of the periodic time computations that are recomputed.
        /// </summary>
        public TimeSpan RecomputationPeriod { get; set; }

        /// <summary>
        /// Offset applied to RecomputationPeriod.
        /// </summary>
        public TimeSpan RecomputationPeriodOffset { get; set; }
    }
}
