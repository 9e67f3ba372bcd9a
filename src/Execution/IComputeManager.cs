/*
 * Runs a computation with the given options and exposes the current computation state.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public interface IComputeManager
    {
        ComputationStateInfo State { get; }
        ComputeResults Compute(ComputeOptionsBase options);
    }
}
