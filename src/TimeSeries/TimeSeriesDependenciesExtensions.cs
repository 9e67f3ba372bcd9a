/*
 * Adds convenience overloads for registering time series dependencies. Register copies any
 * sequence of sources into an array before passing it on. RegisterInputs checks that neither
 * argument is null and then calls RegisterInputs on the dependencies with the same array.
 */
using System.Collections.Generic;
using System.Linq;
namespace FendaVia.Em2s.TimeSeries
{
	public static class TimeSeriesDependenciesExtensions
	{
		public static void Register(this ITimeSeriesDependencies dependencies, TimeSeriesBase target, IEnumerable<TimeSeriesBase> sources)
		{
			ValidationHelper.IsNotNull(dependencies, "dependencies");
			ValidationHelper.IsNotNull(target, "target");
			ValidationHelper.IsNotNull(sources, "sources");

			dependencies.Register(target, sources.ToArray());
		}

		public static void RegisterInputs(this ITimeSeriesObjectDependencies dependencies, params TimeSeriesBase[] inputs)
		{
			ValidationHelper.IsNotNull(dependencies, "dependencies");
			ValidationHelper.IsNotNull(inputs, "inputs");
			dependencies.RegisterInputs(inputs);
		}
	}
}
