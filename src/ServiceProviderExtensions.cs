using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods for <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Gets the service of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The service, or <c>null</c> when none is registered.</returns>
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return serviceProvider.TryGetService<T>();
        }

        /// <summary>
        /// Gets the service of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The service, or <c>null</c> when none is registered.</returns>
        public static T TryGetService<T>(this IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));
            return (T)serviceProvider.TryGetService(typeof(T));
        }

        /// <summary>
        /// Gives a <see cref="System.IServiceProvider"/> as an <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The same services.</returns>
        public static IServiceProvider ToEm2sServiceProvider(this System.IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));
            return serviceProvider as IServiceProvider ?? new SystemServiceProvider(serviceProvider);
        }

        /// <summary>
        /// An <see cref="IServiceProvider"/> over a <see cref="System.IServiceProvider"/>.
        /// </summary>
        private sealed class SystemServiceProvider : IServiceProvider, System.IServiceProvider
        {
            private readonly System.IServiceProvider inner;

            public SystemServiceProvider(System.IServiceProvider inner)
            {
                this.inner = inner;
            }

            public object TryGetService(Type serviceType)
            {
                return serviceType == typeof(System.IServiceProvider) ? this.inner : this.inner.GetService(serviceType);
            }

            public object GetService(Type serviceType)
            {
                return this.inner.GetService(serviceType);
            }
        }
    }
}
