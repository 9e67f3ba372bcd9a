/*
 * Holds the input data start and end times and the service provider given to a compute method, all
 * fixed at construction, and forwards service lookups to that provider.
 */
using System;
using FendaVia.Em2s.TimeSeries;
namespace FendaVia.Em2s.ComputeMethods;

public class ComputeMethodContext : IComputeMethodContext
{
    public ComputeMethodContext(IServiceProvider serviceProvider, DateTime inputDataStartTime, DateTime inputDataEndTime)
    {
        InputDataStartTime = inputDataStartTime;
        InputDataEndTime = inputDataEndTime;
        ServiceProvider = serviceProvider;
    }

    public DateTime InputDataStartTime { get; }

    public DateTime InputDataEndTime { get; }

    public IServiceProvider ServiceProvider { get; }

    public object? TryGetService(Type serviceType) => ServiceProvider.TryGetService(serviceType);
}
