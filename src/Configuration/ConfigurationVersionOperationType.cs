/*
 * Kinds of operation on a configuration version, including closing, passed to the version manager
 * logger.
 */
using System.Xml.Serialization;

namespace FendaVia.Em2s.Configuration
{
    public enum ConfigurationVersionOperationType
    {
        Added,
        Updated,
        Deleted,
        Closed
    }
}
