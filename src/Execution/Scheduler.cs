using System.Collections.Generic;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents an ordered collection of tasks schedulable on a defined schedule or for a specific date
/// and time. This type cannot be inherited.
/// </summary>
public sealed class Scheduler : IScheduler
{
	/// <summary>
	/// Ended instances are kept this long so they can still be queried.
	/// </summary>
	static readonly TimeSpan delayBeforeRemovingEndedTask = TimeSpan.FromMinutes(1);

	readonly IExecutionContext executionContext;
    readonly IList<ISchedulerReportingExecutionProgress> progress;
	readonly object sync;
	readonly List<TaskDefinition> tasks;
	readonly IDictionary<ITaskInstance, TaskInstanceExecution> instances;
	bool isDisposed;
	
	/// <summary>
	/// The scheduler engine to use. Allows to factorize the underlying technology to trigger the command.
	/// Used since EM2S 5 only for compatibility reasons between old ScheduledCommand and new ScheduledTasks.
	/// </summary>
	[Obsolete("Used internally for compatibility reasons and will remove later")]
	SchedulerEngine? engine;

	/// <summary>
	/// Text describing the scheduler activity.
	/// </summary>
	string currentActivity;
	
	/// <summary>
	/// Source of instance ids; restarts after reaching near Int32.MaxValue.
	/// </summary>
	int taskAutoIncrementIndex;

	/// <summary>
	/// Initializes a new instance of the Scheduler class.
	/// </summary>
	/// <param name="executionContext">The execution context of the scheduler.</param>
	internal Scheduler(IExecutionContext executionContext, SchedulerEngine engine, ISchedulerReportingExecutionProgress? progress, ScheduledTasksConfiguration configuration)
	{
		ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
		ValidationHelper.IsNotNull(engine, nameof(engine));
		ValidationHelper.IsNotNull(configuration, nameof(configuration));

		// An engine can serve only one scheduler, since it keeps a back reference to it.
		if (engine.Scheduler is not null)
		{
			throw new ArgumentException(ExecutionResources.SchedulerEngineAlreadyUseByOtherScheduler, nameof(engine));
		}

		this.executionContext = executionContext;
		this.engine = engine;
		this.engine.Scheduler = this;

		sync = new object();
		this.progress = new List<ISchedulerReportingExecutionProgress>();
		instances = new Dictionary<ITaskInstance, TaskInstanceExecution>();
		currentActivity = string.Empty;
		
		tasks = new List<TaskDefinition>();
        // Runs last, after every collection it uses has been created.
        ScheduleTasks(progress, configuration);
	}
	
	public bool IsIdle
	{
		get
		{
			CheckObjectState();

			lock (sync)
			{
				// Idle only when no definition has any instance, including ended ones still
				// waiting for removal.
				return tasks.All(task => task.Instances.Count == 0);
			}
		}
	}

	/// <summary>
	/// Gets text describing the scheduler activity.
	/// </summary>
	/// <value>The scheduler activity.</value>
	public string CurrentActivity
	{
		get
		{
			CheckObjectState();
			return currentActivity;
		}
	}

	/// <summary>
	/// Gets the execution context of the scheduler.
	/// </summary>
	/// <value>The execution context of the scheduler.</value>
	public IExecutionContext ExecutionContext
	{
		get
		{
			CheckObjectState();
			return executionContext;
		}
	}

	/// <summary>
	/// Start the scheduler.
	/// </summary>
	public void Start(SchedulerStartupOptions options)
	{
		CheckObjectState();
		
        // The engine starts before startup runs are queued, so those runs see a started engine.
        engine!.Start(options);

        // Check if we need to queue some tasks immediately after the startup
        foreach (TaskDefinition task in tasks)
        {
            // Only scheduled options carry the startup switch; manual and runnable tasks are
            // skipped.
            if (task.Options as ScheduledTaskOptions is { RunImmediatelyAfterStartup: true })
            {
                QueueTask(task);
            }
        }
	}

	/// <summary>
	/// Stops the scheduler and cancel all the active task instances.
	/// </summary>
	public void Stop()
	{
		CheckObjectState();
        // Stopping the engine first prevents new triggers while instances are being canceled.
        engine!.Stop();
		ITaskInstance[] instances;
		
		lock (sync)
		{
			// A snapshot is taken under the lock so that canceling and waiting happen outside it,
			// letting instances end and take the lock themselves.
			instances = tasks.SelectMany(task => task.Instances).ToArray();
		}

		// Cancels all before waiting on any, so instances shut down in parallel.
		foreach (var instance in instances)
		{
			instance.Cancel();
		}

		foreach (var instance in instances)
		{
			instance.Wait(TimeSpan.MaxValue, true);
		}
	}

