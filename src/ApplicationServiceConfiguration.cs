using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// One service registered in an application configuration: its contract with either the type
    /// that implements it or the instance that serves it.
    /// </summary>
    public sealed class ApplicationServiceConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationServiceConfiguration"/> class
        /// for a service created from its implementation type.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="implementationType">The type that implements the contract.</param>
        public ApplicationServiceConfiguration(Type contractType, Type implementationType)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));

            ContractType = contractType;
            ImplementationType = implementationType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationServiceConfiguration"/> class
        /// for a service given as an instance.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="instance">The instance of the service.</param>
        public ApplicationServiceConfiguration(Type contractType, object instance)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(instance, nameof(instance));

            ContractType = contractType;
            Instance = instance;
        }

        /// <summary>
        /// Gets the contract type of the service.
        /// </summary>
        public Type ContractType { get; }

        /// <summary>
        /// Gets the type that implements the contract, or <see langword="null"/> when the service
        /// was given as an instance.
        /// </summary>
        public Type ImplementationType { get; }

        /// <summary>
        /// Gets the instance of the service, or <see langword="null"/> when the service is created
        /// from its implementation type.
        /// </summary>
        public object Instance { get; }
    }
}
