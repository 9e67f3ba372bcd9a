/*
 * Shared base for periodic methods that compute on one state time series. It holds the reference
 * to that series, starts with no time window, and ignores invalid and missing values. It asks for
 * a sample before the window only when BaseExtendPreviousValue is set. Subclasses read the samples
 * and turn them into switch pairs through GetStateSwitchPairs, which by default uses 1.0 as the on
 * state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.ComputeMethods.State
{
    [DataContract(Name = nameof(PeriodicStateComputeMethodBase), Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
    public abstract class PeriodicStateComputeMethodBase : RecurrentComputeMethodBase<double>
    {
        /// <summary>
        /// On state used by the default GetStateSwitchPairs: a pair has switched on when its later
        /// sample equals this value and its earlier one does not.
        /// </summary>
        public const double DefaultOnState = 1.0;

        protected PeriodicStateComputeMethodBase()
        {
            // Created here so StateTimeSeries can be read or assigned right after construction,
            // since both accessors go through this reference.
            StateTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            TimeWindow = null;
            TimeWindowOffset = null;
            IgnoreInvalidValues = true;
            IgnoreMissingValues = true;
        }

        /// <summary>
        /// Input time series
        /// </summary>
        [Required]
        public ScalarTimeSeries StateTimeSeries
        {
            get => (ScalarTimeSeries)StateTimeSeriesReference.Instance;
            set => StateTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Subclasses that expose ExtendPreviousValue drive this through BaseExtendPreviousValue;
        /// the count method replaces it with its own policy.
        /// </summary>
        protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy
        {
            get
            {
                return BaseExtendPreviousValue ? PreviousSampleQueryPolicy.WhenNoSampleAtStartTime : PreviousSampleQueryPolicy.None;
            }
        }

        protected override bool IncludeOutOfBoundSamplesOnEachStep => false;

        [DataMember(Name = nameof(StateTimeSeries))]
        [ConfigurationPersistable]
        [EntityReferenceRequired]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "StateTimeSeries")]
        EntityReference<ScalarTimeSeries> StateTimeSeriesReference { get; set; }

        /// <summary>
        /// Virtual so a subclass can supply its own on state, as the duration method does with
        /// State; the count method keeps this default of 1.0.
        /// </summary>
        protected virtual IEnumerable<StateSwitchPair> GetStateSwitchPairs(IReadOnlyCollection<DataSample<double>> dataSamples, DateTime periodStartTime, DateTime periodEndTime, bool ignoreDataSampleBeforeStartDate = true)
        {
            return dataSamples.GetStateSwitchPairs(periodStartTime, periodEndTime, DefaultOnState, ignoreDataSampleBeforeStartDate);
        }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            // Base setup runs first, then the state series is passed to ConfigureInputData.
            base.OnInitialize(configuration);
            ConfigureInputData(configuration, StateTimeSeries);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(StateTimeSeries);
        }
    }
}
