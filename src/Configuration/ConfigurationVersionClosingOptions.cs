using FendaVia.Em2s.Data;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Options for closing a version. Progress defaults to the no-op instance and cannot be set to
    /// null. All flags default to false.
    /// </summary>
    public sealed class ConfigurationVersionClosingOptions
    {
        IProgress progress;

        public ConfigurationVersionClosingOptions()
        {
            this.progress = FendaVia.Em2s.Progress.None;
        }

        /// <summary>
        /// Gets or sets the progress used to synchronize the execution.
        /// </summary>
        public IProgress Progress
        {
            get { return this.progress; }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.progress = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether perform a validation even if the current version
        /// have already been checked.
        /// </summary>
        public bool ForceValidation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether perform an auto configuration even if the current version
        /// have already reached property auto configuration time.
        /// </summary>
        public bool DisableAutoConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the validation must be performed or skipped.
        /// </summary>
        public bool SkipValidation { get; set; }
    }
}
