/*
 * Defines an exception whose only constructor pairs a message with the inner exception that caused
 * it.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    public class ConfigurationRepositoryException : Exception
    {
        public ConfigurationRepositoryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
