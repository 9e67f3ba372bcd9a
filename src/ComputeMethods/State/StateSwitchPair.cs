using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods.State
{
    /// <summary>
    /// Two consecutive samples and the transition between them relative to a given on-state.
    /// </summary>
    public class StateSwitchPair
    {
        public StateSwitchPair(DataSample<double> previousDataSample, DataSample<double> currentDataSample, double onState)
        {
            // With a null sample every property keeps its default: no switch, not missing, not
            // valid, zero duration, and WasPreviouslyInState throws on the null sample.
            if (currentDataSample == null || previousDataSample == null)
            {
                return;
            }

            this.CurrentDataSample = currentDataSample;
            this.PreviousDataSample = previousDataSample;

            // Missing only when both samples are missing; one missing end still yields a duration
            // and switch flags.
            this.IsMissing = previousDataSample.IsMissing && currentDataSample.IsMissing;
            if (this.IsMissing)
            {
                return;
            }

            // Negative if the samples are out of time order.
            this.DurationInHour = (currentDataSample.Time - previousDataSample.Time).TotalHours;

            // A switch on means leaving any other value for the on-state; moving between two
            // non-on values is neither on nor off.
            this.HasSwitchedOn = !previousDataSample.HasValueEqualTo(onState) && currentDataSample.HasValueEqualTo(onState);
            this.HasSwitchedOff = previousDataSample.HasValueEqualTo(onState) && !currentDataSample.HasValueEqualTo(onState);

            // Also stays false for a missing pair, as the constructor returns before this.
            this.IsValid = previousDataSample.IsValid && currentDataSample.IsValid;
        }

        /// <summary>
        /// The sample that represent the edge of the State on the previous state
        /// </summary>
        public DataSample<double> PreviousDataSample { get; }

        /// <summary>
        /// The sample that represent the edge of the State on the current state
        /// </summary>
        public DataSample<double> CurrentDataSample { get; }

        /// <summary>
        /// Duration of the state in h
        /// </summary>
        public double DurationInHour { get; }

        public bool HasSwitchedOff { get; }

        public bool HasSwitchedOn { get; }

        public bool IsMissing { get; }

        public bool IsValid { get; }

        public bool WasPreviouslyInState(double state)
        {
            return PreviousDataSample.HasValueEqualTo(state);
        }
    }
}
