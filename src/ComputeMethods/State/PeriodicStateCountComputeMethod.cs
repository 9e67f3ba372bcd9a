/*
 * Counts, for each period, how many state changes of the tracked kind occur in a state time
 * series. OnCompute filters the samples unless UseLegacyMissingAndInvalidManagementRule holds. It
 * returns a missing sample when none remain or when ExceedsMaxGap reports too large a gap over the
 * input window. Otherwise it counts the switch pairs in that window that match TrackedChangeState.
 * The class does not override GetStateSwitchPairs, so switches are judged against the base's
 * default on state of 1.0.
 */
using FendaVia.Em2s.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.State
{
    [DataContract(Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "PeriodicStateCountComputeMethod")]
    public class PeriodicStateCountComputeMethod : PeriodicStateComputeMethodBase
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "EquipmentChangeStateLabel")]
        public EquipmentChangeState TrackedChangeState { get; set; }
            
        /// <summary>
        /// Always queries a previous sample, whatever BaseExtendPreviousValue holds, instead of the
        /// base policy.
        /// </summary>
        protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy
        {
            get { return PreviousSampleQueryPolicy.Always; }
        }

        protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
        {
            var stateDataSample = inputDataSamples.Get(StateTimeSeries);
            if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
            {
                stateDataSample = this.FilterInvalidOrMissingSamples(stateDataSample).ToArray();
            }

            // No samples, whether none arrived or filtering removed them all, yields a missing
            // sample rather than a count of zero.
            if (stateDataSample.Length == 0)
            {
                return DataSample<double>.CreateMissing(time);
            }

            bool tooMuchMissing = stateDataSample.ExceedsMaxGap(computeContext.InputDataStartTime,
                                                                computeContext.InputDataEndTime,
                                                                MaxGap);

            if (tooMuchMissing)
            {
                return DataSample<double>.CreateMissing(time);
            }

            // Quality is computed over all retained samples, not only those in counted pairs.
            return new DataSampleBuilder<double>(time, GetStateCount(stateDataSample,
                                                         computeContext.InputDataStartTime,
                                                         computeContext.InputDataEndTime))
                             .WithQuality(DataSampleQualityMethod.Compute(stateDataSample))
                             .Build();
        }

        private double GetStateCount(IReadOnlyCollection<DataSample<double>> dataSamples,
                                           DateTime periodStartTime,
                                           DateTime periodEndTime)
        {
            // Passes false for ignoreDataSampleBeforeStartDate, whereas the duration method passes
            // true.
            return GetStateSwitchPairs(dataSamples, periodStartTime, periodEndTime, false).Count(IsTrackedEquipmentChangeState);
        }

        private bool IsTrackedEquipmentChangeState(StateSwitchPair stateSwitchPair)
        {
            // For example, with on state 1.0, a pair going from 0 to 1 has switched on and counts
            // for OffToOn and Both. A pair going from 2 to 3 has done neither and never counts.
            switch (TrackedChangeState)
            {
                case EquipmentChangeState.Both:
                    return stateSwitchPair.HasSwitchedOff || stateSwitchPair.HasSwitchedOn;
                case EquipmentChangeState.OffToOn:
                    return stateSwitchPair.HasSwitchedOn;
                case EquipmentChangeState.OnToOff:
                    return stateSwitchPair.HasSwitchedOff;
                default:
                    // Any value outside the three handled cases throws.
                    throw new Exception("Not Supported Change State");
            }
        }
    }
}
