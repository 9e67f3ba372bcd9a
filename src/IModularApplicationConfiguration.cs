using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The configuration of an application made of named modules.
    /// </summary>
    public interface IModularApplicationConfiguration
    {
        /// <summary>
        /// Gets the registered modules, in registration order.
        /// </summary>
        ReadOnlyCollection<ApplicationModuleInfo> Modules { get; }

        /// <summary>
        /// Registers a module that the application creates from its type.
        /// </summary>
        /// <param name="name">The name of the module, unique in the application.</param>
        /// <param name="type">The type of the module.</param>
        void RegisterModule(string name, Type type);

        /// <summary>
        /// Registers a module instance.
        /// </summary>
        /// <param name="name">The name of the module, unique in the application.</param>
        /// <param name="instance">The instance of the module.</param>
        void RegisterModule(string name, object instance);
    }
}
