namespace FendaVia.Em2s.Execution
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>A manager that allows to operate on application modules.</summary>
	internal sealed class ExecutionApplicationModuleManager : IExecutionApplicationModuleManager, IDisposable
	{
		private readonly IList<IExecutionApplicationModule> modules;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationModuleManager"/> class.</summary>
		/// <param name="application">    An application object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="log">            A log object. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationModuleManager(IExecutionApplication application, ExecutionApplicationLog log)
		{
			ValidationHelper.IsNotNull(application, "application");
			ValidationHelper.IsNotNull(log, "log");

			this.modules = new List<IExecutionApplicationModule>();

			// Modules are created in registration order, and every lifecycle call below runs them
			// in that same order.
			foreach (ApplicationModuleInfo moduleInfo in application.Modules)
			{
				// A registered instance is used as is; otherwise the type needs a public
				// parameterless constructor or creation throws.
				object instance = moduleInfo.Instance ?? Activator.CreateInstance(moduleInfo.Type);

				// The registration methods allowed only types and instances implementing the
				// module interface, so this cast holds.
				this.modules.Add((IExecutionApplicationModule)instance);

				log.TraceSource.TraceVerbose(ExecutionResources.ModuleRegistered, moduleInfo.Name);
			}
		}

		/// <summary>Initializes or reinitializes an execution application module.</summary>
		/// <param name="configuration">  A configuration object. This argument cannot be <see langword="null"/>.</param>
		public void Initialize(ExecutionApplicationConfiguration configuration)
		{
			ValidationHelper.IsNotNull(configuration, "configuration");

			// One shared context is given to all modules, so registrations made by an earlier
			// module are visible to later ones.
			EntityApplicationModuleInitializationContext initializationContext = new EntityApplicationModuleInitializationContext(configuration);

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Initialize(initializationContext);
			}
		}

		/// <summary>Setup an application module when the execution application is going to be installed or updated.</summary>
		/// <param name="configuration">  A configuration object. This argument cannot be <see langword="null"/>.</param>
		public void Setup(ExecutionApplicationConfiguration configuration)
		{
			ValidationHelper.IsNotNull(configuration, "configuration");

			// All modules write into the same setup object, which forwards to the one
			// configuration.
			ExecutionApplicationModuleSetup moduleSetup = new ExecutionApplicationModuleSetup(configuration);

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Setup(moduleSetup);
			}
		}

		/// <summary>Invoked after configuration sets have been loaded into memory for current simulation.</summary>
		/// <param name="context">        A context object. This argument cannot be <see langword="null"/>.</param>
		public void Loading(IExecutionApplicationModuleLoadingContext context)
		{
			ValidationHelper.IsNotNull(context, "context");

			foreach (IExecutionApplicationModule module in this.modules)
			{
				// An exception from a module stops the loop; modules after it are not called for
				// this stage.
				module.Loading(context);
			}
		}

		/// <summary>Invoked after configuration sets have been loaded into memory for current simulation.</summary>
		/// <param name="context">        A context object. This argument cannot be <see langword="null"/>.</param>
		public void Loaded(IExecutionApplicationModuleLoadedContext context)
		{
			ValidationHelper.IsNotNull(context, "context");

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Loaded(context);
			}
		}

		/// <summary>Invoked after simulation configuration sets have been loaded into memory and before simulation process will brought into a started state.</summary>
		/// <param name="context">        A context object. This argument cannot be <see langword="null"/>.</param>
		public void Starting(IExecutionApplicationModuleStartingContext context)
		{
			ValidationHelper.IsNotNull(context, "context");

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Starting(context);
			}
		}

		/// <summary>Invoked when the simulation process is going to be brought into a stopping state.</summary>
		/// <param name="context">        A context object. This argument cannot be <see langword="null"/>.</param>
		public void Closing(IExecutionApplicationModuleClosingContext context)
		{
			ValidationHelper.IsNotNull(context, "context");

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Closing(context);
			}
		}

		/// <summary>Invoked after simulation process has been brought into a started state.</summary>
		/// <param name="context">        A context object. This argument cannot be <see langword="null"/>.</param>
		public void Started(IExecutionApplicationModuleStartedContext context)
		{
			ValidationHelper.IsNotNull(context, "context");

			foreach (IExecutionApplicationModule module in this.modules)
			{
				module.Started(context);
			}
		}

		/// <summary>Performs application-defined operations associated with freeing, releasing or resetting module resources.</summary>
		public void Dispose()
		{
			// Only modules implementing IDisposable are disposed; a registered instance is
			// disposed too, even though it was created outside.
			foreach (IExecutionApplicationModule module in this.modules)
			{
				IDisposable disposable = module as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
	}
}
