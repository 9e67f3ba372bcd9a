/*
 * Queues its task whenever the configured change strategy fires for the watched time series.
 * OnStart builds the strategy, passing the trigger context as the service provider, then
 * subscribes to its trigger observable and keeps the subscription, which OnStop disposes. Each
 * emission calls QueueTask, while an error or completion is logged and disposes the subscription.
 */
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;

public class TimeSeriesChangeTaskTrigger : TaskTrigger
{
   private readonly TimeSeriesChangeStrategyConfiguration strategyConfiguration;
   private readonly IReadOnlyCollection<TimeSeriesBase>   timeSeries;
   private          IDisposable?                          subscription;

   public TimeSeriesChangeTaskTrigger(TimeSeriesChangeStrategyConfiguration strategyConfiguration, IReadOnlyCollection<TimeSeriesBase> timeSeries)
   {
      this.strategyConfiguration = strategyConfiguration;
      this.timeSeries            = timeSeries;
   }

   protected override void OnStart(ITaskTriggerContext context)
   {
      // Runs before the try, so a failure here, such as an invalid delay, leaves OnStart instead
      // of being logged below.
      var strategy = strategyConfiguration.Create(new TimeSeriesChangeStrategyCreationContext(context, timeSeries));

      var logger   = context.GetService<ILogger<TimeSeriesChangeTaskTrigger>>();

      // Read once here and captured by the callbacks, which run later and use them only for
      // logging.
      var taskName       = context.Task.Name;
      var taskId         = context.Task.UniqueId;
      var taskWorkflowType = context.Task.Workflow.GetType();
      try
      {
         logger.LogDebug("Creating observable subscription to {StrategyName} change trigger for {TimeSeriesList}...", strategy.GetType().Name,
                         timeSeries.Select(t => $"{t.GetFullName()} ({t.Id})"));
         // Each emission queues the task once; the strategy decides how many changes collapse into
         // one emission.
         subscription = strategy.TriggerObservable.Subscribe(_ =>
                                                             {
                                                                logger.LogDebug("Time series change detected, queueing task for {TaskName} ({TaskId}) in {WorkflowType}...", taskName, taskId, taskWorkflowType.Name);
                                                                context.QueueTask();
                                                             }, ex =>
                                                                {
                                                                   logger.LogError(ex, "Exception while processing the time series change task trigger for {TaskName} ({TaskId}) in {WorkflowType}...", taskName, taskId, taskWorkflowType.Name);
                                                                   // After an error no further values arrive, so the
                                                                   // task is not queued again; disposing releases the
                                                                   // upstream subscription.
                                                                   subscription!.Dispose();
                                                                }, () =>
                                                                   {
                                                                      logger.LogDebug("End of scheduling for time series change task trigger for {TaskName} ({TaskId}) in {WorkflowType}...", taskName, taskId, taskWorkflowType.Name);
                                                                      subscription!.Dispose();
                                                                   });
         logger.LogDebug("Subscription to {StrategyName} change trigger on {TimeSeriesList} successfully created for {TaskName} ({TaskId}) in {WorkflowType}...", strategy.GetType().Name, timeSeries.Select(t => $"{t.GetFullName()} ({t.Id})"), taskName, taskId, taskWorkflowType.Name);
      }
      catch (Exception ex)
      {
         logger.LogError(ex, "An internal error has been occurred in the scheduled task trigger of the {TaskName} ({TaskId}) in {WorkflowType} task. See the exception message for more information.", taskName, taskId, taskWorkflowType.Name);
      }
   }

   protected override void OnStop()
   {
      // Null when OnStart never subscribed, hence the conditional call.
      subscription?.Dispose();

      base.OnStop();
   }
}
