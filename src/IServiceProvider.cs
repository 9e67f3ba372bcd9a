using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives the services of an application, a context or an entity.
    /// </summary>
    public interface IServiceProvider
    {
        /// <summary>
        /// Gets the service of a given type.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>The service, or <c>null</c> when none is registered.</returns>
        object TryGetService(Type serviceType);
    }
}