	/// <summary>
	/// Retrieves the task definitions from the scheduler which match the specified criteria.
	/// </summary>
	/// <param name="criteria">The criteria used to retrieve the task definitions.</param>
	/// <returns>The task definitions which matched the specified criteria.</returns>
	public IReadOnlyList<TaskDefinition> FindTasks(TaskCriteria criteria)
	{
		ValidationHelper.IsNotNull(criteria, nameof(criteria));
		CheckObjectState();

		lock (sync)
		{
			// The criteria are checked but not applied; every definition is returned as a copy.
			return tasks.ToArray();
		}
	}

	/// <summary>
	/// Queues a new task on the scheduler based on the specified task definition.
	/// </summary>
	/// <param name="name">The task name.</param>
	/// <param name="workflow">The task workflow.</param>
	/// <param name="options">The task options.</param>
	/// <exception cref="ArgumentNullException">
	/// <paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic). -or- <paramref name="workflow"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic). -or- <paramref name="options"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).
	/// </exception>
	/// <exception cref="InvalidOperationException">This instance has been disposed.</exception>
	public ITaskInstance Run(LocalizableString name, ITaskWorkflow workflow, ManualTaskOptions options)
	{
		ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(workflow, nameof(workflow));
		ValidationHelper.IsNotNull(options, nameof(options));
        CheckObjectState();
		// Freezing before the definition is built prevents changes to the options after the run is
		// queued.
		options.Freeze();
		
        var definition = new TaskDefinition(this, name, workflow, options, Array.Empty<TaskTrigger>(), options.UniqueId);
		
		return QueueTask(definition);
	}

	/// <summary>
	/// Waits for a task instance completion.
	/// </summary>
	/// <param name="id">The task instance identifier.</param>
	/// <param name="timeout">A time period to wait for the completion of the task.</param>
	/// <returns>An ITaskInstance object or null when the task instance is not found.</returns>
	public ITaskInstance Wait(int id, TimeSpan timeout)
	{
		ValidationHelper.IsValidId(id, nameof(id));
		ValidationHelper.IsGreaterThan(timeout, TimeSpan.Zero, nameof(timeout));
		CheckObjectState();

		ITaskInstance? instance;

		lock (sync)
		{
			// Throws if two live instances share an id, which can happen after the counter
			// restarts.
			instance = tasks.SelectMany(task => task.Instances).SingleOrDefault(t => t.Id == id);
		}

		// Returns null when the instance is not found or has already been removed after ending.
		if (instance is null)
		{
			return null;
		}

		instance.Wait(timeout);
		return instance;
	}

	/// <summary>
	/// Notifies the scheduler of a task event.
	/// </summary>
	/// <param name="event">The event type.</param>
	/// <exception cref="ArgumentNullException">
	/// <paramref name="event"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).
	/// </exception>
	/// <exception cref="InvalidOperationException">This instance has been disposed.</exception>
	[Obsolete("Do not use IScheduler.NotifyEvent() feature. Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
	public void NotifyEvent(ISchedulerEvent @event)
	{
		ValidationHelper.IsNotNull(@event, nameof(@event));
		CheckObjectState();

		engine!.NotifyEvent(@event);
	}

	#region IScheduler Interface Members

	void IScheduler.NotifyState(Action<ITaskInstance> notifyAction, ITaskInstance instance)
	{
        if (notifyAction is not null)
		{
#pragma warning disable CS4014
            // The callback runs on the thread pool so that a slow or failing handler cannot block
            // the caller; exceptions are only traced.
            Task.Run(() =>
            {
                try
                {
                    notifyAction(instance);
                }
                catch (Exception exception)
                {
                    ExecutionApplicationTrace.Source.TraceException(exception);
                }
            });
#pragma warning restore CS4014
		}
    }
	
	void IScheduler.OnEndTaskInstance(ITaskInstance instance)
	{
		ValidationHelper.IsNotNull(instance, nameof(instance));

		lock (sync)
		{
            // The indexer throws if the instance was never added through AddInstance.
            TaskInstanceExecution instanceExecution = instances[instance];
            instances.Remove(instance);

            // A run requested while this one was busy is started now that it ended.
            if (instanceExecution.QueueNewInstanceWhenFinish)
            {
                QueueTask(instance.Task);
            }

            ((IScheduler)this).NotifyState(instance.Task?.Options?.OnCompletedAction, instance);

            // Not awaited: removal happens after the delay on another thread.
            RemoveInstance(instance);
		}
	}

	/// <summary>
	/// Also called by the constructor; each configured definition is listed and handed to the
	/// engine.
	/// </summary>
	public void ScheduleTasks(ISchedulerReportingExecutionProgress? progress, ScheduledTasksConfiguration configuration)
	{
        if (progress is not null)
        {
            SubscribeExecutionProgress(progress);
        }
		
		foreach (ScheduledTaskDefinition scheduleTaskDefinition in configuration.ScheduledTasks)
		{
			var taskDefinition = scheduleTaskDefinition.WorkflowFactory != null
				? new TaskDefinition(this, scheduleTaskDefinition.Name, scheduleTaskDefinition.WorkflowFactory, executionContext.ServiceProvider, scheduleTaskDefinition.Options, scheduleTaskDefinition.Options.Triggers, scheduleTaskDefinition.Options.UniqueId)
				: new TaskDefinition(this, scheduleTaskDefinition.Name, scheduleTaskDefinition.Workflow, scheduleTaskDefinition.Options, scheduleTaskDefinition.Options.Triggers, scheduleTaskDefinition.Options.UniqueId);
            tasks.Add(taskDefinition);
            engine!.ScheduleTask(taskDefinition);
			ExecutionApplicationTrace.Source.TraceVerbose(SchedulerResources.TaskRegistered, taskDefinition.Name);
		}
	}
	
	void IScheduler.AddInstance(ITaskInstance instance)
	{
		ValidationHelper.IsNotNull(instance, nameof(instance));

		lock (sync)
		{
			// Adding the same instance twice throws.
			instances.Add(instance, new TaskInstanceExecution());
		}
	}
	#endregion

	#region IDisposable Interface Members
	/// <summary>
	/// Cleans-up the resources used by this scheduler.
	/// </summary>
	public void Dispose()
	{
		if (!isDisposed)
		{
			isDisposed = true;

			if (engine is IDisposable disposableEngine)
			{
				disposableEngine.Dispose();
				engine = null;
			}

			// Disposes the task definitions through an extension on the list.
			tasks.Dispose();
		}
	}
	#endregion

    internal void SubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress)
    {
        ValidationHelper.IsNotNull(progress, nameof(progress));
        this.progress.Add(progress);
    }

    internal void UnsubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress)
    {
        ValidationHelper.IsNotNull(progress, nameof(progress));
        this.progress.Remove(progress);
    }

