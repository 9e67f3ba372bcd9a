/*
 * Task instance statuses: Running (0), Completed, Failed, Canceled and Scheduled.
 */
namespace FendaVia.Em2s.Execution
{
    public enum TaskInstanceStatus
    {
        Running,
        Completed,
        Failed,
        Canceled,
        Scheduled
    }
}
