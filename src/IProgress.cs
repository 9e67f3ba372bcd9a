namespace FendaVia.Em2s
{
    /// <summary>
    /// Receives the progress of an operation, as a value from 0 to 1 and the name of the current step.
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="value">The progress from 0 to 1, or <c>null</c> to keep the last value.</param>
        /// <param name="operation">The name of the current step, or <c>null</c> to keep the last one.</param>
        void Report(decimal? value, string operation);
    }
}
