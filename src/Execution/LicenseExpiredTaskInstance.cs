/*
 * Represents a task instance that never runs. It is built already Canceled, at zero progress, with
 * a single log entry. The constructor registers it with the scheduler of its task definition.
 * Cancel, Wait and Dispose do nothing.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Execution;

internal sealed class LicenseExpiredTaskInstance : ITaskInstance, IDisposable
{
	readonly IList<TaskInstanceLogEntry> logEntries;
	readonly decimal progress = 0;

	internal LicenseExpiredTaskInstance(IExecutionContext executionContext, TaskDefinition task, int id)
	{
		ValidationHelper.IsNotNull(task, nameof(task));
		ValidationHelper.IsValidId(id, nameof(id));

		ExecutionContext = executionContext;
		Task = task;
		Id = id;
		StartTime = DateTime.UtcNow;
		// Start and end times come from two separate clock reads, so Duration is always set and
		// close to zero, though not always exactly zero.
		EndTime = DateTime.UtcNow;
		Status = TaskInstanceStatus.Canceled;
		logEntries = new List<TaskInstanceLogEntry>
		{
			new TaskInstanceLogEntry("this task instance was canceled due to an expired license")
		};

		// Register the instance with the scheduler of the task definition
		Task.Scheduler.AddInstance(this);

		ExecutionApplicationTrace.Source.TraceVerbose(SchedulerResources.StartingTask, Task.Name);

	}

	public TaskDefinition Task { get; }

	public int Id { get; }

	public DateTime StartTime { get; }

	public DateTime? EndTime { get; }

	public TimeSpan? Duration
	{
		get { return EndTime - StartTime; }
	}

	public decimal ProgressionValue
	{
		get { return progress; }
	}

	public ReadOnlyCollection<TaskInstanceLogEntry> Log
	{
		// Each read returns a new read-only view built from an array copy of the entries.
		get { return logEntries.ToArray().ToReadOnlyCollection(); }
	}

	public TaskInstanceStatus Status { get; }

	public IExecutionContext ExecutionContext { get; }

	public void Dispose()
	{
	}

	public void Cancel()
	{
	}

	public void Wait(TimeSpan timeout, bool ignoreProgressEvent = false)
	{
	}
}
