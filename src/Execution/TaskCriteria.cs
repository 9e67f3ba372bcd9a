/*
 * Empty, sealed criteria type that holds no state and has only a parameterless constructor.
 */
namespace FendaVia.Em2s.Execution
{
    public sealed class TaskCriteria
    {
        public TaskCriteria()
        {
        }
    }
}
