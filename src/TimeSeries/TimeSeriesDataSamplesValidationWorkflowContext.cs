/*
 * Acts as the context for the data sample validation workflow by handing each service lookup to
 * the provider it was built with, which must not be null.
 */
using System;
namespace FendaVia.Em2s.TimeSeries
{
	internal sealed class TimeSeriesDataSamplesValidationWorkflowContext : ITimeSeriesDataSamplesValidationWorkflowContext, IServiceProvider
	{
		private readonly IServiceProvider serviceProvider;

		public TimeSeriesDataSamplesValidationWorkflowContext(IServiceProvider serviceProvider)
		{
			ValidationHelper.IsNotNull(serviceProvider, "serviceProvider");

			this.serviceProvider = serviceProvider;
		}

		public object TryGetService(Type serviceType)
		{
			return this.serviceProvider.TryGetService(serviceType);
		}
    }
}
