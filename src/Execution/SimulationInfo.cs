#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    using System;

    /// <summary>
    ///     Represents an association of a <see cref="Simulation"/> and a <see cref="ConfigurationVersion"/>.
    /// </summary>
    public sealed class SimulationInfo
    {
        private readonly int? id;
        private readonly string name;
        private readonly int configurationVersionId;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SimulationInfo"/> class.
        /// </summary>
        /// <param name="id">The simulation identifier.</param>
        /// <param name="configurationVersionId">The simulated configuration version identifier.</param>
        /// <param name="name">The name of the simulation, one of the <see cref="SimulatedConfigurationName"/> constants.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="configurationVersionId"/> is less than zero.</exception>
        public SimulationInfo(int? id, int configurationVersionId, string name)
        {
            // A null id is passed to the check, and SimulationManager relies on null to mean a new
            // record that the repository must create.
            ValidationHelper.IsValidId(id, nameof(id));
            ValidationHelper.IsValidId(configurationVersionId, nameof(configurationVersionId));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.id = id;
            this.configurationVersionId = configurationVersionId;
            this.name = name;
        }

        /// <summary>
        ///     Gets the identifier of this instance.
        /// </summary>
        public int? Id => this.id;

        /// <summary>
        ///     Gets the name of this instance.
        /// </summary>
        public string Name => this.name;

        /// <summary>
        ///     Gets the identifier of the configuration version.
        /// </summary>
        public int ConfigurationVersionId => this.configurationVersionId;
    }
}
