using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// A query handler that reads the entities from the configuration repository of the version of
    /// its application context.
    /// </summary>
    /// <typeparam name="TQuery">The type of the query.</typeparam>
    /// <typeparam name="TEntity">The type of the entities found.</typeparam>
    internal abstract class ConfigurationEntitiesQueryHandler<TQuery, TEntity> : EntitiesQueryHandler<TQuery, TEntity>
        where TQuery : IEntitiesQuery<TEntity>
        where TEntity : IEntityBase
    {
        private readonly IApplicationContext context;
        private readonly IConfigurationRepositoriesFactory repositoriesFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationEntitiesQueryHandler{TQuery, TEntity}"/> class.
        /// </summary>
        /// <param name="context">The application context, which gives the configuration version.</param>
        /// <param name="repositoriesFactory">The factory of the configuration repositories.</param>
        protected ConfigurationEntitiesQueryHandler(IApplicationContext context, IConfigurationRepositoriesFactory repositoriesFactory)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(repositoriesFactory, nameof(repositoriesFactory));

            this.context = context;
            this.repositoriesFactory = repositoriesFactory;
        }

        /// <summary>
        /// Reads the entities of type <typeparamref name="TEntity"/> that match the criteria in the
        /// version of the context.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>The entities found.</returns>
        protected IReadOnlyList<TEntity> Find(ObjectCriteria criteria)
        {
            using (IConfigurationRepository repository = this.repositoriesFactory.CreateConfigurationRepository(this.context.Version))
            {
                return repository.Get(criteria).OfType<TEntity>().ToArray();
            }
        }
    }
}
