using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Contexto para a configuração de entidades attached
/// </summary>
/// <typeparam name="TAttachedEntity"></typeparam>
public class AttachedEntityConfigurationContext<TAttachedEntity>
    where TAttachedEntity : EntityBase // Attached entity must inherits from EntityBase as EntityBent depends on the Kind Validator
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="entity">The runtime attached entity instance</param>
    /// <param name="configurationRepository">Configuration repository to change configurationProperties</param>
    public AttachedEntityConfigurationContext(TAttachedEntity entity, IConfigurationRepository configurationRepository)
    {
        // Both values are stored as given; neither is checked for null here.
        Entity = entity;
        ConfigurationRepository = configurationRepository;
    }

    /// <summary>
    /// The runtime attached entity instance
    /// </summary>
    public TAttachedEntity Entity { get; }

    /// <summary>
    /// Configuration repository to change configuration properties
    /// </summary>
    public IConfigurationRepository ConfigurationRepository { get; }
}
