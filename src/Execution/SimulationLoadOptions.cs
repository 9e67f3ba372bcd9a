#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    using System;

    public sealed class SimulationLoadOptions
    {
        private IProgress progress;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SimulationLoadOptions"/> class.
        /// </summary>
        public SimulationLoadOptions() => this.progress = Em2s.Progress.None;

        /// <summary>
        ///     Gets or sets the progress for reporting the underlying operation's progress.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        public IProgress Progress
        {
            get => this.progress;

            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.progress = value;
            }
        }

        /// <summary>
        ///     Indicates whether to force upgrade of version even if <see cref="ConfigurationVersion.ExportedVersion"/>?.<see cref="System.Version.IsGreaterThanOrEqual(System.Version?)"/>(<see cref="ConfigurationSection.CurrentVersion"/>) is <see langword ="true"/>.
        /// </summary>
        public bool ForceInvalidConfigurationVersion { get; set; }
    }
}
