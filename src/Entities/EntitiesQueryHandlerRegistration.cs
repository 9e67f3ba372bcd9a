/*
 * Immutable record tying a query type and entity type to a handler type.
 */
namespace FendaVia.Em2s.Entities;

internal record EntitiesQueryHandlerRegistration(Type QueryType, Type EntityType, Type HandlerType);
