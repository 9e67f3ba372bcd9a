namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// A query that <see cref="IEntityService"/> answers with entities of a given type.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entities found.</typeparam>
    public interface IEntitiesQuery<TEntity>
        where TEntity : IEntityBase
    {
    }
}
