namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods for <see cref="IProgress"/>; each does nothing when the progress is <c>null</c>.
    /// </summary>
    public static class ProgressExtensions
    {
        /// <summary>
        /// Reports a value, keeping the name of the step.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="value">The progress from 0 to 1.</param>
        public static void Report(this IProgress progress, decimal value)
        {
            progress?.Report(value, null);
        }

        /// <summary>
        /// Reports the name of the current step, keeping the value.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="operation">The name of the current step.</param>
        public static void Report(this IProgress progress, string operation)
        {
            progress?.Report(null, operation);
        }

        /// <summary>
        /// Reports the progress as a number of steps done.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="step">The number of steps done.</param>
        /// <param name="totalSteps">The number of steps in all.</param>
        /// <param name="operation">The name of the current step, or <c>null</c> to keep the last one.</param>
        public static void Report(this IProgress progress, int step, int totalSteps, string operation = null)
        {
            progress?.Report(totalSteps <= 0 ? 1m : (decimal)step / totalSteps, operation);
        }
    }
}
