/*
 * Converts a compute interval time between its input and output sides, in either direction, and
 * returns finite intervals.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    internal interface IComputeIntervalTimeDependency
    {
        FiniteIntervalTime GetInputIntervalTime(ComputeIntervalTime outputIntervalTime);
        FiniteIntervalTime GetOutputIntervalTime(ComputeIntervalTime inputIntervalTime);
    }
}
