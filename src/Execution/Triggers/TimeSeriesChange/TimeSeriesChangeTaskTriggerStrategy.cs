/*
 * Base for change trigger strategies: narrows the event service's stream to events touching the
 * watched series, then lets a subclass shape it into a trigger stream. That stream is built on the
 * first read of TriggerObservable and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive;
using System.Reactive.Concurrency;

public abstract class TimeSeriesChangeTaskTriggerStrategy
{
   private readonly object       lockTriggerObservable = new object();
   private readonly IScheduler   scheduler;
   private          bool         isInitialized;
   private          IObservable<Unit>? triggerObservable;

   protected TimeSeriesChangeTaskTriggerStrategy(ITimeSeriesChangeEventService timeSeriesChangeEventService, IReadOnlyCollection<TimeSeriesBase> timeSeries, IScheduler scheduler)
   {
      this.scheduler = scheduler;
      // Ids go into a set for constant-time lookups; an empty series list gives a filter that
      // never passes.
      var targetTimeSeries    = CreateTimeSeriesFilteredObservable(timeSeriesChangeEventService, timeSeries.Select(t => t.Id).ToHashSet());
      FilteredTimeSeriesChangeEvents = targetTimeSeries;
   }

   public IObservable<Unit> TriggerObservable
   {
      get
      {
         // Built here, not in the constructor, because derived constructors set fields such as
         // delay only after this base constructor runs; the lock makes concurrent first reads
         // build it once.
         if (!isInitialized)
         {
            lock (lockTriggerObservable)
            {
               if (!isInitialized)
               {
                  triggerObservable  = CreateTriggerObservable(FilteredTimeSeriesChangeEvents, scheduler);
                  isInitialized = true;
               }
            }
         }

         return triggerObservable!;
      }
   }

   protected IObservable<TimeSeriesChangeEvents> FilteredTimeSeriesChangeEvents { get; }

   private static IObservable<TimeSeriesChangeEvents> CreateTimeSeriesFilteredObservable(ITimeSeriesChangeEventService timeSeriesChangeEventService, HashSet<Guid> targetTimeSeriesIds)
   {
      var o = timeSeriesChangeEventService.GetObservable()
                                          .Where(e => e.TimeSeriesIds.Any(id => targetTimeSeriesIds.Contains(id)));

      return o;
   }

   protected abstract IObservable<Unit> CreateTriggerObservable(IObservable<TimeSeriesChangeEvents> source, IScheduler scheduler);
}
