using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Represents an alarm of a time series.</summary>
    [DataContract(
        Name = nameof(TimeSeriesAlarmBase), Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract class TimeSeriesAlarmBase
    {
        /// <summary>Gets the time series.</summary>
        public TimeSeriesBase TimeSeries { get; internal set; }

        /// <summary>
        /// Validates the specified data sample against this alarm.
        /// </summary>
        /// <param name="dataSample">Data sample.</param>
        /// <param name="context">Validation workflow context.</param>
        protected internal abstract void Validate(
            DataSample dataSample, ITimeSeriesDataSamplesValidationWorkflowContext context);
    }
}
