#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an association of a <see cref="Simulation"/> and a <see cref="ConfigurationVersion"/>.
    /// </summary>
    [DataContract(Namespace = EntitiesSerializationSettings.DefaultNamespace)]
    public sealed class Simulation
    {
        [DataMember(Name = nameof(VersionId))]
        private int versionId;

        /// <summary>
        /// The name is not a DataMember field; it is serialized through the Name property instead.
        /// </summary>
        private string name;

        [DataMember(Name = nameof(Id))]
        private int id;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Simulation"/> class.
        /// </summary>
        /// <param name="name">The name of the simulation, one of the <see cref="SimulationInfo.SimulatedConfigurationName"/> constants.</param>
        /// <param name="versionId">The identifier of the configuration to simulate.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty string.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="versionId"/> is less than zero.</exception>
        public Simulation(int versionId, string name)
        {
            // Id stays at 0 in this overload, and 0 marks a simulation that is not yet saved;
            // SimulationManager.Add requires exactly that.
            ValidationHelper.IsValidId(versionId, nameof(versionId));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.versionId = versionId;
            this.name = name;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Simulation"/> class.
        /// </summary>
        /// <param name="id">The simulation identifier.</param>
        /// <param name="versionId">The simulation version identifier.</param>
        /// <param name="name">The name of the simulation, one of the <see cref="SimulationInfo.SimulatedConfigurationName"/> constants.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is empty string.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="id"/> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="versionId"/> is less than zero.</exception>
        public Simulation(int id, int versionId, string name)
        {
            ValidationHelper.IsValidId(id, nameof(id));
            ValidationHelper.IsValidId(versionId, nameof(versionId));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.id = id;
            this.versionId = versionId;
            this.name = name;
        }

        /// <summary>
        ///     Gets the identifier of the <see cref="Simulation"/> instance.
        /// </summary>
        public int Id
        {
            get => this.id;

            // Only code in this assembly can set the id, for example after the repository assigns
            // one on save.
            internal set
            {
                ValidationHelper.IsValidId(value, nameof(value));
                this.id = value;
            }
        }

        /// <summary>
        ///     Gets or sets the name of the simulation.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty string.</exception>
        [DataMember(Name = nameof(Name))]
        public string Name
        {
            get => this.name;

            set
            {
                ValidationHelper.IsNotNullOrWhiteSpace(value, nameof(value));
                this.name = value;
            }
        }

        /// <summary>
        ///     Gets the version identifier of the configuration to simulate.
        /// </summary>
        public int VersionId => this.versionId;
    }
}
