/*
 * Manages the persistence of Simulation objects through an ISimulationRepository resolved from a
 * service scope that the manager creates in its constructor and releases in Dispose. Each public
 * operation first checks disposal, then validates its input, converts between the public
 * Simulation and the repository's SimulationInfo, and calls the repository. Add and Update both go
 * through repository Save: Add passes a null id and writes the returned id back onto the
 * simulation, while Update passes the simulation's existing positive id. The default simulation is
 * looked up by the name configured in ExecutionSection, and UpdateDefault creates it or repoints
 * it at a new configuration version.
 */
#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    using System;
    using System.Linq;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    /// <summary>
    ///     Represents the simulation manager used to perform basic operations, such as create, update or delete, on <see cref="Simulation"/> instance.
    /// </summary>
    public sealed class SimulationManager : ISimulationManager
    {
        private readonly ILogger<SimulationManager> logger;
        private bool disposed;
        private readonly ISimulationRepository repository;
        /// <summary>
        /// Owned by this manager: created from the given provider and disposed in Dispose, so the
        /// repository resolved from it lives exactly as long as the manager.
        /// </summary>
        private readonly IServiceScope scope;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SimulationManager"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is <see langword="null"/>.</exception>
        public SimulationManager(IServiceProvider serviceProvider)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            // The logger comes from the root provider, while the repository comes from the new
            // scope below.
            this.logger = serviceProvider.GetRequiredService<ILogger<SimulationManager>>();
            this.scope = serviceProvider.CreateScope();
            this.repository = this.scope.ServiceProvider.GetRequiredService<ISimulationRepository>();
        }

        #region ISimulationManager members
        /// <inheritdoc cref="ISimulationManager.Add(Simulation)" />
        public void Add(Simulation simulation)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            // Only a simulation whose Id is still 0, one never saved, may be added; a loaded
            // simulation carries a positive Id and is rejected with ArgumentException.
            ValidationHelper.IsTrue<ArgumentException>(simulation.Id == 0, nameof(simulation.Id));

            var info = ConvertToSimulationInfo(simulation, null);
            var id = this.repository.Save(info);
            // The repository's returned id is written back through the internal Id setter, so the
            // caller's instance can then be passed to Update or Delete.
            simulation.Id = id;
            this.logger.LogInformation(ExecutionResources.SimulationCreated, simulation.Name.Sanitize(), simulation.Id, simulation.VersionId);
        }

        /// <inheritdoc cref="ISimulationManager.Delete(Simulation)" />
        public void Delete(Simulation simulation)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            ValidationHelper.IsNotNull(simulation, nameof(simulation));

            // Logged before and after the repository call, so if Delete throws only the "deleting"
            // entry is written.
            this.logger.LogInformation(ExecutionResources.SimulationDeleting, simulation.Name.Sanitize(), simulation.Id, simulation.VersionId);
            this.repository.Delete(simulation);
            this.logger.LogInformation(ExecutionResources.SimulationDeleted, simulation.Name.Sanitize(), simulation.Id, simulation.VersionId);
        }

        /// <inheritdoc cref="ISimulationManager.Update(Simulation)" />
        public void Update(Simulation simulation)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            // Requires a persisted simulation; an Id of 0 means Add was never called.
            ValidationHelper.IsTrue<ArgumentException>(simulation.Id > 0, nameof(simulation.Id));

            var info = ConvertToSimulationInfo(simulation, simulation.Id);
            // The id returned by Save is ignored here, since the simulation already carries its
            // id.
            this.repository.Save(info);
            this.logger.LogInformation(ExecutionResources.SimulationUpdated, simulation.Name.Sanitize(), simulation.Id, simulation.VersionId);
        }

        /// <inheritdoc cref="ISimulationManager.Get(SimulationCriteria)" />
        public Simulation[] Get(SimulationCriteria criteria)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            // Each repository result is rebuilt as a new Simulation; no matches gives an empty
            // array.
            return this.repository.Get(criteria)
                                  .Select(ConvertToSimulation)
                                  .ToArray();
        }

        /// <inheritdoc cref="ISimulationManager.GetDefault()" />
        public Simulation? GetDefault()
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            var criteria = new SimulationCriteria
                           {
                               Name = ExecutionSection.Current.DefaultSimulationName,
                           };

            // SingleOrDefault returns null when no simulation has the default name and throws
            // InvalidOperationException when more than one does.
            return this.Get(criteria).SingleOrDefault();
        }

        /// <inheritdoc cref="ISimulationManager.UpdateDefault(DefaultSimulationSettings)" />
        public Simulation UpdateDefault(DefaultSimulationSettings settings)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            ValidationHelper.IsNotNull(settings, nameof(settings));

            SimulationInfo info;
            var defaultSimulation = this.GetDefault();

            // Example: with no default simulation and settings pointing at version 12,
            // SimulationInfo(null, 12, defaultName) is saved as a new record; if one exists with
            // Id 7, SimulationInfo(7, 12, defaultName) updates it.
            if (defaultSimulation == null)
            {
                // Create a new simulation with the new configuration version setting
                info = new SimulationInfo(null, settings.ConfigurationVersion.Id, ExecutionSection.Current.DefaultSimulationName);
            }
            else
            {
                // Update the existing default simulation with the new configuration version setting
                info = new SimulationInfo(defaultSimulation.Id, settings.ConfigurationVersion.Id, ExecutionSection.Current.DefaultSimulationName);
            }

            // SimulationInfo is immutable, so a new one is built to carry the id returned by Save
            // before it is converted back to a Simulation.
            info = new SimulationInfo(this.repository.Save(info), info.ConfigurationVersionId, info.Name);
            return ConvertToSimulation(info);
        }

        /// <summary>
        ///     Releases all the resources used by this <see cref="SimulationManager"/> instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Repeated Dispose calls do nothing; after the first, every other member throws
            // ObjectDisposedException.
            if (this.disposed)
            {
                return;
            }

            this.scope?.Dispose();
            this.disposed = true;
        }
        #endregion

        /// <summary>
        /// A null id marks the info for creation by the repository; a value targets an existing
        /// record.
        /// </summary>
        private static SimulationInfo ConvertToSimulationInfo(Simulation simulation, int? id)
        {
            return new SimulationInfo(id, simulation.VersionId, simulation.Name);
        }

        private static Simulation ConvertToSimulation(SimulationInfo simulationInfo)
        {
            // Id must hold a value here; a repository result without one makes .Value throw
            // InvalidOperationException.
            return new Simulation(simulationInfo.Id!.Value, simulationInfo.ConfigurationVersionId, simulationInfo.Name);
        }
    }
}
