/*
 * Empty, sealed options type with no state and only a parameterless constructor.
 */
namespace FendaVia.Em2s.Execution
{
    public sealed class SchedulerStartupOptions
    {
        public SchedulerStartupOptions()
        {
        }
    }
}
