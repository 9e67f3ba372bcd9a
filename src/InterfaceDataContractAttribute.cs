using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives an interface the data contract name and namespace that its metadata uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class InterfaceDataContractAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the data contract name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the data contract namespace.
        /// </summary>
        public string Namespace { get; set; }
    }
}
