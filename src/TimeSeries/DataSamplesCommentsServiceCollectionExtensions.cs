#pragma warning disable CA1062
namespace FendaVia.Em2s.TimeSeries;

using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

/// <summary>
/// Provides extension methods for <see cref="IServiceCollection"/> to create and configure <see cref="IDataSamplesCommentManager"/>.
/// </summary>
public static class DataSamplesCommentsServiceCollectionExtensions
{
    /// <summary>
    /// Adds and configure the data samples comment manager.
    /// </summary>
    /// <returns>A service registration for further configurations.</returns>
    public static IDataSamplesCommentManagerBuilder AddDataSamplesComment(this IServiceCollection services)
    {
        // Not depending on the configuration because we may later
        // add other implementations we can swap with a simple configuration
        services.AddTransient<IDataSamplesCommentManager, DataSamplesCommentManager>();
        return new DataSamplesCommentManagerBuilder(services);
    }

    private sealed class DataSamplesCommentManagerBuilder : IDataSamplesCommentManagerBuilder
    {
        private readonly IServiceCollection services;

        public DataSamplesCommentManagerBuilder(IServiceCollection services)
        {
            this.services = services;
        }

        public void RegisterEntityStoreService(Type contractType, Type implementationType)
        {
            this.services.AddTransient(contractType, implementationType);
        }

        public void RegisterEntityStoreService(Type contractType, object instance)
        {
            // The same instance is returned for every resolution, and the container does not
            // dispose it because it was supplied by the caller.
            this.services.AddSingleton(contractType, instance);
        }
    }
}
