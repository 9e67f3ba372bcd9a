/*
 * Builds the saving context for an entity saved during auto-configuration, tied to a given
 * repository.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Configuration
{
  public interface IAutoConfigurationEntitySavingContext
  {
    IEntitySavingContext CreateContext(EntityBase entity, IConfigurationRepository repository);
  }
}
