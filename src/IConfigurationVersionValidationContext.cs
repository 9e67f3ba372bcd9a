using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    public interface IConfigurationVersionValidationContext : IValidationContext
    {
        /// <summary>
        /// Collection of all entities of the configuration version on which validation is being performed.
        /// </summary>
        ReadOnlyEntitySet EntityStore { get; }

        /// <summary>
        /// Progress reporter for validation runs over the whole entity store.
        /// </summary>
        IProgress Progress { get; }
    }
}
