/*
 * Contract for a disposable store of configuration entities, covering creating, adding, updating,
 * deleting, querying and committing changes.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepository : IDisposable
    {
        IEntityBase CreateEntity(CreateEntityObjectCriteria criteria);

        void Add(IEntityBase entity);

        void Update(IEntityBase entity);

        void Delete(EntityBase entity);

        void SaveChanges(ConfigurationRepositorySaveChangesOptions options);

        IEntityBase[] Get(ObjectCriteria criteria);

        TEntity ApplyCurrentValues<TEntity>(TEntity entity)
            where TEntity : EntityBase;

        [Obsolete("Dot not use. Use the Get() method and for each retrieved entity call the Delete() method")]
        void DeleteAll();

        public void AddRange(IReadOnlyCollection<EntityBase> entities)
        {
            // Default implementation that adds the entities one at a time through Add, in the
            // collection's enumeration order, so implementers get AddRange without writing it.
            foreach (var entity in entities)
            {
                this.Add(entity);
            }
        }
    }
}