    /// <summary>
    /// Listeners are called in order on the caller's thread; a throwing listener stops the rest.
    /// </summary>
    internal void ReportExecutionProgress(SchedulerExecutionProgress executionProgress)
    {
        ValidationHelper.IsNotNull(executionProgress, nameof(executionProgress));

        currentActivity = executionProgress.Activity;
        progress.ForEach(p => p.ReportExecutionProgress(executionProgress));
    }

    /// <summary>
    /// Returns the running instance instead of a new one when concurrency is off, and marks it to
    /// run again once it ends.
    /// </summary>
    internal ITaskInstance? QueueTask(TaskDefinition definition)
    {
        ValidationHelper.IsNotNull(definition, nameof(definition));

        lock (sync)
        {
            if (!definition.Options.AllowConcurrentExecutionInternal)
            {
                // SingleOrDefault throws if more than one running instance of the definition is
                // found.
                ITaskInstance? instanceInProgress = instances.Keys.Where(
                    i => i.Task == definition).SingleOrDefault(
                    i => i.Status == TaskInstanceStatus.Running);

                // Check if there is any currently running instances of the same task
                if (instanceInProgress is not null)
                {
                    // If so, queue a new instance when the current one will end
                    instances[instanceInProgress].QueueNewInstanceWhenFinish = true;

                    return instanceInProgress;
                }
            }

            // Manual definitions join the list here, since only configured ones are added at
            // construction.
            if (!tasks.Contains(definition))
            {
                // If not, let's add it to the task definitions.
                tasks.Add(definition);
            }

            // Wraps before overflow, so ids stay positive; e.g. after Int32.MaxValue - 1 the next
            // id is 1.
            if (taskAutoIncrementIndex > (Int32.MaxValue - 2))
            {
                // Just in case we overpass the max value...
                taskAutoIncrementIndex = 0;
            }
            taskAutoIncrementIndex++;
            ITaskInstance instance = definition.CreateInstance(ExecutionContext, taskAutoIncrementIndex, DateTime.UtcNow);

            ReportExecutionProgress(new SchedulerExecutionProgress(definition.Name));

            return instance;
        }
    }

	void CheckObjectState()
	{
		if (isDisposed)
		{
			throw new ObjectDisposedException(GetType().FullName);
		}
	}

    /// <summary>
    /// async void: errors after the delay are not seen by any caller.
    /// </summary>
    async void RemoveInstance(ITaskInstance instance)
    {
        // Wait a little time in case we want to query on task execution in manager 
        await Task.Delay(delayBeforeRemovingEndedTask).ConfigureAwait(false);

        lock (sync)
        {
            instance.Task.RemoveInstance(instance);
        }
        
        // Remove manual task when completed
        if (instance.Task.Options is ManualTaskOptions)
        {
            lock (sync)
            {
                tasks.Remove(instance.Task);
                instance.Task.Dispose();
            }
        }
    }

    /// <summary>
    /// Internal (private) class to let the scheduler track if it needs to queue a new instance
    /// after the execution of a currently running task
    /// </summary>
    private sealed class TaskInstanceExecution
    {
        public TaskInstanceExecution()
        {
        }

        public bool QueueNewInstanceWhenFinish { get; set; }

    }
}
