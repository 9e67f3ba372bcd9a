using System.Diagnostics;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a scheduled task trigger which allows to periodically execute the related task according to a recurring period. This type cannot be inherited.
/// </summary>
public sealed class ScheduledTaskTrigger : TaskTrigger
{
	RecurringPeriod period;
	bool isFrozen;
	Task? schedulerTask;
	CancellationTokenSource? cancellationTokenSource;
	ExecutionApplicationLog? log;

	/// <summary>
	/// Initializes a new instance of the ScheduledTaskTrigger class with the specified recurring period.
	/// </summary>
	/// <param name="period">The recurring period to use to schedule the task execution.</param>
	public ScheduledTaskTrigger(RecurringPeriod period)
	{
		ValidationHelper.IsNotNull(period, nameof(period));

		this.period = period;
	}

	/// <summary>
	/// Gets the recurring period to use to schedule the task execution.
	/// </summary>
	/// <value>The recurring period to use to schedule the task execution.</value>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="value"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).
    /// </exception>
	public RecurringPeriod Period
	{
		get { return period; }
		set { ValidationHelper.IsNotNull(value, nameof(value)); CanBeEditable(); period = value; }
	}

	/// <summary>
	/// Starts the trigger and allows the scheduling of the associated task.
	/// </summary>
	/// <param name="context">The context of the trigger.</param>
	protected override void OnStart(ITaskTriggerContext context)
	{
		isFrozen = true;

		log = context.GetService<ExecutionApplicationLog>();
		
		cancellationTokenSource = new CancellationTokenSource();
		schedulerTask = Schedule(context, cancellationTokenSource.Token);
	}

	/// <summary>
	/// Stops the trigger.
	/// </summary>
	protected override void OnStop()
	{
        // Cancels the loop and waits for it; only cancellation errors are swallowed, others
        // rethrow after cleanup.
        cancellationTokenSource!.Cancel();
        try
        {
            schedulerTask!.Wait();
        }
        catch (AggregateException exception)
        {
            exception.Handle(e => e is TaskCanceledException);
        }
        finally
        {
            cancellationTokenSource!.Dispose();
            cancellationTokenSource = null;

            schedulerTask!.Dispose();
            schedulerTask = null;

            // Unfreezing lets the period be edited again until the next start.
            isFrozen = false;
		}

		base.OnStop();
	}

	/// <summary>
	/// Computes the next time, waits until then, then queues the task passing the following run
	/// time, e.g. a 10:00 run queued with 11:00 for an hourly period.
	/// </summary>
	async Task Schedule(ITaskTriggerContext context, CancellationToken cancellationToken)
	{
        try
        {
            ITimeService timeService = context.GetService<ITimeService>() ?? new TimeService();
            
            while (!cancellationToken.IsCancellationRequested)
            {
                // Time and zone are read each cycle, so changes in the time service apply on the
                // next wait.
                DateTime currentTime = GetCurrentTime(timeService);
                TimeZoneInfo timeZone = GetTimeZone(timeService);
                
                DateTime currentExecutionTime = Period.GetNext(currentTime, timeZone);
                await timeService.DelayUntilAsync(currentExecutionTime, cancellationToken).ConfigureAwait(false);
                
                context.QueueTask(Period.GetNext(currentExecutionTime, timeZone));
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other error ends the loop for good; it is logged as critical and the trigger
            // stops firing.
            log!.TraceSource.TraceException(TraceEventType.Critical, ex, SchedulerResources.ScheduleLoopFailed.FormatCurrentCulture(context.Task.Name));
        }
    }

    TimeZoneInfo GetTimeZone(ITimeService? timeService)
    {
        // Falls back to the machine's zone when no time service is registered.
        return timeService?.TimeZone ?? TimeZoneInfo.Local;
    }
    
    DateTime GetCurrentTime(ITimeService? timeService)
    {
        return timeService?.GetCurrentUtcTime() ?? DateTime.UtcNow;
    }

    void CanBeEditable()
    {
        if (isFrozen)
        {
            throw new InvalidOperationException(SchedulerResources.UnableChangeFrozenScheduledTaskTrigger);
        }
    }
}
