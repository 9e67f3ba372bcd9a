/*
 * Holds the input series of a compute run, each with the interval to compute, and builds the
 * computation graph for them. The collection lets a series appear only once. Every change to the
 * collection first calls the owner's CheckObjectState. BuildGraph wraps these options and the
 * dependency graph and hands them to InputTimeSeriesComputeStrategy, which decides which series
 * and intervals go into the graph.
 */
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;
using Lordetro.Em2s.Application.Observability;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents the options for compute strategy of 
    /// input time series with the interval time to compute.
    /// </summary>
    public sealed class InputTimeSeriesComputeOptions : ComputeOptionsBase
    {
        private readonly NonNullItemCollection<InputTimeSeriesComputeInterval>
            timeSeries;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputTimeSeriesComputeOptions"/> class.
        /// </summary>
        public InputTimeSeriesComputeOptions()
        {
            // The collection keeps a reference to these options so each insert, replace, remove or
            // clear can call CheckObjectState on them first.
            timeSeries = new InputTimeSeriesComputeIntervalCollection(this);
        }

        /// <summary>
        /// Gets the collection of input time series to compute.
        /// </summary>
        public NonNullItemCollection<InputTimeSeriesComputeInterval> TimeSeries
        {
            get { return timeSeries; }
        }

        internal override ComputationGraph BuildGraph(ITimeSeriesDependencyGraphInternal timeSeriesGraph,
            ComputeManagerInstrumentation metrics,
            TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
        {
            ValidationHelper.IsNotNull(timeSeriesGraph, nameof(timeSeriesGraph));

            // metrics is not checked here. InputTimeSeriesComputeStrategy.BuildGraph rejects a
            // null value.
            return InputTimeSeriesComputeStrategy.BuildGraph(
                new ComputationGraphBuilderOptions(this, timeSeriesGraph),
                metrics,
                timeSeriesActivitySourcePublisher);
        }

        private sealed class InputTimeSeriesComputeIntervalCollection
            : NonNullItemCollection<InputTimeSeriesComputeInterval>
        {
            private readonly InputTimeSeriesComputeOptions inputTimeSeriesComputeOptions;

            public InputTimeSeriesComputeIntervalCollection(InputTimeSeriesComputeOptions inputTimeSeriesComputeOptions)
            {
                ValidationHelper.IsNotNull(inputTimeSeriesComputeOptions, nameof(inputTimeSeriesComputeOptions));

                this.inputTimeSeriesComputeOptions = inputTimeSeriesComputeOptions;
            }

            protected override void InsertItem(int index, InputTimeSeriesComputeInterval item)
            {
                // The state check runs before the duplicate check, so a failing state check stops
                // the insert before the item is even looked at.
                inputTimeSeriesComputeOptions.CheckObjectState();
                CheckExistingTimeSeries(item);
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, InputTimeSeriesComputeInterval item)
            {
                inputTimeSeriesComputeOptions.CheckObjectState();
                // The duplicate check counts the entry being replaced. Putting a new interval for
                // the same series at that same index is rejected too.
                CheckExistingTimeSeries(item);
                base.SetItem(index, item);
            }

            protected override void ClearItems()
            {
                inputTimeSeriesComputeOptions.CheckObjectState();
                base.ClearItems();
            }

            protected override void RemoveItem(int index)
            {
                inputTimeSeriesComputeOptions.CheckObjectState();
                base.RemoveItem(index);
            }

            private void CheckExistingTimeSeries(InputTimeSeriesComputeInterval item)
            {
                // Duplicates are found by reference to the series object. Two distinct objects for
                // the same series would both be accepted.
                if (Items.Any(ts => ReferenceEquals(ts.TimeSeries, item.TimeSeries)))
                {
                    throw new ArgumentException(ComputeManagerResources.InputTimeSeriesAlreadyExists, nameof(item));
                }
            }
        }
    }
}
