/*
 * Fills gaps in a scalar time series by linear interpolation between the valid samples on either
 * side. GapFill walks the samples to fill in time order and buffers the missing or invalid ones
 * until the next valid sample closes the gap. It then places each buffered time on the line
 * between the left point and that right point. The left point starts from the input series and
 * moves to each valid sample met. The series is registered as its own input, and its input window
 * reaches back MaxGap when one is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides the functionnality to fill gaps using linear interpolation method.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarLinearInterpolationGapFiller")]
    public class ScalarLinearInterpolationGapFiller : GapFillerBase<double>
    {
        private static TraceSource traceSource = TraceSourceExtensions.Create<ScalarLinearInterpolationGapFiller>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarLinearInterpolationGapFiller"/> class.
        /// </summary>
        public ScalarLinearInterpolationGapFiller()
        {
        }

        #region GapFillerBase<double> Members

        /// <inheritdoc/>
        public override IReadOnlyList<DataSample<double>> GapFill(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<double> dataSamples, IGapFillingContext context)
        {
            var results = new List<DataSample<double>>();

            // With nothing to fill, an empty list is returned without reading the inputs.
            if (!dataSamples.Any())
            {
                return results;
            }

            // As in the forward step filler, the left point is the last valid, non-missing input
            // sample before the earliest sample to fill.
            DataSample<double> dataSamplePrevious = inputs.Get(TimeSeries).LastOrDefault(s => s.Time < dataSamples.Min(d => d.Time) && !s.IsMissing && s.IsValid);

            IEnumerator<DataSample<double>> enumerator = dataSamples.OrderBy(ds => ds.Time).GetEnumerator();
            bool next = enumerator.MoveNext();
            // Holds the missing or invalid samples seen since the last valid one; they can be
            // filled only once a later valid sample is reached.
            var gapDataSamples = new List<DataSample<double>>();

            double? lastAvailableValue;
            DateTime? lastAvailableTime;

            if (dataSamplePrevious == null || dataSamplePrevious.IsMissing)
            {
                lastAvailableTime = null;
                lastAvailableValue = null;
            }
            else
            {
                lastAvailableTime = dataSamplePrevious.Time;
                lastAvailableValue = dataSamplePrevious.Value;
            }

            while (next)
            {
                if (!enumerator.Current.IsMissing && enumerator.Current.IsValid)
                {
                    // A valid sample that directly follows another valid one closes no gap, so it
                    // only moves the left point.
                    if (gapDataSamples.Count == 0)
                    {
                        lastAvailableValue = enumerator.Current.Value;
                        lastAvailableTime = enumerator.Current.Time;
                        next = enumerator.MoveNext();
                        continue;
                    }

                    // Without a left point, the buffered samples are dropped unfilled when the
                    // buffer is cleared below. Samples after the last valid one are never filled,
                    // because the loop ends with them still buffered.
                    if (lastAvailableTime != null)
                    {
                        double slopeFactor = enumerator.Current.Value;
                        double slopeDelta = (enumerator.Current.Time - lastAvailableTime.Value).TotalSeconds;
                        foreach (DataSample<double> gapDataSample in gapDataSamples)
                        {
                            if (gapDataSample.Time < lastAvailableTime.Value)
                            {
                                // A gap sample earlier than the left point is logged as a warning
                                // and left unfilled.
                                traceSource.TraceWarning(StringHelper.FormatCurrentCulture(TimeSeriesResources.LastValidDataSampleIsLater, lastAvailableTime, gapDataSample));
                                continue;
                            }

                            // With MaxGap set, a gap sample is filled only when it lies within
                            // MaxGap of both the left point and the right point; both limits are
                            // inclusive.
                            if (MaxGap != null)
                            {
                                if ((gapDataSample.Time - lastAvailableTime.Value).TotalSeconds > MaxGap.Value.TotalSeconds)
                                {
                                    continue;
                                }

                                if ((enumerator.Current.Time - gapDataSample.Time).TotalSeconds > MaxGap.Value.TotalSeconds)
                                {
                                    continue;
                                }
                            }

                            double deltaTime = (gapDataSample.Time - lastAvailableTime.Value).TotalSeconds;
                            // With 10 at 08:00 and 20 at 08:10 (600 s apart), a gap at 08:04 (240
                            // s after the left point) gives 10 + 240 × (20 − 10) / 600 = 14.
                            double value = lastAvailableValue!.Value + (deltaTime * (slopeFactor - lastAvailableValue.Value) / slopeDelta);
                            var result = new DataSample<double>(gapDataSample.Time, value, DataSampleStatus.Reconstructed);
                            results.Add(result);
                        }
                    }

                    // The valid sample that closed the gap becomes the left point for the next
                    // gap.
                    gapDataSamples.Clear();
                    lastAvailableValue = enumerator.Current.Value;
                    lastAvailableTime = enumerator.Current.Time;
                }
                else
                {
                    gapDataSamples.Add(enumerator.Current);
                }

                next = enumerator.MoveNext();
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
                // Only the time before is widened; the right point has to come from the samples
                // being filled.
                configuration.SetupInputWindow(TimeSeries).TakeBefore(MaxGap.Value);
            }
        }

        #endregion
    }
}
