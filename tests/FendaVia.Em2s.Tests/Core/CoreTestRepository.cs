using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The part of a configuration repository that attaching entities uses: entities added, then found by type.
    /// </summary>
    internal sealed class CoreTestRepository : IConfigurationRepository
    {
        public List<IEntityBase> Entities { get; } = new List<IEntityBase>();

        public void Add(IEntityBase entity) => this.Entities.Add(entity);

        public IEntityBase[] Get(ObjectCriteria criteria) => this.Entities.Where(e => criteria.Types.Contains(e.GetType())).ToArray();

        public IEntityBase CreateEntity(CreateEntityObjectCriteria criteria) => throw new NotSupportedException();

        public void Update(IEntityBase entity) => throw new NotSupportedException();

        public void Delete(EntityBase entity) => throw new NotSupportedException();

        public void SaveChanges(ConfigurationRepositorySaveChangesOptions options) => throw new NotSupportedException();

        public TEntity ApplyCurrentValues<TEntity>(TEntity entity) where TEntity : EntityBase => throw new NotSupportedException();

        public void DeleteAll() => throw new NotSupportedException();

        public void Dispose()
        {
        }
    }
}
