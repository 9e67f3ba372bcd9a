/*
 * A user override that forces any mix of quality, validity and value onto samples inside its time
 * window. Each of the three settings is optional, and null means the sample keeps its own. A
 * replacement sample is produced only when at least one set field differs from the incoming
 * sample; otherwise null signals that there is no change.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    [DataContract(Name = "ForcedValuesUserValidatorOf{0}",
        Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ForcedValuesUserValidator")]
    public class ForcedValuesUserValidator<TValue> : UserValidatorBase<TValue>
    {
        public ForcedValuesUserValidator(DateTime startTime, DateTime endTime)
            : base(startTime, endTime)
        {
        }

        [DataMember]
        public DataSampleQuality? Quality
        {
            get;
            set;
        }

        [DataMember]
        public bool? Validity
        {
            get;
            set;
        }


        [DataMember(Name = "ForcedValue")]
        public ForcedValue<TValue> Value
        {
            get;
            set;
        }

        protected override DataSample<TValue> OnValidate(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));
            // Missing samples are never overridden.
            if (dataSample.IsMissing)
            {
                return null;
            }

            // For example, with only Quality set and equal to the sample's quality, nothing
            // changes and null is returned.
            bool isChanged = false;
            if (Quality != null && dataSample.Quality != Quality.Value)
            {
                isChanged = true;
            }

            if (Validity != null && dataSample.IsValid != Validity.Value)
            {
                isChanged = true;
            }

            // object.Equals compares through the value's own Equals, so boxed numbers are compared
            // by value.
            if (Value != null && !Equals(dataSample.Value, Value.Value))
            {
                isChanged = true;
            }

            if (isChanged)
            {
                // Unset settings are copied from the original sample, so only the configured parts
                // differ in the copy.
                return (DataSample<TValue>)dataSample.Create().WithValue(Value != null ? Value.Value : dataSample.Value)
                    .WithQuality(Quality ?? dataSample.Quality).WithValidity(Validity ?? dataSample.IsValid);
            }

            return null;
        }
    }
}
