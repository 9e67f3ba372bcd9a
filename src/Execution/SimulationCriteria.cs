#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    /// <summary>
    ///     Represents the criteria for querying <see cref="Simulation"/>.
    /// </summary>
    public sealed class SimulationCriteria
    {
        /// <summary>
        /// Null means "do not filter on this value". The setters still run the id check on the
        /// nullable value.
        /// </summary>
        private int? simulationId;
        private int? versionId;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SimulationCriteria"/> class.
        /// </summary>
        public SimulationCriteria() { }

        /// <summary>
        ///     Gets or sets the simulation identifier to query.
        /// </summary>
        public int? SimulationId
        {
            get => this.simulationId;

            set
            {
                ValidationHelper.IsValidId(value, nameof(value));

                this.simulationId = value;
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="ConfigurationVersion"/> identifier to query.
        /// </summary>
        public int? VersionId
        {
            get => this.versionId;

            set
            {
                ValidationHelper.IsValidId(value, nameof(value));
                this.versionId = value;
            }
        }

        /// <summary>
        ///     Gets or sets the name of the simulation to query.
        /// </summary>
        public string? Name { get; set; }
    }
}
