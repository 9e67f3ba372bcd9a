/*
 * Receives execution progress reports from the scheduler.
 */
namespace FendaVia.Em2s.Execution
{
    public interface ISchedulerReportingExecutionProgress
    {
        void ReportExecutionProgress(SchedulerExecutionProgress executionProgress);
    }
}
