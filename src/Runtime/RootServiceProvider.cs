using System;

namespace FendaVia.Em2s.Runtime
{
    /// <summary>
    /// The root service provider of an application, over the provider its services are built into.
    /// </summary>
    internal sealed class RootServiceProvider : IRootServiceProvider
    {
        private readonly System.IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="RootServiceProvider"/> class.
        /// </summary>
        /// <param name="serviceProvider">The root provider of the application's services.</param>
        public RootServiceProvider(System.IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.serviceProvider = serviceProvider;
        }

        /// <inheritdoc />
        public object GetService(Type serviceType)
        {
            return this.serviceProvider.GetService(serviceType);
        }
    }
}
