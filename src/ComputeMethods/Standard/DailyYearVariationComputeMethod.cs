using FendaVia.Em2s.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Computes the variation of the input over a year: its value at the period time less its
        /// value at the same local time one year earlier. With <see cref="SimilarWeekday"/>, that
        /// earlier time moves by up to three days to fall on the same day of the week. With
        /// <see cref="ExtendPreviousValue"/>, each value is the latest sample at or before its
        /// time, no older than <see cref="RecurrentComputeMethodBase{TValue}.MaxGap"/>.
        /// </summary>
        /// <param name="inputDataSamples">The prepared input data samples.</param>
        /// <param name="time">The period time.</param>
        /// <param name="computeContext">The prepared compute context.</param>
        /// <returns>The variation, or a missing sample when either value is lacking.</returns>
        protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
        {
            IEnumerable<DataSample<double>> dataSamples = inputDataSamples.Get(InputTimeSeries);
            if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
            {
                dataSamples = this.FilterInvalidOrMissingSamples(dataSamples);
            }

            var samples = dataSamples.ToArray();
            var timeService = computeContext.ServiceProvider.GetService<ITimeService>();
            var localTime = timeService.ConvertTimeToLocal(time);
            var yearBefore = localTime.AddYears(-1);
            if (SimilarWeekday)
            {
                // The nearest day with the same day of the week, from three days before to three after.
                var days = ((int)localTime.DayOfWeek - (int)yearBefore.DayOfWeek + 7) % 7;
                yearBefore = yearBefore.AddDays(days > 3 ? days - 7 : days);
            }

            var current = GetValueAt(samples, time);
            var reference = GetValueAt(samples, timeService.ConvertTimeToUtc(yearBefore));
            if (current is null || reference is null)
            {
                return DataSample<double>.CreateMissing(time);
            }

            return DataSample.Create(time, current.Value - reference.Value)
                             .WithQuality(DataSampleQualityMethod.Compute(new[] { current, reference }))
                             .WithValidity(current.IsValid && reference.IsValid);
        }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            base.OnInitialize(configuration);
            // Must follow base initialisation, which prepares the configuration used here.
            ConfigureInputData(configuration, InputTimeSeries);
        }

        /// <summary>
        /// The sample at the given time or, when previous values are extended, the latest one before
        /// it within the maximum gap; null when there is none or it is missing.
        /// </summary>
        private DataSample<double> GetValueAt(DataSample<double>[] samples, DateTime time)
        {
            var sample = samples.LastOrDefault(s => s.Time == time || (ExtendPreviousValue && s.Time < time));
            return sample is null || sample.IsMissing || sample.ExceedsMaxGap(time, MaxGap) ? null : sample;
        }

        protected override void OnInitializeDependencies(System.Collections.Generic.IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(InputTimeSeries);
        }
    }
}
