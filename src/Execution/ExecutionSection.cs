using System.Configuration;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the configuration section for Execution configurations.
/// </summary>
public sealed class ExecutionSection : ConfigurationSection
{
    /// <summary>
    /// The section name.
    /// </summary>
    public const string SectionName = "fendaVia.em2s.execution";

    /// <summary>
    /// The entity store element name.
    /// </summary>
    public const string EntityStoreElementName = "entityStore";

    /// <summary>
    /// The compute manager element name.
    /// </summary>
    public const string ComputeManagerElementName = "computeManager";

    /// <summary>
    /// The scheduler element name.
    /// </summary>
    public const string SchedulerElementName = "scheduler";

    /// <summary>
    /// The default simulation name attribute name.
    /// </summary>
    private const string DefaultSimulationNameAttributeName = "defaultSimulationName";

    /// <summary>
    /// The current execution section.
    /// </summary>
    private static ExecutionSection current;

    /// <summary>
    /// The current lock.
    /// </summary>
    private static readonly object currentLock = new();

    /// <summary>
    /// Get the current Execution section.
    /// </summary>
    public static ExecutionSection Current
    {
        get
        {
            // Double-checked lazy load: the lock is taken only while the section is unloaded, and
            // ??= inside the lock stops two threads from both loading it.
            if (current == null)
            {
                lock (currentLock)
                {
                    // If the section is missing and the helper returns null, current stays null,
                    // so the next read tries the load again.
                    current ??= ConfigurationSettingsHelper.GetSection<ExecutionSection>(SectionName);
                }
            }

            return current;
        }
    }

    /// <summary>
    /// Gets the name of the default simulation.
    /// </summary>
    /// <value>The name of the default simulation.</value>
    [ConfigurationProperty(DefaultSimulationNameAttributeName, DefaultValue = "Default")]
    public string DefaultSimulationName => (string)this[DefaultSimulationNameAttributeName];

    /// <summary>
    /// Gets the entity store configuration element.
    /// </summary>
    /// <value>The entity store configuration element.</value>
    [ConfigurationProperty(EntityStoreElementName)]
    public EntityStoreElement EntityStore => (EntityStoreElement)this[EntityStoreElementName];

    /// <summary>
    /// Gets the compute manager configuration element.
    /// </summary>
    /// <value>The compute manager configuration element.</value>
    [ConfigurationProperty(ComputeManagerElementName)]
    public ComputeManagerElement ComputeManager => (ComputeManagerElement)this[ComputeManagerElementName];

    /// <summary>
    /// Gets the scheduler configuration element.
    /// </summary>
    /// <value>The scheduler configuration element.</value>
    [ConfigurationProperty(SchedulerElementName)]
    public SchedulerElement Scheduler => (SchedulerElement)this[SchedulerElementName];
}
