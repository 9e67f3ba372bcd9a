namespace FendaVia.Em2s.Execution
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.Contracts;

	/// <summary>Represents context for <see cref="IExecutionApplicationModule"/> and <see cref="IExecutionApplicationService"/> before simulation process will brought into a started state.</summary>
	internal sealed class ExecutionApplicationStartingContext : IExecutionApplicationModuleStartingContext, IExecutionApplicationServiceStartingContext
	{
		private readonly IExecutionApplication application;
		private readonly IEntityStore entityStore;
		private readonly ITimeService timeService;
		private readonly Simulation simulation;
		/// <summary>
		/// Tasks collect here while modules and services run Starting; the owner reads them back
		/// through ScheduledTasks.
		/// </summary>
		private readonly List<ScheduledTaskDefinition> scheduledTasks;
		private readonly ReadOnlyCollection<ScheduledTaskDefinition> scheduledTasksCollection;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationStartingContext"/> class with specified application and simulation.</summary>
		/// <param name="application">    An <see cref="IExecutionApplication"/> object that represents execution application. This argument cannot be <see langword="null"/>.</param>
		/// <param name="simulation">     A <see cref="Simulation"/> object that represents simulation. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationStartingContext(IExecutionApplication application, Simulation simulation)
		{
			ValidationHelper.IsNotNull(application, "application");
			ValidationHelper.IsNotNull(simulation, "simulation");

			this.application = application;
			this.simulation = simulation;
			this.scheduledTasks = new List<ScheduledTaskDefinition>();
			// The wrapper lets the scheduler read the tasks without being able to add to the list.
			this.scheduledTasksCollection = new ReadOnlyCollection<ScheduledTaskDefinition>(this.scheduledTasks);
			this.entityStore = application.GetService<IEntityStore>();
			this.timeService = application.GetService<ITimeService>();
		}

		/// <inheritdoc />
		public IExecutionApplication Application
		{
			get
			{
				return this.application;
			}
		}

		/// <inheritdoc />
		public IEntityStore EntityStore
		{
			get
			{
				return this.entityStore;
			}
		}

		/// <inheritdoc />
		public Simulation Simulation
		{
			get
			{
				return this.simulation;
			}
		}

		/// <summary>Gets a list of registered scheduled tasks.</summary>
		/// <value>
		/// A <see cref="ReadOnlyCollection{ScheduledTaskDefinition}"/> object that represents a list of registered scheduled tasks.
		/// </value>
		public ReadOnlyCollection<ScheduledTaskDefinition> ScheduledTasks
		{
			get
			{
				return this.scheduledTasksCollection;
			}
		}

		/// <inheritdoc />
		public ITimeService TimeService
		{
			get
			{
				return this.timeService;
			}
		}

		/// <inheritdoc />
		public object TryGetService(Type serviceType)
		{
			return this.application.TryGetService(serviceType);
		}

		/// <summary>Registers a background task.</summary>
		/// <param name="name">           A name object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="workflow">       A workflow object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="options">        A scheduler options. This argument cannot be <see langword="null"/>.</param>
		public void RegisterTask(LocalizableString name, ITaskWorkflow workflow, ScheduledTaskOptions options)
		{
			ValidationHelper.IsNotNull(name, "name");
			ValidationHelper.IsNotNull(workflow, "workflow");
			ValidationHelper.IsNotNull(options, "options");
			// At least one trigger is required; a task with no trigger would never run.
			ContractReboot.Requires<ArgumentException>(options.Triggers.Count > 0, null);

			// Taskt options have to be frozen
			options.Freeze();

			// Creates a scheduled task
			ScheduledTaskDefinition task = new ScheduledTaskDefinition(name, workflow, options);

			// Adds a scheduled task to a local list of scheduled tasks
			this.scheduledTasks.Add(task);
		}

		/// <summary>Registers a background task.</summary>
		/// <param name="name">           A name object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="workflowFactory">A workflow factory. This argument cannot be <see langword="null"/>.</param>
		/// <param name="options">        A task scheduler options. This argument cannot be <see langword="null"/>.</param>
		public void RegisterTask(LocalizableString name, ITaskWorkflowFactory workflowFactory, ScheduledTaskOptions options)
		{
			// Same rules as the workflow overload; the factory form lets each run get its own
			// workflow instance.
			ValidationHelper.IsNotNull(name, "name");
			ValidationHelper.IsNotNull(workflowFactory, "workflowFactory");
			ValidationHelper.IsNotNull(options, "options");
			ContractReboot.Requires<ArgumentException>(options.Triggers.Count > 0, null);

			// Taskt options have to be frozen
			options.Freeze();

			// Creates a scheduled task
			ScheduledTaskDefinition task = new ScheduledTaskDefinition(name, workflowFactory, options);

			// Adds a scheduled task to a local list of scheduled tasks
			this.scheduledTasks.Add(task);
		}

		/// <inheritdoc />
		void IExecutionApplicationServiceStartingContext.RegisterTask(LocalizableString name, ITaskWorkflow workflow, ScheduledTaskOptions options)
		{
			ValidationHelper.IsNotNull(name, "name");
			ValidationHelper.IsNotNull(workflow, "workflow");
			ValidationHelper.IsNotNull(options, "options");
			// The checks repeat those of the public overload, which runs them again; both paths
			// add to the same list.
			ContractReboot.Requires<ArgumentException>(options.Triggers.Count > 0, null);

			// Registers a task
			this.RegisterTask(name, workflow, options);
		}
	}
}
