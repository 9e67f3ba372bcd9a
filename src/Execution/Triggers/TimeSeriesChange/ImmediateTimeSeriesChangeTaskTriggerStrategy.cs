/*
 * Immediate strategy: the first change triggers at once, and later changes are either dropped or
 * spaced out depending on the flag.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive;
using System.Reactive.Concurrency;

internal class ImmediateTimeSeriesChangeTaskTriggerStrategy : TimeSeriesChangeTaskTriggerStrategy
{
   private readonly TimeSpan delay;
   private readonly bool     ignoreChangeDuringDelayPeriod;

   public ImmediateTimeSeriesChangeTaskTriggerStrategy(ITimeSeriesChangeEventService timeSeriesChangeEventService, IScheduler scheduler, IReadOnlyCollection<TimeSeriesBase> timeSeries, TimeSpan delay, bool ignoreChangeDuringDelayPeriod)
      : base(timeSeriesChangeEventService, timeSeries, scheduler)
   {
      this.delay                         = delay;
      this.ignoreChangeDuringDelayPeriod = ignoreChangeDuringDelayPeriod;
      delay.ThrowIfDelayIsInvalid();
   }

   protected override IObservable<Unit> CreateTriggerObservable(IObservable<TimeSeriesChangeEvents> source, IScheduler scheduler)
   {
      // With a 5 s delay and changes at 0, 3 and 6 s, ThrottleTime triggers at 0 and 6 s, while
      // Pace triggers at 0, 5 and 10 s.
      if (ignoreChangeDuringDelayPeriod)
      {
         return source.ThrottleTime(delay, scheduler).Select(_ => Unit.Default);
      }

      return source.Pace(delay, scheduler).Select(_ => Unit.Default);
   }
}
