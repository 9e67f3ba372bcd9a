using System.Collections.ObjectModel;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a set of options used for task scheduling and tasks instance management.
/// </summary>
public sealed class ScheduledTaskOptions : TaskOptionsBase
{
	readonly Collection<TaskTrigger> triggers;
	bool allowConcurrentExecution;
	bool runImmediatelyAfterStartup;

	/// <summary>
	/// Initializes a new instance of the ScheduledTaskOptions class.
	/// </summary>
	public ScheduledTaskOptions()
	{
		// The default comes from configuration and can be overridden per task before freezing.
		runImmediatelyAfterStartup = ExecutionSection.Current.Scheduler.RunScheduledTasksImmediatelyAfterStartup;

        // Create the collections
		triggers = new TaskTriggerCollection(this);

        UniqueId = Guid.NewGuid();
    }

	/// <summary>
	/// Gets or sets a value indicating whether to allow the concurrent execution of multiple instances. 
	/// </summary>
	/// <value>A value indicating whether to allow the concurrent execution of multiple instances.</value>
	/// <exception cref="System.InvalidOperationException">Unable to change this instance which has been frozen.</exception>
	public bool AllowConcurrentExecution
	{
		get { return allowConcurrentExecution; }
		set { CanBeEditable(); allowConcurrentExecution = value; }
	}
    
    public bool RunImmediatelyAfterStartup {
        get { return runImmediatelyAfterStartup; }
        set { CanBeEditable(); runImmediatelyAfterStartup = value; }
    }

	/// <summary>
	/// Gets a collection of triggers which are responsible for the scheduled execution of the associated task definition.
	/// </summary>
	/// <value>The collection of triggers.</value>
	public Collection<TaskTrigger> Triggers
	{
		get { return triggers; }
	}

    /// <summary>
    /// Gets a value indicating whether to allow the concurrent execution of multiple instances. 
    /// </summary>
    /// <value>A value indicating whether to allow the concurrent execution of multiple instances.</value>
    internal override bool AllowConcurrentExecutionInternal
    {
        get { return AllowConcurrentExecution; }
    }
    
    /// <summary>
    /// Replaces the random identity with a fixed one; returns this for chaining and rejects an
    /// invalid id.
    /// </summary>
    public ScheduledTaskOptions WithUniqueId(Guid uniqueId)
    {
        ValidationHelper.IsValidId(uniqueId, nameof(uniqueId));
        UniqueId = uniqueId;
        return this;
    }

    /// <summary>
    /// Keeps each trigger owned by at most one options object, tracked through the trigger's
    /// Options property.
    /// </summary>
    sealed class TaskTriggerCollection : NonNullItemCollection<TaskTrigger>
    {
        readonly ScheduledTaskOptions options;

        public TaskTriggerCollection(ScheduledTaskOptions options)
        {
            ValidationHelper.IsNotNull(options, nameof(options));

            this.options = options;
        }

		protected override void ClearItems()
		{
			// Triggers are detached before clearing so they can be added to other options later.
			options.CanBeEditable();

			foreach (var item in Items)
			{
				item.Options = null;
			}

			base.ClearItems();
		}

		protected override void InsertItem(int index, TaskTrigger item)
		{
			options.CanBeEditable();

			// A trigger already owned elsewhere, including by these same options, is rejected.
			if (item.Options is not null)
			{
				throw new InvalidOperationException(SchedulerResources.UnableToAddTriggerWhichAlreadyBelongToOtherOptions.FormatCurrentUICulture(nameof(ScheduledTaskOptions)));
			}

			base.InsertItem(index, item);

			// Ownership is set only after the insert succeeds, so a failed insert leaves the
			// trigger free.
			item.Options = options;
		}

		protected override void RemoveItem(int index)
		{
			options.CanBeEditable();
			Items[index].Options = null;

			base.RemoveItem(index);
		}

		/// <summary>
		/// The replaced trigger is not detached here, so it keeps its Options link.
		/// </summary>
		protected override void SetItem(int index, TaskTrigger item)
		{
			options.CanBeEditable();

			if (item.Options is not null)
			{
				throw new InvalidOperationException(SchedulerResources.UnableToAddTriggerWhichAlreadyBelongToOtherOptions.FormatCurrentUICulture(nameof(ScheduledTaskOptions)));
			}

			base.SetItem(index, item);

			item.Options = options;
		}
    }
}
