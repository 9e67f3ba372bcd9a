/*
 * Wraps one entity for event notifications; only this assembly constructs it.
 */
namespace FendaVia.Em2s.Entities;

public class EntityEventInfo
{
   internal EntityEventInfo(IEntityBase entity)
   {
      Entity = entity;
   }

   public IEntityBase Entity { get; }
}
