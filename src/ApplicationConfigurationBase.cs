using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Stores the services and the web services that an application registers before it starts.
    /// Once frozen, the configuration refuses any further registration.
    /// </summary>
    public abstract class ApplicationConfigurationBase : IServiceRegistration
    {
        /// <summary>
        /// Each read-only collection wraps its backing list, so callers see later registrations
        /// without being able to modify the list.
        /// </summary>
        private readonly List<ApplicationServiceConfiguration> servicesType;
        private readonly ReadOnlyCollection<ApplicationServiceConfiguration> servicesTypeCollection;

        private readonly List<WebServiceDescription> webServices;

        /// <summary>
        /// Set once by <see cref="Freeze"/>; there is no way back.
        /// </summary>
        private bool isFrozen;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationConfigurationBase"/> class.
        /// </summary>
        protected ApplicationConfigurationBase()
        {
            servicesType = new List<ApplicationServiceConfiguration>();
            servicesTypeCollection = new ReadOnlyCollection<ApplicationServiceConfiguration>(servicesType);

            webServices = new List<WebServiceDescription>();
        }

        /// <summary>
        /// Gets the registered application services, in registration order.
        /// </summary>
        public ReadOnlyCollection<ApplicationServiceConfiguration> ServicesType => servicesTypeCollection;

        /// <summary>
        /// Registers a service by its implementation type. Registering a contract again replaces
        /// the earlier registration in place.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="implementationType">The type that implements the contract.</param>
        /// <exception cref="ArgumentNullException">A value is <see langword="null"/>.</exception>
        /// <exception cref="ObjectReadOnlyException">The configuration is frozen.</exception>
        public virtual void RegisterService(Type contractType, Type implementationType)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));

            CheckObjectState();

            SetService(new ApplicationServiceConfiguration(contractType, implementationType));
        }

        /// <summary>
        /// Registers a service instance. Registering a contract again replaces the earlier
        /// registration in place.
        /// </summary>
        /// <param name="contractType">The contract type of the service.</param>
        /// <param name="instance">The instance of the service.</param>
        /// <exception cref="ArgumentNullException">A value is <see langword="null"/>.</exception>
        /// <exception cref="ObjectReadOnlyException">The configuration is frozen.</exception>
        public virtual void RegisterService(Type contractType, object instance)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(instance, nameof(instance));

            CheckObjectState();

            SetService(new ApplicationServiceConfiguration(contractType, instance));
        }

        /// <summary>
        /// Registers a service by its contract and implementation types.
        /// </summary>
        /// <typeparam name="TContract">The contract type of the service.</typeparam>
        /// <typeparam name="TImplementation">The type that implements the contract.</typeparam>
        public void RegisterService<TContract, TImplementation>()
            where TImplementation : TContract
        {
            // Goes through the virtual overload, so the checks of derived configurations apply.
            RegisterService(typeof(TContract), typeof(TImplementation));
        }

        /// <summary>
        /// Registers a service whose implementation type is its own contract.
        /// </summary>
        /// <typeparam name="TImplementation">The type of the service.</typeparam>
        public void RegisterService<TImplementation>()
        {
            RegisterService(typeof(TImplementation));
        }

        /// <summary>
        /// Registers a service whose implementation type is its own contract.
        /// </summary>
        /// <param name="implementationType">The type of the service.</param>
        /// <exception cref="ArgumentNullException"><paramref name="implementationType"/> is <see langword="null"/>.</exception>
        public void RegisterService(Type implementationType)
        {
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));

            RegisterService(implementationType, implementationType);
        }

        /// <summary>
        /// Registers a web service. Registering the same factory again with the same host factory
        /// does nothing.
        /// </summary>
        /// <param name="factory">The factory of the web service.</param>
        /// <param name="hostFactory">The factory of the host that opens the web service.</param>
        /// <exception cref="ArgumentNullException">A value is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="factory"/> is already registered with another host factory.</exception>
        /// <exception cref="ObjectReadOnlyException">The configuration is frozen.</exception>
        public void RegisterWebService(IWebServiceFactory factory, IWebServiceHostFactory hostFactory)
        {
            ValidationHelper.IsNotNull(factory, nameof(factory));
            ValidationHelper.IsNotNull(hostFactory, nameof(hostFactory));

            CheckObjectState();

            WebServiceDescription webService = webServices.SingleOrDefault(description => description.Factory == factory);

            if (webService == null)
            {
                webServices.Add(new WebServiceDescription(factory, hostFactory));
            }
            else if (webService.HostFactory != hostFactory)
            {
                throw new ArgumentException(ExecutionResources.WebServiceFactoryAlreadyRegisteredWithDifferentHost, nameof(hostFactory));
            }
        }

        /// <summary>
        /// Makes the configuration read-only: every later registration throws
        /// <see cref="ObjectReadOnlyException"/>. The application freezes its configuration when
        /// it is built from it.
        /// </summary>
        internal void Freeze()
        {
            isFrozen = true;
        }

        /// <summary>
        /// Throws when the configuration is frozen. Every member that changes the configuration
        /// calls it first.
        /// </summary>
        /// <exception cref="ObjectReadOnlyException">The configuration is frozen.</exception>
        protected void CheckObjectState()
        {
            if (isFrozen)
            {
                throw new ObjectReadOnlyException();
            }
        }

        /// <summary>
        /// Adds a service, or replaces the one registered for the same contract at its position.
        /// </summary>
        private void SetService(ApplicationServiceConfiguration service)
        {
            int index = servicesType.FindIndex(item => item.ContractType == service.ContractType);

            if (index > -1)
            {
                servicesType[index] = service;
            }
            else
            {
                servicesType.Add(service);
            }
        }
    }
}
