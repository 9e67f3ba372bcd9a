/*
 * Carries the entity event infos of a creation notification; the private constructor leaves
 * Entities null.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities;

internal class EntitiesCreatedInfo : IEntitiesCreated
{
   public EntitiesCreatedInfo(EntityEventInfo[] entities)
   {
      Entities = entities;
   }

   private EntitiesCreatedInfo()
   {
   }

   public EntityEventInfo[] Entities { get; }
}
