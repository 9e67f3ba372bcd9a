using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Finds the children of an entity, or the roots of the hierarchy without a parent, of the types
    /// the query names (any type when it names none) in the configuration repository.
    /// </summary>
    internal sealed class EntitiesHierarchyQueryHandler : ConfigurationEntitiesQueryHandler<EntitiesHierarchyQuery, IEntityBase>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntitiesHierarchyQueryHandler"/> class.
        /// </summary>
        /// <param name="context">The application context, which gives the configuration version.</param>
        /// <param name="repositoriesFactory">The factory of the configuration repositories.</param>
        public EntitiesHierarchyQueryHandler(IApplicationContext context, IConfigurationRepositoriesFactory repositoriesFactory)
            : base(context, repositoriesFactory)
        {
        }

        /// <inheritdoc />
        protected override Task<IReadOnlyList<IEntityBase>> HandleAsync(EntitiesHierarchyQuery query)
        {
            IReadOnlyList<IEntityBase> children = this.Find(new ObjectCriteria { ParentCriteria = new ObjectParentCriteria { ParentId = query.ParentEntityId } });
            if (query.EntityTypes.Count > 0)
            {
                children = children.Where(entity => query.EntityTypes.Any(type => type.IsInstanceOfType(entity))).ToArray();
            }

            return Task.FromResult(children);
        }
    }
}
