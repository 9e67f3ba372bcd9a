/*
 * Pairs a scalar time series with a trigger value and the validity outcome that this value
 * implies; ScalarFaultValidator walks a list of these. The series is persisted only through a
 * private EntityReference that is serialized under the name "TimeSeries", while the public
 * TimeSeries property reads and writes that reference's Instance.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "FaultIndicator")]
    public class FaultIndicator
    {
        public FaultIndicator()
        {
            // The reference must exist before anything reads or writes TimeSeries, because both of
            // its accessors dereference it. A new indicator's outcome defaults to Invalid.
            TimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            ValidityResult = ValidityResult.Invalid;
        }

        public FaultIndicator(double value, ScalarTimeSeries timeSeries, ValidityResult validityResult)
        {
            TimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            TimeSeries = timeSeries;
            Value = value;
            ValidityResult = validityResult;
        }
        #region Properties

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "FaultIndicatorValue")]
        public double Value
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "FaultIndicatorValidityResult")]
        public ValidityResult ValidityResult
        {
            get;
            set;
        }

        /// <summary>
        /// This property is not a data member itself; its value is stored and restored only through
        /// TimeSeriesReference.
        /// </summary>
        public ScalarTimeSeries TimeSeries
        {
            get
            {
                return TimeSeriesReference.Instance;
            }
            set
            {
                TimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// The data member name matches the public property, so the stored form shows "TimeSeries"
        /// even though the member holds a reference.
        /// </summary>
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [EntityReferenceRequired]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "FaultIndicatorTimeSeriesReference")]
        private EntityReference<ScalarTimeSeries> TimeSeriesReference
        {
            get;
            set;
        }
        #endregion
    }
}
