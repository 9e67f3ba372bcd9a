/*
 * Carries the entity event infos of an update notification; the private constructor leaves
 * Entities null.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities;

internal class EntitiesUpdatedInfo : IEntitiesUpdated
{
   public EntitiesUpdatedInfo(EntityEventInfo[] entities)
   {
      Entities = entities;
   }

   private EntitiesUpdatedInfo()
   {
   }

   public EntityEventInfo[] Entities { get; }
}
