/*
 * Validates a scalar sample against a list of fault indicators, each naming another series and a
 * trigger value. For each indicator, the first sample that GetBefore returns for that series at
 * the sample's time is compared exactly with the indicator's value. An Invalid indicator fails the
 * sample when the values match, and any other indicator fails it when they differ. Inputs that are
 * absent or missing are skipped, and the sample is valid when no indicator fails.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries
{
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarFaultValidator")]
    public class ScalarFaultValidator : ValidatorBase<double>
    {
        public ScalarFaultValidator()
        {
            this.faultIndicators = new Collection<FaultIndicator>();
        }

        /// <summary>
        /// The property is get-only; callers configure indicators by adding to the returned
        /// collection.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "FaultIndicator")]
        public Collection<FaultIndicator> FaultIndicators => faultIndicators;

        public override bool Validate(TimeSeriesInputsDataSamples inputs,
            DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            System.DateTime endTime = dataSampleValidation.DataSample.Time;
            InstantTimeSeriesQuery _ = new InstantTimeSeriesQuery(endTime);

            foreach (FaultIndicator indicator in FaultIndicators)
            {
                DataSample<double> inputDataSample =
                    inputs.GetBefore(indicator.TimeSeries, endTime).FirstOrDefault();
                if (inputDataSample != null && !inputDataSample.IsMissing)
                {
                    if (indicator.ValidityResult == ValidityResult.Invalid)
                    {
                        // The comparison uses exact double equality, with no tolerance.
                        if (inputDataSample.Value != indicator.Value)
                        {
                            continue;
                        }
                        return false;
                    }
                    if (inputDataSample.Value != indicator.Value)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities,
            ITimeSeriesObjectDependencies dependencies)
        {
            // Every indicator's series becomes an input, so the series can be read in Validate.
            dependencies.RegisterInputs(FaultIndicators.Select(indicator => indicator.TimeSeries));
            base.OnInitializeDependencies(entities, dependencies);
        }

        /// <summary>
        /// Data contract deserialization runs no constructor, so this hook creates the collection
        /// before the stored indicators are read into it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.faultIndicators = new Collection<FaultIndicator>();
        }

        [DataMember(Name = "FaultIndicators")]
        private Collection<FaultIndicator> faultIndicators;
    }
}
