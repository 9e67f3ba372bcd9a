using System;
using System.Collections.Generic;
using System.Linq;
namespace FendaVia.Em2s.TimeSeries
{
	internal static class TimeSeriesDataSampleHelper
	{
		/// <summary>
		/// The result is lazy, so the filters run only when it is enumerated and read the query's
		/// values at that moment. An empty include list keeps every status.
		/// </summary>
		public static IEnumerable<DataSample<TValue>> FilterDataSamples<TValue>(IEnumerable<DataSample<TValue>> dataSamples, TimeSeriesQueryBase query)
		{
			ValidationHelper.AllItemsAreNotNull(dataSamples, "dataSamples");
			ValidationHelper.IsNotNull(query, "query");

			// Filter data samples by included statuses.
			if (query.Status.Includes.Count > 0)
			{
				dataSamples = dataSamples.Where(ds => query.Status.Includes.Contains(ds.Status));
			}

			// Filter data samples by excluded statuses.
			if (query.Status.Excludes.Count > 0)
			{
				// A status that is both included and excluded is dropped, since both filters
				// apply.
				dataSamples = dataSamples.Where(ds => !query.Status.Excludes.Contains(ds.Status));
			}

			// Filter data samples by 'IsIgnored' property.
			if (query.IsIgnored != null)
			{
				// A null flag in the query means that flag is not filtered on.
				dataSamples = dataSamples.Where(ds => ds.IsIgnored == query.IsIgnored.Value);
			}

			// Filter data samples by 'IsValid' property.
			if (query.IsValid != null)
			{
				dataSamples = dataSamples.Where(ds => ds.IsValid == query.IsValid.Value);
			}

			// Filter data samples by 'IsMissing' property.
			if (query.IsMissing != null)
			{
				dataSamples = dataSamples.Where(ds => ds.IsMissing == query.IsMissing.Value);
			}

			// Return filtered data samples.
			return dataSamples;
		}
	}
}
