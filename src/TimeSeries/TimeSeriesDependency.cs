/*
 * Records one immutable edge between two time series: the predecessor, the successor and a time
 * series object carried with it. All three must be non-null at construction. The fields are
 * readonly and only getters are exposed, so none of them can change afterwards.
 */
namespace FendaVia.Em2s.TimeSeries
{
	internal sealed class TimeSeriesDependency
	{
		private readonly TimeSeriesBase predecessor;
		private readonly TimeSeriesBase successor;
		private readonly ITimeSeriesObject @object;

		public TimeSeriesDependency(TimeSeriesBase predecessor, TimeSeriesBase successor, ITimeSeriesObject @object)
		{
			ValidationHelper.IsNotNull(predecessor, "predecessor");
			ValidationHelper.IsNotNull(successor, "successor");
			ValidationHelper.IsNotNull(@object, "object");

			this.predecessor = predecessor;
			this.successor = successor;
			this.@object = @object;
		}

		public TimeSeriesBase Predecessor
		{
			get
			{
				return this.predecessor;
			}
		}

		public TimeSeriesBase Successor
		{
			get
			{
				return this.successor;
			}
		}

		public ITimeSeriesObject Object
		{
			get
			{
				return this.@object;
			}
		}
	}
}
