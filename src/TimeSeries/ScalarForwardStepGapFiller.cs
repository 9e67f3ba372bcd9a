/*
 * Fills gaps in a scalar time series by carrying the last valid value forward. GapFill sorts the
 * samples to fill by time and takes a starting value from the input series. It then walks the
 * samples: a valid sample becomes the new carried value, and a missing or invalid one is emitted
 * as a reconstructed copy of it. The series is registered as its own input, and a set MaxGap
 * widens its input window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides the functionnality to fill scalar gaps using forward step method.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarForwardStepGapFiller")]
    public class ScalarForwardStepGapFiller : GapFillerBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarForwardStepGapFiller"/> class.
        /// </summary>
        public ScalarForwardStepGapFiller()
        {
        }

        #region GapFillerBase<double> Members

        /// <inheritdoc/>
        public override IReadOnlyList<DataSample<double>> GapFill(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<double> dataSamples, IGapFillingContext context)
        {
            var results = new List<DataSample<double>>();

            // With nothing to fill, an empty list is returned before any input is read.
            if (!dataSamples.Any())
            {
                return results;
            }

            IOrderedEnumerable<DataSample<double>> sortedDataSamples = dataSamples.OrderBy(ds => ds.Time);

            // The starting value is the last valid, non-missing input sample, in the input
            // sequence's order, whose time is earlier than the earliest sample to fill; it is null
            // when there is none.
            DataSample<double> dataSamplePrevious = inputs.Get(TimeSeries).LastOrDefault(s => s.Time < dataSamples.Min(d => d.Time) && !s.IsMissing && s.IsValid);

            double? lastAvailableValue;
            DateTime? lastAvailableTime;

            if (dataSamplePrevious == null || dataSamplePrevious.IsMissing)
            {
                lastAvailableValue = null;
                lastAvailableTime = null;
            }
            else
            {
                lastAvailableValue = dataSamplePrevious.Value;
                lastAvailableTime = dataSamplePrevious.Time;
            }

            foreach (DataSample<double> dataSample in sortedDataSamples)
            {
                // Valid samples are not emitted; they only become the value carried forward.
                if (!dataSample.IsMissing && dataSample.IsValid)
                {
                    lastAvailableValue = dataSample.Value;
                    lastAvailableTime = dataSample.Time;
                    continue;
                }

                // Samples that come before the first valid value, with no starting value from the
                // inputs, stay unfilled.
                if (lastAvailableValue == null || lastAvailableTime == null)
                {
                    continue;
                }

                if (dataSample.Time < lastAvailableTime.Value)
                {
                    continue;
                }

                // The gap is measured from the last valid sample, not from the previous filled
                // one. With MaxGap at 10 minutes and a valid value at 08:00, a gap at 08:10 is
                // filled because 600 s is not above 600 s, while a gap at 08:11 is skipped.
                if (MaxGap != null && (dataSample.Time - lastAvailableTime.Value).TotalSeconds > MaxGap.Value.TotalSeconds)
                {
                    continue;
                }

                var result = new DataSample<double>(dataSample.Time, lastAvailableValue.Value, DataSampleStatus.Reconstructed);
                results.Add(result);
            }

            return results.ToArray();
        }

        /// <inheritdoc/>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(TimeSeries);
        }

        /// <inheritdoc/>
        protected override void OnInitialize(IGapFillerConfiguration configuration)
        {
            base.OnInitialize(configuration);

            if (MaxGap != null)
            {
                // Without MaxGap, no input window is requested here.
                configuration.SetupInputWindow(TimeSeries).TakeBefore(MaxGap.Value);
            }
        }

        #endregion
    }
}
