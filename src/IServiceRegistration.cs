using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Takes the registrations of services, by implementation type or by instance.
    /// </summary>
    public interface IServiceRegistration
    {
        /// <summary>
        /// Registers a service by its implementation type.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="implementationType">The type that implements the contract.</param>
        void RegisterService(Type contractType, Type implementationType);

        /// <summary>
        /// Registers a service instance.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="instance">The instance of the service.</param>
        void RegisterService(Type contractType, object instance);
    }
}
