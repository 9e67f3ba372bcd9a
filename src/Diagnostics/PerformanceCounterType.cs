namespace System.Diagnostics
{
    /// <summary>
    /// The kinds of performance counters that the project describes. The platform's type of this
    /// name lives in a package that only works on Windows, so the project keeps its own, with the
    /// kinds it uses.
    /// </summary>
    public enum PerformanceCounterType
    {
        /// <summary>
        /// A number of items, such as the samples held in a cache.
        /// </summary>
        NumberOfItems32,

        /// <summary>
        /// A number of events per second, such as the queries that reach a store.
        /// </summary>
        RateOfCountsPerSecond32,
    }
}
