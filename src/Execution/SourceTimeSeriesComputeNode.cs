/*
 * A compute node for a time series that has a source, where nothing is derived: each compute step
 * first flushes that series' pending sample writes through the execution context's deferred saving
 * service, then reads the stored samples for the interval back from the time series manager.
 * Deletion removes nothing and reports zero samples.
 */
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Traces;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System.Diagnostics;
using Lordetro.Em2s.Application.Observability;

namespace FendaVia.Em2s.Execution;

internal sealed class SourceTimeSeriesComputeNode : TimeSeriesComputeNode
{
	public SourceTimeSeriesComputeNode(
		TimeSeriesBase timeSeries,
		IReadOnlyList<TimeSeriesComputeNode> previousNodes,
		IReadOnlyList<TimeSeriesDependency> inputDependencies,
		IReadOnlyList<FiniteIntervalTime> intervalsTime,
		ComputationGraphBuilderOptions options,
		ComputeManagerInstrumentation metrics,
		TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher,
		Activity parentActivity = null) : base(timeSeries, previousNodes, inputDependencies, intervalsTime, options, metrics, timeSeriesActivitySourcePublisher, parentActivity)
	{
		ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
		ValidationHelper.IsNotNull(timeSeries.Source, nameof(timeSeries.Source));
		ValidationHelper.IsGreaterThan(intervalsTime.Count, 0);
		ValidationHelper.IsNotNull(options, nameof(options));

		// The node's values are read back from storage in OnCompute, so it does not save initial
		// data samples.
		SaveInitialDataSamples = false;
	}

	protected override DeletedTimeSeriesDataSamplesResult OnDelete(DataSamplesDeletionCriteria criteria)
	{
		// Storage is left untouched and zero deleted samples are reported.
		return new(TimeSeries, 0);
	}

	protected override IReadOnlyList<DataSample> OnCompute(FiniteIntervalTime interval, ComputeManagerContext context)
	{
		ValidationHelper.IsNotNull(interval, nameof(interval));
		ValidationHelper.IsNotNull(context, nameof(context));

		// The flush must finish before the query below; otherwise samples still waiting in the
		// deferred service would be missing from the returned interval.
		ExecuteDeferredRawSampleSaving(context);

		IntervalTimeSeriesQuery query = new(interval.Start, interval.End);
		return context.TimeSeriesManager.GetDataSamples(TimeSeries, query);
	}

	private void ExecuteDeferredRawSampleSaving(ComputeManagerContext context)
	{
		IDeferredSamplesSavingService deferredSavingService = context.ExecutionContext.GetService<IDeferredSamplesSavingService>();

		Forecast forecastTime = context.Options.Forecast;
		// A forecast in the options selects the forecast flush, and its absence selects the
		// observed flush. Either call blocks until the asynchronous save completes.
		if (forecastTime != null)
		{
			AsyncHelper.RunSynchronously(() => deferredSavingService.ExecuteDeferredForecastSampleSavingAsync(TimeSeries, forecastTime, context.CancellationToken));
		}
		else
		{
			AsyncHelper.RunSynchronously(() => deferredSavingService.ExecuteDeferredObservedSampleSavingAsync(TimeSeries, context.CancellationToken));
		}
	}
}
