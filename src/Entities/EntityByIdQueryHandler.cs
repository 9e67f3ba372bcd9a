using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Finds the entity of an identifier in the configuration repository.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    internal sealed class EntityByIdQueryHandler<T> : ConfigurationEntitiesQueryHandler<EntityByIdQuery<T>, T>
        where T : IEntityBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityByIdQueryHandler{T}"/> class.
        /// </summary>
        /// <param name="context">The application context, which gives the configuration version.</param>
        /// <param name="repositoriesFactory">The factory of the configuration repositories.</param>
        public EntityByIdQueryHandler(IApplicationContext context, IConfigurationRepositoriesFactory repositoriesFactory)
            : base(context, repositoriesFactory)
        {
        }

        /// <inheritdoc />
        protected override Task<IReadOnlyList<T>> HandleAsync(EntityByIdQuery<T> query)
        {
            return Task.FromResult(this.Find(new ObjectCriteria { ObjectIds = { query.Id } }));
        }
    }
}
