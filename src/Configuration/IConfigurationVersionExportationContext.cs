/*
 * Gives an exporter everything it works from: the version being exported, that version's entities
 * as a read-only list, a progress reporter and services through the service provider.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Contexte fourni à <see cref="IConfigurationVersionExporter"/>.
    /// </summary>
    public interface IConfigurationVersionExportationContext : IServiceProvider
    {
        ReadOnlyCollection<EntityBase> Entities { get; }

        IProgress Progress { get; }

        ConfigurationVersion Version { get; }
    }
}
