/*
 * Context for creating an entity, offering services and a nullable, settable parent identifier.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
  public interface IEntityCreationContext : IServiceProvider
  {
    Guid? ParentId { get; set; }
  }
}
