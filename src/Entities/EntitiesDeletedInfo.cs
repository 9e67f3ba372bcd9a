/*
 * Carries the entity event infos of a deletion notification; the private constructor leaves
 * Entities null.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities;

internal class EntitiesDeletedInfo : IEntitiesDeleted
{
   public EntitiesDeletedInfo(EntityEventInfo[] entities)
   {
      Entities = entities;
   }

   private EntitiesDeletedInfo()
   {
   }

   public EntityEventInfo[] Entities { get; }
}
