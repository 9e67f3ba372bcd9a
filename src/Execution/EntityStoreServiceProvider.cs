using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// The services of an entity store: those registered as entity-store services, each made once
    /// with its dependencies taken from this provider; the entity store itself; then the services of
    /// the application.
    /// </summary>
    internal sealed class EntityStoreServiceProvider : IServiceProvider, System.IServiceProvider, IServiceProviderIsService, IDisposable
    {
        private readonly IEntityStore entityStore;
        private readonly IServiceProvider application;
        private readonly Dictionary<Type, ApplicationServiceConfiguration> registrations;
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly List<IDisposable> created = new List<IDisposable>();
        private readonly object sync = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityStoreServiceProvider"/> class.
        /// </summary>
        /// <param name="entityStore">The entity store.</param>
        /// <param name="application">The application, whose services come after those of the store.</param>
        /// <param name="registrations">The entity-store services.</param>
        public EntityStoreServiceProvider(IEntityStore entityStore, IServiceProvider application, IEnumerable<ApplicationServiceConfiguration> registrations)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(registrations, nameof(registrations));

            this.entityStore = entityStore;
            this.application = application;
            this.registrations = registrations.ToDictionary(registration => registration.ContractType);
        }

        /// <summary>
        /// Makes every entity-store service that is not made yet.
        /// </summary>
        public void CreateServices()
        {
            foreach (Type contractType in this.registrations.Keys)
            {
                this.TryGetService(contractType);
            }
        }

        /// <inheritdoc />
        public object TryGetService(Type serviceType)
        {
            ValidationHelper.IsNotNull(serviceType, nameof(serviceType));

            if (serviceType == typeof(IEntityStore))
            {
                return this.entityStore;
            }

            if (serviceType == typeof(System.IServiceProvider) || serviceType == typeof(IServiceProviderIsService))
            {
                return this;
            }

            if (!this.registrations.TryGetValue(serviceType, out ApplicationServiceConfiguration registration))
            {
                return this.application.TryGetService(serviceType);
            }

            lock (this.sync)
            {
                if (!this.instances.TryGetValue(serviceType, out object instance))
                {
                    if (registration.Instance != null)
                    {
                        instance = registration.Instance;
                    }
                    else
                    {
                        instance = ActivatorUtilities.CreateInstance(this, registration.ImplementationType);
                        if (instance is IDisposable disposable)
                        {
                            this.created.Add(disposable);
                        }
                    }

                    this.instances.Add(serviceType, instance);
                }

                return instance;
            }
        }

        /// <inheritdoc />
        object System.IServiceProvider.GetService(Type serviceType)
        {
            return this.TryGetService(serviceType);
        }

        /// <inheritdoc />
        public bool IsService(Type serviceType)
        {
            return serviceType == typeof(IEntityStore)
                || serviceType == typeof(System.IServiceProvider)
                || this.registrations.ContainsKey(serviceType)
                || (this.application.TryGetService<IServiceProviderIsService>()?.IsService(serviceType) ?? false);
        }

        /// <summary>
        /// Disposes the services this provider made; the instances it was given are left as they are.
        /// </summary>
        public void Dispose()
        {
            lock (this.sync)
            {
                foreach (IDisposable disposable in this.created)
                {
                    disposable.Dispose();
                }

                this.created.Clear();
                this.instances.Clear();
            }
        }
    }
}
