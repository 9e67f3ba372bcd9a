/*
 * Computes, for each period, the hours a state time series spent in the configured State. Samples
 * are filtered unless UseLegacyMissingAndInvalidManagementRule holds. The result is missing when
 * no samples remain or when ExceedsMaxGap reports too large a gap. The remaining samples become
 * switch pairs built against State, and each pair whose earlier sample equals State adds its span
 * to the total. Any missing pair makes the whole result missing, and any invalid pair makes it
 * invalid.
 */
using FendaVia.Em2s.DataAnnotations;
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.ComputeMethods.State
{
    [DataContract(Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "PeriodicStateDurationComputeMethod")]
    public class PeriodicStateDurationComputeMethod : PeriodicStateComputeMethodBase, IMethodWithPreviousValueExtension
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "ExtendPreviousValue")]
        public bool ExtendPreviousValue
        {
            get { return BaseExtendPreviousValue; }
            set { BaseExtendPreviousValue = value; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "State")]
        public double State { get; set; } = DefaultOnState;

        /// <summary>
        /// Looks back before the period only when previous values are extended and MaxGap is set,
        /// and then by MaxGap rounded to seconds; otherwise no extra span is fetched.
        /// </summary>
        protected override TimeSpan TimeSpanBeforePeriod
        {
            get
            {
                if (!ExtendPreviousValue || !MaxGap.HasValue)
                {
                    return TimeSpan.Zero;
                }

                return TimeSpanHelper.RoundToSeconds(MaxGap.Value);
            }
        }

        protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
        {
            var sampleArray = inputDataSamples.Get(StateTimeSeries);
            if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
            {
                sampleArray = this.FilterInvalidOrMissingSamples(sampleArray).ToArray();
            }

            if (sampleArray.Length == 0)
            {
                return DataSample<double>.CreateMissing(time);
            }

            bool tooMuchMissing = sampleArray.ExceedsMaxGap(computeContext.InputDataStartTime,
                                                            computeContext.InputDataEndTime,
                                                            MaxGap);

            if (tooMuchMissing)
            {
                return DataSample<double>.CreateMissing(time);
            }

            IEnumerable<StateSwitchPair> stateChangesInPeriod = GetStateSwitchPairs(sampleArray,
                                                                                    computeContext.InputDataStartTime,
                                                                                    computeContext.InputDataEndTime,
                                                                                    true);
            var duration = 0.0;
            var validity = true;

            foreach (var stateChange in stateChangesInPeriod)
            {
                // A pair is missing only when both of its samples are missing; one such pair
                // discards the whole period.
                if (stateChange.IsMissing)
                {
                    return DataSample<double>.CreateMissing(time);
                }
                // The span goes to the earlier sample's state. A pair from 08:00 at State to 10:30
                // at another value adds 2.5 h, while a pair whose earlier sample is off State adds
                // nothing.
                duration += stateChange.WasPreviouslyInState(State) ? stateChange.DurationInHour : 0.0;
                // Validity is the AND over all pairs, so a single invalid pair marks the total
                // invalid, yet the summed duration is still returned.
                validity &= stateChange.IsValid;
            }

            return DataSample.Create(time, duration)
                             .WithValidity(validity)
                             .WithQuality(DataSampleQualityMethod.Compute(sampleArray))
                             .Build();
        }

        /// <summary>
        /// Passes State as the on state, so HasSwitchedOn and HasSwitchedOff in each pair are
        /// judged against it instead of the base's 1.0.
        /// </summary>
        protected override IEnumerable<StateSwitchPair> GetStateSwitchPairs(IReadOnlyCollection<DataSample<double>> dataSamples, DateTime periodStartTime, DateTime periodEndTime, bool ignoreDataSampleBeforeStartDate = true)
        {
            var state = this.State;
            return dataSamples.GetStateSwitchPairs(periodStartTime, periodEndTime, state, ignoreDataSampleBeforeStartDate);
        }
    }
}
