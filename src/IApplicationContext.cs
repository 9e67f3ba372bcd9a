/*
 * Service provider for the running application, carrying its configuration version and simulation.
 */
using System;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
    public interface IApplicationContext: System.IServiceProvider
    {
        ConfigurationVersion Version { get; }

        Simulation Simulation { get; }
    }
}
