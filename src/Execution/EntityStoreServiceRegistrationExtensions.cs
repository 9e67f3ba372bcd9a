/*
 * Overloads that pass contract and implementation types, or a ready instance, to
 * IEntityStoreServiceRegistration.RegisterEntityStoreService. Every generic overload turns its
 * type arguments into Type values before making that call.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    public static class EntityStoreServiceRegistrationExtensions
    {
        public static void RegisterEntityStoreService<TImplementation>(this IEntityStoreServiceRegistration serviceRegistration) where TImplementation : class
        {
            ValidationHelper.IsNotNull(serviceRegistration, nameof(serviceRegistration));
            serviceRegistration.RegisterEntityStoreService(typeof(TImplementation));
        }

        /// <summary>
        /// The implementation type is registered as its own contract.
        /// </summary>
        public static void RegisterEntityStoreService(this IEntityStoreServiceRegistration serviceRegistration, Type implementationType)
        {
            ValidationHelper.IsNotNull(serviceRegistration, nameof(serviceRegistration));
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));
            serviceRegistration.RegisterEntityStoreService(implementationType, implementationType);
        }

        public static void RegisterEntityStoreService<TContract, TImplementation>(this IEntityStoreServiceRegistration serviceRegistration) where TImplementation : TContract
        {
            ValidationHelper.IsNotNull(serviceRegistration, nameof(serviceRegistration));
            // The contract must be an interface and must be assignable from the implementation, or
            // ArgumentException is thrown before anything is registered.
            ValidationHelper.IsTrue<ArgumentException>(typeof(TContract).IsInterface, null);
            ValidationHelper.IsTrue<ArgumentException>(typeof(TContract).IsAssignableFrom(typeof(TImplementation)), null);
            serviceRegistration.RegisterEntityStoreService(typeof(TContract), typeof(TImplementation));
        }

        /// <summary>
        /// The instance is registered under the static type TImplementation, so a caller can choose
        /// the contract by writing the type argument explicitly.
        /// </summary>
        public static void RegisterEntityStoreService<TImplementation>(this IEntityStoreServiceRegistration serviceRegistration, TImplementation instance) where TImplementation : class
        {
            ValidationHelper.IsNotNull(serviceRegistration, nameof(serviceRegistration));
            ValidationHelper.IsNotNull(instance, nameof(instance));
            serviceRegistration.RegisterEntityStoreService(typeof(TImplementation), instance);
        }
    }
}
