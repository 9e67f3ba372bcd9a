namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s.ComputeMethods;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.DataAnnotations;
    using FendaVia.Em2s.Diagnostics;

    #region Conversion

    /// <summary>
    /// Defines a time series table conversion.
    /// </summary>
    [DataContract(Name = "ScalarTableConversion", Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTableConversion")]
    public class ScalarTableConversion : InstantaneousComputeMethodBase<double>
    {
        private Collection<ConversionElement> conversionTable;

        /// <summary>
        /// Defaults: piecewise linear interpolation, with output clamped to the table ends.
        /// </summary>
        public ScalarTableConversion()
        {
            this.InputReference = new EntityReference<ScalarTimeSeries>();
            this.conversionTable = new Collection<ConversionElement>();
            this.BoundedOutputValue = true;
            this.ConversionType = ConversionType.PiecewiseLinear;
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTableConversionConversionTable")]
        public Collection<ConversionElement> ConversionTable
        {
            get
            {
                return this.conversionTable;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the output value of the conversion is bounded by the first and last element of the table.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTableConversionBoundedOutputValue")]
        public bool BoundedOutputValue { get; set; }

        /// <summary>
        /// Gets or sets the conversion type.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTableConversionConversionType")]
        public ConversionType ConversionType { get; set; }

        /// <summary>
        /// Gets the input time series.
        /// </summary>
        public ScalarTimeSeries InputTimeSeries
        {
            get
            {
                return this.InputReference.Instance;
            }

            set
            {
                this.InputReference.Instance = value;
            }
        }

        /// <inheritdoc/>
        public override TimeSpan? MaxGap { get; set; }

        [DataMember(Name = "Input")]
        [ConfigurationPersistable]
        [EntityReferenceRequired]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTableConversionInputReference")]
        private EntityReference<ScalarTimeSeries> InputReference { get; set; }

        /// <inheritdoc/>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            dependencies.RegisterInputs(this.InputTimeSeries);
            base.OnInitializeDependencies(entities, dependencies);
        }

        /// <summary>
        /// Converts the input sample at the compute time (or, when previous values are extended, the
        /// latest one before it, no older than <see cref="MaxGap"/>) through the conversion table.
        /// The result keeps the input's quality and validity; it is missing when there is no such
        /// input sample or the table gives no output for its value.
        /// </summary>
        /// <param name="inputDataSamples">The prepared input data samples.</param>
        /// <param name="time">The compute time.</param>
        /// <param name="computeContext">The prepared compute context.</param>
        /// <returns>The converted data sample.</returns>
        protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
        {
            var dataSamples = inputDataSamples.GetBefore(this.InputTimeSeries, time);

            // Under the newer rule ignored invalid and missing samples are dropped here; the legacy
            // rule has already dropped them in the input filter.
            if (!this.UseLegacyMissingAndInvalidManagementRule(computeContext))
            {
                dataSamples = this.FilterInvalidOrMissingSamples(dataSamples);
            }

            var inputDataSample = dataSamples.FirstOrDefault();
            if (inputDataSample == null || inputDataSample.IsMissing || inputDataSample.ExceedsMaxGap(time, this.MaxGap))
            {
                return DataSample<double>.CreateMissing(time);
            }

            var outputValue = this.GetOutputValue(inputDataSample.Value);
            if (!outputValue.HasValue)
            {
                return DataSample<double>.CreateMissing(time);
            }

            return DataSample.Create(time, outputValue.Value)
                             .WithQuality(inputDataSample.Quality)
                             .WithValidity(inputDataSample.IsValid);
        }

        /// <summary>
        /// When previous values are extended, the input window reaches back by
        /// <see cref="MaxGap"/>, rounded to seconds, so that the latest earlier sample is at hand.
        /// </summary>
        /// <param name="configuration">The compute method configuration.</param>
        protected override void OnInitialize(IInstantComputeMethodConfiguration configuration)
        {
            base.OnInitialize(configuration);

            if (this.BaseExtendPreviousValue && this.MaxGap.HasValue)
            {
                configuration.SetupInputWindow(this.InputTimeSeries).TakeBefore(this.MaxGap.Value.RoundToSeconds());
            }
        }

        /// <summary>
        /// Serialization skips the constructor, so the table must be created before members are
        /// filled in.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.conversionTable = new Collection<ConversionElement>();
        }

        /// <summary>
        /// Returns null for an empty table. Null is also returned for input outside the table when
        /// not bounded, unless the input equals the last entry.
        /// </summary>
        private double? GetOutputValue(double inputValue)
        {
            var isPiecewiseLinear = this.ConversionType == ConversionType.PiecewiseLinear;
            double? output = null;
            ConversionElement previousElement = null;

            // The table is sorted on each call, so stored entries need not be in order.
            foreach (var currentElement in this.ConversionTable.OrderBy(item => item.InputValue))
            {
                // Advances until currentElement is the first entry at or above the input.
                if (previousElement == null || inputValue > currentElement.InputValue)
                {
                    previousElement = currentElement;
                    continue;
                }

                // Catches input below the first entry. The loop then keeps moving previousElement,
                // so an unbounded low input ends up clamped or null at the last entry.
                if (inputValue < previousElement.InputValue || inputValue > currentElement.InputValue)
                {
                    continue;
                }

                if (isPiecewiseLinear)
                {
                    // Example: entries (0,10) and (10,30) give slope 2, so input 4 gives 18. Two
                    // equal input values would divide by zero.
                    var slope = (currentElement.OutputValue - previousElement.OutputValue) / (currentElement.InputValue - previousElement.InputValue);
                    output = previousElement.OutputValue + ((inputValue - previousElement.InputValue) * slope);
                }
                else
                {
                    // Stepwise mode holds the lower entry's output until the input reaches the
                    // next entry exactly.
                    if (currentElement.IsEqualInputValue(inputValue))
                    {
                        output = currentElement.OutputValue;
                    }
                    else
                    {
                        output = previousElement.OutputValue;
                    }
                }

                break;
            }

            // Input above the last entry, or a one-entry table, ends here. The last output is used
            // when the input equals it or when output is bounded.
            if (output == null && previousElement != null)
            {
                if (previousElement.IsEqualInputValue(inputValue) || this.BoundedOutputValue)
                {
                    output = previousElement.OutputValue;
                }
            }

            return output;
        }
    }

    #endregion
}
