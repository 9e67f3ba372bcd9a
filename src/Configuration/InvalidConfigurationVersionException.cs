/*
 * Sealed exception for a configuration version that fails validation, optionally carrying the
 * validation results that explain the failure.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    [Serializable]
    public sealed class InvalidConfigurationVersionException : Exception
    {
        public InvalidConfigurationVersionException()
        {
        }

        public InvalidConfigurationVersionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets ValidationResults; every other constructor leaves it null.
        /// </summary>
        public InvalidConfigurationVersionException(string message, ConfigurationVersionValidationResults validationResults)
        : this(message)
        {
            ValidationResults = validationResults;
        }      

        public InvalidConfigurationVersionException(string message, Exception innerException)
        : base(message, innerException)
        {
        }        

        /// <summary>
        /// Private because the class is sealed; it restores only the base exception data, so
        /// ValidationResults is null after deserialization.
        /// </summary>
        private InvalidConfigurationVersionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }

        public ConfigurationVersionValidationResults ValidationResults { get; }
    }
}
