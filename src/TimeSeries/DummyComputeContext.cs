/*
 * Minimal compute context that satisfies the periodic, instant and general context interfaces. It
 * carries nothing but a non-null service provider.
 */
namespace FendaVia.Em2s.TimeSeries;

internal sealed class DummyComputeContext : IPeriodicComputeContext, IComputeContext, IInstantComputeContext
{
    internal DummyComputeContext(IServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));
        ServiceProvider = serviceProvider;
    }

    public IServiceProvider ServiceProvider { get; private set; }
}
