using System;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Marque une propriété d'une <see cref="ConfigurationElement"/> comme devant être persistée.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ConfigurationPersistableAttribute : Attribute, IVersionableProperty
    {
        /// <summary>
        /// Créer une instance de la classe <see cref="ConfigurationPersistableAttribute"/>.
        /// </summary>
        public ConfigurationPersistableAttribute()
        {
            // Properties marked with this attribute are versioned by default; set IsVersioned to
            // false to opt out.
            isVersioned = true;
        }

        private Boolean isVersioned;
        public Boolean IsVersioned 
        {
            get
            {
                return isVersioned;
            }
            set
            {
                isVersioned = value;
            }
        }
    }
}
