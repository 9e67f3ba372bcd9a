namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Progress defaults to the shared no-op instance, so callers never need a null check. The
    /// setter rejects null.
    /// </summary>
    public sealed class ConfigurationVersionApplyChangesOptions
    {
        IProgress progress;

        public ConfigurationVersionApplyChangesOptions()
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
    }
}
