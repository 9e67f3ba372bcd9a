/*
 * Options for validating a configuration version: a progress reporter plus the Force and
 * DisableAutoConfiguration flags.
 */
namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationVersionValidationOptions
    {
        private IProgress progress;

        public ConfigurationVersionValidationOptions()
        {
            // Starts as Progress.None so Progress has a value from construction; the setter passes
            // each new value through ValidationHelper.IsNotNull first.
            this.progress = FendaVia.Em2s.Progress.None;
        }

        public IProgress Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.progress = value;
            }
        }

        public bool Force { get; set; }

        public bool DisableAutoConfiguration { get; set; }
    }
}
