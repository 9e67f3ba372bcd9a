/*
 * Turns the input series and their intervals into a computation graph. For each input, it adds an
 * interval to compute for the series itself when that series has work of its own. It then follows
 * the dependency graph forward. At each hop it derives the successor's interval from the
 * predecessor's interval and the input window. It adds that interval to the successor and, where
 * the predecessor has a node, an ordering edge. One instance is built per BuildGraph call and
 * holds the graph builder that collects all of this until Build runs.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;
using Lordetro.Em2s.Application.Observability;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents a compute strategy of input time series with
    /// the intervals time to compute.
    /// </summary>
    internal sealed class InputTimeSeriesComputeStrategy
    {
        private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;
        private readonly InputTimeSeriesComputeOptions computeOptions;
        private readonly ComputationGraphBuilder graphBuilder;

        private InputTimeSeriesComputeStrategy(ComputationGraphBuilderOptions options,
            ComputeManagerInstrumentation metrics,
            TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
        {
            ValidationHelper.IsNotNull(options, nameof(options));
            ValidationHelper.IsNotNull(metrics, nameof(metrics));

            // The cast works only when options.ComputeOptions is an InputTimeSeriesComputeOptions.
            // Any other type throws InvalidCastException.
            computeOptions = (InputTimeSeriesComputeOptions)options.ComputeOptions;
            timeSeriesDependencyGraph = options.TimeSeriesDependencyGraph;
            graphBuilder = new ComputationGraphBuilder(options, metrics, timeSeriesActivitySourcePublisher);
        }

        public static ComputationGraph BuildGraph(ComputationGraphBuilderOptions options, ComputeManagerInstrumentation metrics, TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
        {
            ValidationHelper.IsNotNull(options, nameof(options));
            ValidationHelper.IsNotNull(metrics, nameof(metrics));

            InputTimeSeriesComputeStrategy strategy =
                new InputTimeSeriesComputeStrategy(options, metrics, timeSeriesActivitySourcePublisher);

            foreach (var item in strategy.computeOptions.TimeSeries)
            {
                ComputeIntervalTime intervalTime;
                if (item.TimeSeries.ComputeMethodInternal != null)
                {
                    // A computed series starts from the earlier of its last compute time and the
                    // requested start. For example, with last compute at 08:00 and a requested
                    // 10:00–12:00, it computes 08:00–12:00. With last compute at 11:00, it stays
                    // 10:00–12:00.
                    intervalTime = new ComputeIntervalTime(
                        new FiniteIntervalTime(
                            strategy.GetStartTimeToCompute(item.TimeSeries, item.IntervalTime.Start),
                            item.IntervalTime.End
                        )
                    );
                    strategy.graphBuilder.AddComputeInterval(item.TimeSeries, intervalTime);
                }
                else
                {
                    intervalTime = new ComputeIntervalTime(item.IntervalTime);
                    //add interval only if TS have dependenies
                    if (options.TimeSeriesDependencyGraph.GetPredecessors(item.TimeSeries).Count > 0)
                    {
                        strategy.graphBuilder.AddComputeInterval(item.TimeSeries, intervalTime);
                    }
                }

                // Successors are walked with this series' interval, which for a computed series is
                // the widened one from above.
                foreach (var successor in strategy.timeSeriesDependencyGraph.GetSuccessors(item.TimeSeries))
                {
                    //if we are computing forecasts -> we don't want to advance periodic computations 
                    if (options.ComputeOptions.Forecast == null ||
                        !(successor.Successor.ComputeMethodInternal is IPeriodicComputeMethod))
                    {
                        strategy.VisitDependency(successor, intervalTime);
                    }
                }
            }

            return strategy.graphBuilder.Build();
        }

        private void VisitDependency(TimeSeriesDependency dependency, ComputeIntervalTime intervalTime)
        {
            // A series that depends on itself is not visited, which stops the walk from looping on
            // that edge.
            if (ReferenceEquals(dependency.Successor, dependency.Predecessor))
            {
                return;
            }

            // The window describes how much of the predecessor's data the successor's
            // configuration reads. It is used to derive the successor's interval from the
            // predecessor's interval.
            var window = dependency.Object.Configuration.GetInputWindow(dependency.Predecessor);
            if (dependency.Object.Configuration is PeriodicComputeMethodConfiguration configuration)
            {
                intervalTime = intervalTime.CreateDependency(
                    new PeriodicComputeMethodIntervalTimeDependency(configuration, window,
                        this.computeOptions)
                );
            }
            else
            {
                intervalTime = intervalTime.CreateDependency(
                    new TimeSeriesObjectIntervalTimeDependency(dependency.Object.Configuration,
                        window, this.computeOptions)
                );
            }

            // A null interval means the dependency produced nothing to compute. The branch ends
            // here, with no interval, edge or deeper visit.
            if (intervalTime == null)
            {
                return;
            }

            graphBuilder.AddComputeInterval(dependency.Successor, intervalTime);
            // An ordering edge is added only when the predecessor has a node of its own: a computed
            // series, or a source whose validation has inputs (its node saves its deferred samples
            // and validates them). Plain input series have nothing to wait for.
            if (dependency.Predecessor.ComputeMethodInternal != null || timeSeriesDependencyGraph.GetPredecessors(dependency.Predecessor).Count > 0)
            {
                graphBuilder.AddComputeDependency(dependency.Predecessor,
                    dependency.Successor);
            }

            // Each further hop starts from the interval just derived, so the windows add up along
            // a chain.
            foreach (var successor in timeSeriesDependencyGraph.GetSuccessors(dependency.Successor))
            {
                VisitDependency(successor, intervalTime);
            }
        }

        private DateTime GetStartTimeToCompute(TimeSeriesBase timeSeries, DateTime startTime)
        {
            // Returns the earlier of the two times. When the series has never been computed, the
            // requested start is used as it is.
            return timeSeries.LastComputeTime.HasValue
                ? (timeSeries.LastComputeTime.Value < startTime ? timeSeries.LastComputeTime.Value : startTime)
                : startTime;
        }
    }
}
