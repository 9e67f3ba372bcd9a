using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Creates the exceptions that many classes throw alike.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Creates the exception thrown when a disposed object is used.
        /// </summary>
        /// <param name="instance">The disposed object.</param>
        /// <returns>The exception.</returns>
        public static ObjectDisposedException CreateObjectDisposed(object instance)
        {
            return new ObjectDisposedException(instance?.GetType().FullName);
        }
    }
}
