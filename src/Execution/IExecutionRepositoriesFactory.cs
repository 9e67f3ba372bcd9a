/*
 * Creates an execution repository for a simulation and a configuration repository for a
 * configuration version.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionRepositoriesFactory
    {
        IExecutionApplication Application { get; }

        IExecutionRepository CreateExecutionRepository(Simulation simulation);

        IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version);
    }
}
