using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The exception thrown when an object that has become read-only is asked to change.
    /// </summary>
    public class ObjectReadOnlyException : InvalidOperationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectReadOnlyException"/> class.
        /// </summary>
        public ObjectReadOnlyException()
            : base("The object is read-only.")
        {
        }
    }
}
