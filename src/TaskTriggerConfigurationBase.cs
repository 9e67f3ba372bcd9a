using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
    /// <summary>
    ///   Base class for task trigger configurations.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.TaskTriggerConfiguration))]
    public abstract class TaskTriggerConfigurationBase
    {
        #region Methods

        /// <summary>
        ///   Creates a new task trigger as defined by this configuration.
        /// </summary>
        /// <returns>
        ///   A new task trigger.
        /// </returns>
        public abstract TaskTrigger Create();

        #endregion
    }
}
