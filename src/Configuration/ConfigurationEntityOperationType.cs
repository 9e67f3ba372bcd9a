/*
 * The three kinds of change reported for a configuration entity through the repository logger.
 */
using System.Xml.Serialization;

namespace FendaVia.Em2s.Configuration
{
    public enum ConfigurationEntityOperationType
    {
        Added,
        Updated,
        Deleted
    }
}
