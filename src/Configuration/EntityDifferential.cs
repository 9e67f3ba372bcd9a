/*
 * Pairs one entity's user version with its latest version, along with the entity's id and name.
 */
namespace FendaVia.Em2s.Configuration;

public class EntityDifferential
{
    public Guid EntityId { get; set; }

    public string EntityName { get; set; }

    public IEntityBase LatestVersion { get; set; }

    public IEntityBase UserVersion { get; set; }
}
