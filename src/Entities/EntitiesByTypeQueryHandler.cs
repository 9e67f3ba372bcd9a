using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Finds the entities of a type, its subtypes included, in the configuration repository.
    /// </summary>
    /// <typeparam name="T">The type of the entities.</typeparam>
    internal sealed class EntitiesByTypeQueryHandler<T> : ConfigurationEntitiesQueryHandler<EntitiesByTypeQuery<T>, T>
        where T : IEntityBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntitiesByTypeQueryHandler{T}"/> class.
        /// </summary>
        /// <param name="context">The application context, which gives the configuration version.</param>
        /// <param name="repositoriesFactory">The factory of the configuration repositories.</param>
        public EntitiesByTypeQueryHandler(IApplicationContext context, IConfigurationRepositoriesFactory repositoriesFactory)
            : base(context, repositoriesFactory)
        {
        }

        /// <inheritdoc />
        protected override Task<IReadOnlyList<T>> HandleAsync(EntitiesByTypeQuery<T> query)
        {
            // The repository compares exact type names, so the subtypes are kept by the reading.
            return Task.FromResult(this.Find(new ObjectCriteria()));
        }
    }
}
