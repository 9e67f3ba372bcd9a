using System;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// The exception thrown when an object cannot be added to, updated in or deleted from the objects a repository tracks.
    /// </summary>
    [Serializable]
    public class ObjectTrackerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTrackerException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ObjectTrackerException(string message)
            : base(message)
        {
        }
    }
}
