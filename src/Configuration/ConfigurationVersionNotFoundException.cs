/*
 * Exception type for a configuration version that cannot be found, with the usual set of
 * constructors, including the one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    [Serializable]
    public class ConfigurationVersionNotFoundException : Exception
    {
        public ConfigurationVersionNotFoundException()
        {
        }

        public ConfigurationVersionNotFoundException(string message)
            : base(message)
        {
        }

        public ConfigurationVersionNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }        

        /// <summary>
        /// Protected rather than private because the class is not sealed, so derived exceptions can
        /// chain to it.
        /// </summary>
        protected ConfigurationVersionNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
