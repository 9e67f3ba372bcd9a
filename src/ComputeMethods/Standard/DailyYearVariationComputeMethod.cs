using FendaVia.Em2s.DataAnnotations;
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.ComputeMethods.Standard
{
    /// <summary>
    /// The contract namespace is part of the serialized form and must not change.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/aquadvanced/1.0.0")]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "DailyYearVariationComputeMethod")]
    public class DailyYearVariationComputeMethod : RecurrentComputeMethodBase<double>, IMethodWithPreviousValueExtension
    {
        /// <summary>
        /// Computes once per day unless another period is configured.
        /// </summary>
        public override RecurringPeriodConfiguration Period { get; set; } = new DailyRecurringPeriodConfiguration();

        public DailyYearVariationComputeMethod()
        {
            InputTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            // Unlike the state methods, missing and invalid values are not ignored by default.
            IgnoreMissingValues = false;
            IgnoreInvalidValues = false;
        }

        /// <inheritdoc />
        public override TimePeriod TimeWindow { get; set; }

        /// <inheritdoc />
        public override TimePeriodOffset TimeWindowOffset { get; set; }

        /// <inheritdoc />
        public bool ExtendPreviousValue
        {
            get { return BaseExtendPreviousValue; }
            set { BaseExtendPreviousValue = value;}
        }

        /// <inheritdoc />
        public override TimeSpan? MaxGap { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "DailyYearVariationComputeMethod_SimilarWeekday")]
        public bool SimilarWeekday { get; set; }

        /// <summary>
        /// Input time series
        /// </summary>
        [Required]
        public ScalarTimeSeries InputTimeSeries
        {
            get => (ScalarTimeSeries)InputTimeSeriesReference.Instance;
            set => InputTimeSeriesReference.Instance = value;
        }

        protected override TimeSpan TimeSpanBeforePeriod
        {
            get
            {
                // Reads back one year plus a day for leap years; with SimilarWeekday, three more
                // days so a matching weekday is in reach.
                return TimeSpan.FromDays(366) + (SimilarWeekday ? TimeSpan.FromDays(3) : TimeSpan.Zero);
            }
        }

        protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy
        {
            // A previous sample is fetched only when extending and none lies exactly at the start
            // time.
            get { return ExtendPreviousValue ? PreviousSampleQueryPolicy.WhenNoSampleAtStartTime : PreviousSampleQueryPolicy.None; }
        }

        [DataMember(Name = nameof(InputTimeSeries))]
        [ConfigurationPersistable]
        [EntityReferenceRequired]
        [LocalizableDisplayName(typeof(ComputeMethodResources), "InputTimeSeries")]
        EntityReference<ScalarTimeSeries> InputTimeSeriesReference
        {
            get;
            set;
        }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            base.OnInitialize(configuration);
            // Must follow base initialisation, which prepares the configuration used here.
            ConfigureInputData(configuration, InputTimeSeries);
        }

        protected override void OnInitializeDependencies(System.Collections.Generic.IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(InputTimeSeries);
        }
    }
}
