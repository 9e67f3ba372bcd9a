using System;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// The exception thrown when no object has the given id in the repository.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ObjectNotFoundException(string message)
            : base(message)
        {
        }
    }
}
