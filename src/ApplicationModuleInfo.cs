using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// One module registered in an application configuration, by name, with either its type (the
    /// application creates it) or its instance.
    /// </summary>
    public sealed class ApplicationModuleInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationModuleInfo"/> class for a module
        /// that the application creates from its type.
        /// </summary>
        /// <param name="name">The name of the module.</param>
        /// <param name="type">The type of the module.</param>
        public ApplicationModuleInfo(string name, Type type)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            ValidationHelper.IsNotNull(type, nameof(type));

            Name = name;
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationModuleInfo"/> class for a module
        /// given as an instance.
        /// </summary>
        /// <param name="name">The name of the module.</param>
        /// <param name="instance">The instance of the module.</param>
        public ApplicationModuleInfo(string name, IApplicationModule instance)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            ValidationHelper.IsNotNull(instance, nameof(instance));

            Name = name;
            Type = instance.GetType();
            Instance = instance;
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the type of the module.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets the instance of the module, or <see langword="null"/> when the application creates
        /// it from <see cref="Type"/>.
        /// </summary>
        public IApplicationModule Instance { get; }
    }
}
