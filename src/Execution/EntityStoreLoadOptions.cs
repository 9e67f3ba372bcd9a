/*
 * Options for loading an entity store: a progress sink that is never null and defaults to
 * Progress.None, plus a Boolean flag.
 */
namespace FendaVia.Em2s.Execution
{
    public sealed class EntityStoreLoadOptions
    {
        private IProgress progress;

        public EntityStoreLoadOptions()
        {
            progress = FendaVia.Em2s.Progress.None;
        }

        public IProgress Progress
        {
            get => progress;
            // Null is rejected, so readers of Progress never need a null check.
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                progress = value;
            }
        }

        public bool ForceInvalidConfigurationVersion { get; set; }
    }
}
