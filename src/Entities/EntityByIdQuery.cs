namespace FendaVia.Em2s.Entities;

/// <summary>
    /// Query to filter element by <see cref="IEntityBase.Id"/>.
    /// This query should return just one or none element
    /// (when no element matches the expression).
    /// </summary>
    /// <typeparam name="T">Requested element type. Must implement
    /// <see cref="IEntityBase"/></typeparam>
    public record EntityByIdQuery<T>(Guid Id) : IEntitiesQuery<T> where T : IEntityBase;
