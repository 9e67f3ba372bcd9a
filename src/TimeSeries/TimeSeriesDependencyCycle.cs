/*
 * Wraps a non-empty list of time series that form a dependency cycle and renders it as their names
 * joined by arrows. For a cycle of A and B, Path and ToString both give "A -> B". The read-only
 * collection wraps the given list rather than copying it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace FendaVia.Em2s.TimeSeries
{
	internal class TimeSeriesDependencyCycle
	{
		private readonly ReadOnlyCollection<ITimeSeriesBase> timeSeries;

		internal TimeSeriesDependencyCycle(IList<ITimeSeriesBase> cycle)
		{
			ValidationHelper.AllItemsAreNotNull(cycle, "cycle");
			ValidationHelper.IsGreaterOrEqualThan(cycle.Count, 1);

			timeSeries = new ReadOnlyCollection<ITimeSeriesBase>(cycle);
		}

		public ReadOnlyCollection<ITimeSeriesBase> TimeSeries
		{
			get
			{
				return timeSeries;
			}
		}

		public string Path
		{
			get
			{
				return string.Join(" -> ", TimeSeries.Select(ts => ts.Name));
			}
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
