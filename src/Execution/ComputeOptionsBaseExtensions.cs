/*
 * Provides a dependency injection helper for registering options enrichers and a mapping from
 * compute node subtype to a short kind label.
 */
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Execution;

internal static class ComputeOptionsBaseExtensions
{
    public static IServiceCollection RegisterComputeOptionsBaseEnricher<T>(this IServiceCollection services)
        where T : class, IComputeOptionsBaseEnricher
    {
        // Transient, so each resolution creates a new enricher.
        return services.AddTransient<IComputeOptionsBaseEnricher, T>();
    }

    internal static string GetNodeComputeKind(this TimeSeriesComputeNode computeNode)
    {
        // Any other node type, null included, throws ArgumentOutOfRangeException.
        return computeNode switch
        {
            SourceTimeSeriesComputeNode => "Source",
            InstantTimeSeriesComputeNode => "Instant",
            PeriodicTimeSeriesComputeNode => "Periodic",
            _ => throw new ArgumentOutOfRangeException(nameof(computeNode), computeNode, null),
        };
    }
}
