/*
 * Runs a computation over the entity store's time series dependency graph and tracks its outcome.
 * Compute freezes the options, builds a disposable computation graph from them, puts a new state
 * object marked Computing into a context, runs the graph with that context, then sets Succeeded or
 * Failed on the same object. A DGML dump of the store and the context is attempted after every
 * run.
 */
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;
using System;
using System.IO;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution.ComputeManager;

internal sealed class ComputeManager : IComputeManager
{
   private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;
   private readonly IExecutionContext        executionContext;
   private readonly ComputeManagerInstrumentation metrics;
   private readonly TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher;
   /// <summary>
   /// Each Compute replaces this with a new object, so a reference taken earlier from State keeps
   /// the previous run's outcome.
   /// </summary>
   private ComputationStateInfo         state;

    public ComputeManager(IExecutionContext executionContext, ComputeManagerInstrumentation metrics, TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
   {
      ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
      ValidationHelper.IsNotNull(metrics, nameof(metrics));

      this.executionContext = executionContext;
      this.metrics          = metrics;

      this.timeSeriesActivitySourcePublisher = timeSeriesActivitySourcePublisher;
      this.timeSeriesDependencyGraph = (ITimeSeriesDependencyGraphInternal)executionContext.EntityStore.TimeSeriesDependencyGraph;

      state = new ComputationStateInfo(ComputationState.NotAvailable);
   }

   #region IComputeManager Members

   public ComputationStateInfo State => state;

   public ComputeResults Compute(ComputeOptionsBase options)
   {
      ValidationHelper.IsNotNull(options, nameof(options));
      options.Freeze();

      using var computationGraph = options.BuildGraph(timeSeriesDependencyGraph,
                                                      metrics,
                                                      timeSeriesActivitySourcePublisher);
      // The context receives this same object, so the State change below is seen both through the
      // context and through State.
      state = new ComputationStateInfo(ComputationState.Computing);
      var context = new ComputeManagerContext(executionContext, options, timeSeriesDependencyGraph, computationGraph, state);
      try
      {
         var results = computationGraph.Compute(context);

         if (results.IsSucceeded)
         {
            state.State = ComputationState.Succeeded;
         }
         else
         {
            state.State = ComputationState.Failed;
         }

         return results;
      }
      finally
      {
         // Runs on success, failure and thrown exceptions alike, and still inside the using scope,
         // so the graph is not yet disposed while the context is dumped.
         DumpComputationGraph(context);
      }
   }

   #endregion

   #region Tools

   private void DumpComputationGraph(ComputeManagerContext context)
   {
      try
      {
         // Nothing is written unless a dump directory is configured; the file name is stamped with
         // the current UTC time.
         if (!string.IsNullOrEmpty(ExecutionSection.Current.ComputeManager.DgmlDumpDirectory))
         {
            var dgmlContent    = DgmlEntityStoreGraph.Build(executionContext.EntityStore);
            var dumpPath       = PathHelper.GetTimestampFileName("ComputeManagerDump.dgml", DateTime.UtcNow);
            dumpPath = Path.Combine(ExecutionSection.Current.ComputeManager.DgmlDumpDirectory, dumpPath);
            dgmlContent.AddComputationContext(context);
            using (var fileWriter = new StreamWriter(dumpPath))
            {
               dgmlContent.Save(fileWriter);
            }

            ExecutionApplicationTrace.Source.TraceVerbose(ComputeManagerResources.TraceDumpComputationGraph, dumpPath);
         }
      }
      catch (Exception ex)
      {
         ExecutionApplicationTrace.Source.TraceException(ex, ComputeManagerResources.TraceDumpComputationGraphFailed);
      }
   }

   #endregion
}
