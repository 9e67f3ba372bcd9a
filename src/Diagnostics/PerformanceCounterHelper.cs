using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Diagnostics
{
    /// <summary>
    /// Creates performance counters.
    /// </summary>
    public static class PerformanceCounterHelper
    {
        /// <summary>
        /// Creates the instance of a performance counter for a site of an application.
        /// </summary>
        /// <param name="application">The application that owns the counter.</param>
        /// <param name="description">The description of the counter.</param>
        /// <param name="site">The site whose instance of the counter is created; each call creates a new instance.</param>
        /// <returns>The counter, kept in the memory of the process, starting at zero.</returns>
        public static IPerformanceCounter Create(IExecutionApplication application, PerformanceCounterDescription description, SiteApplication site)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(description, nameof(description));

            return new InProcessPerformanceCounter(description);
        }
    }
}
