using System;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// The exception thrown when the stored object changed (or was deleted) since it was read.
    /// </summary>
    [Serializable]
    public class OptimisticConcurrencyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptimisticConcurrencyException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public OptimisticConcurrencyException(string message)
            : base(message)
        {
        }
    }
}
