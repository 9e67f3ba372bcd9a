/*
 * Context for saving an entity, offering services and the target repository.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
  public interface IEntitySavingContext : IServiceProvider
  {
    IConfigurationRepository Repository { get; }
  }
}
