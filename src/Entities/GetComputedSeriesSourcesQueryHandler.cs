using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Dependencies;

namespace FendaVia.Em2s.Entities
{
    /// <summary>
    /// Finds the series a computed series is computed from, as the dependencies repository holds
    /// them, in the configuration repository.
    /// </summary>
    internal sealed class GetComputedSeriesSourcesQueryHandler : ConfigurationEntitiesQueryHandler<GetComputedSeriesSourcesQuery, TimeSeriesBase>
    {
        private readonly ITimeSeriesDependenciesRepository dependencies;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetComputedSeriesSourcesQueryHandler"/> class.
        /// </summary>
        /// <param name="context">The application context, which gives the configuration version.</param>
        /// <param name="repositoriesFactory">The factory of the configuration repositories.</param>
        /// <param name="dependencies">The dependencies of the series.</param>
        public GetComputedSeriesSourcesQueryHandler(IApplicationContext context, IConfigurationRepositoriesFactory repositoriesFactory, ITimeSeriesDependenciesRepository dependencies)
            : base(context, repositoriesFactory)
        {
            ValidationHelper.IsNotNull(dependencies, nameof(dependencies));

            this.dependencies = dependencies;
        }

        /// <inheritdoc />
        protected override async Task<IReadOnlyList<TimeSeriesBase>> HandleAsync(GetComputedSeriesSourcesQuery query)
        {
            var criteria = new ObjectCriteria();
            criteria.ObjectIds.AddRange(await this.dependencies.GetPredecessorsIdentifiersAsync(query.TimeSeriesId).ConfigureAwait(false));

            // Criteria without identifiers would select every entity.
            return criteria.ObjectIds.Count == 0 ? [] : this.Find(criteria);
        }
    }
}
