/*
 * Computation states: NotAvailable (the default 0), Computing, Succeeded and Failed.
 */
namespace FendaVia.Em2s.Execution;

public enum ComputationState
{
    NotAvailable,
    Computing,
    Succeeded,
    Failed
}
