/*
 * Calm strategy: turns the filtered change stream into a trigger that fires once changes have been
 * quiet for the delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive;
using System.Reactive.Concurrency;

internal class CalmTimeSeriesChangeTaskTriggerStrategy : TimeSeriesChangeTaskTriggerStrategy
{
   private readonly TimeSpan delay;

   public CalmTimeSeriesChangeTaskTriggerStrategy(ITimeSeriesChangeEventService timeSeriesChangeEventService, IScheduler scheduler, IReadOnlyCollection<TimeSeriesBase> timeSeries, TimeSpan delay)
      : base(timeSeriesChangeEventService, timeSeries, scheduler)
   {
      this.delay = delay;
      delay.ThrowIfDelayIsInvalid();
   }

   protected override IObservable<Unit> CreateTriggerObservable(IObservable<TimeSeriesChangeEvents> source, IScheduler scheduler)
   {
      // Each change restarts the wait: with a 5 s delay and changes at 0, 2 and 4 s, a single
      // trigger fires at 9 s.
      return source.Debounce(delay, scheduler).Select(_ => Unit.Default);
   }
}
