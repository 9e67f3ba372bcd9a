/*
 * Builds the configurations of a time series' compute method, gap filler and validators from the
 * series and its inputs, then lets callers check or freeze them as one unit. A compute method
 * configuration is created only when the series has a compute method, and its kind decides whether
 * it is periodic or instant. Without one the field stays null, and IsComputed reports false. Check
 * and Freeze both visit the parts in the same order: compute method, gap filler, then validators.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace FendaVia.Em2s.TimeSeries
{
	internal sealed class TimeSeriesConfiguration
	{
		private readonly ComputeMethodConfigurationBase computeMethod;
		private readonly GapFillerConfiguration gapFiller;
		private readonly ReadOnlyCollection<ValidatorConfiguration> validators;

		public TimeSeriesConfiguration(TimeSeriesBase timeSeries, IReadOnlyList<TimeSeriesBase> inputTimeSeries)
		{
			ValidationHelper.IsNotNull(timeSeries, "timeSeries");
			ValidationHelper.AllItemsAreNotNull(inputTimeSeries, "inputTimeSeries");

			// Create compute method.
			if (timeSeries.ComputeMethodInternal != null)
			{
				// Any compute method that doesn't implement IPeriodicComputeMethod gets the
				// instant configuration.
				if (timeSeries.ComputeMethodInternal is IPeriodicComputeMethod)
				{
					computeMethod = new PeriodicComputeMethodConfiguration(timeSeries, inputTimeSeries);
				}
				else
				{
					computeMethod = new InstantComputeMethodConfiguration(timeSeries, inputTimeSeries);
				}
			}

			// Create gap filler.
			gapFiller = new GapFillerConfiguration(timeSeries, inputTimeSeries);

			// Create validators.
			validators = new ReadOnlyCollection<ValidatorConfiguration>(timeSeries.ValidatorsInternal.Select(validator => new ValidatorConfiguration(timeSeries, inputTimeSeries)).ToArray());
		}

		public bool IsComputed
		{
			get
			{
				return computeMethod != null;
			}
		}

		public ComputeMethodConfigurationBase ComputeMethod
		{
			get
			{
				return computeMethod;
			}
		}

		public ReadOnlyCollection<ValidatorConfiguration> Validators
		{
			get
			{
				return validators;
			}
		}

		public GapFillerConfiguration GapFiller
		{
			get
			{
				return gapFiller;
			}
		}

		public void Check()
		{
			// Check compute method.
			if (computeMethod != null)
			{
				computeMethod.Check();
			}

			// Check gap filler.
			gapFiller.Check();

			// Check validators.
			foreach (ValidatorConfiguration validator in Validators)
			{
				validator.Check();
			}
		}

		public void Freeze()
		{
			// Freeze compute method.
			if (computeMethod != null)
			{
				computeMethod.Freeze();
			}

			// Freeze gap filler.
			gapFiller.Freeze();

			// Freeze validators.
			foreach (ValidatorConfiguration validator in Validators)
			{
				validator.Freeze();
			}
		}
	}
}
