/*
 * Parameterless query type that selects entities by their type T.
 */
namespace FendaVia.Em2s.Entities;

public record EntitiesByTypeQuery<T> : IEntitiesQuery<T> where T : IEntityBase;
