/*
 * Rx operators that shape change streams into triggers, each timed on the given scheduler, plus
 * the shared delay check.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive.Concurrency;

public static class ObservableOperatorExtensions
{
   public static IObservable<T> Debounce<T>(this IObservable<T> source, TimeSpan interval, IScheduler scheduler)
   {
      return source.Throttle(interval, scheduler);
   }

   public static IObservable<T> Pace<T>(this IObservable<T> source, TimeSpan interval, IScheduler scheduler)
   {
      // Each value becomes a stream that emits it at once and completes interval later; Concat
      // runs these one after another, so values come at least interval apart and none are dropped.
      return source.Select(p => Observable.Empty<T>(scheduler).DelaySubscription(interval, scheduler).StartWith(scheduler, p)).Concat();
   }

   public static IObservable<T> ThrottleTime<T>(this IObservable<T> source, TimeSpan interval, IScheduler scheduler)
   {
      // State is (emit, window end, value); the MinValue start lets the first item pass, and a
      // later item passes only if strictly after the window end, which then moves to its time plus
      // interval.
      return source.Timestamp(scheduler)
                   .Scan((false, DateTimeOffset.MinValue, default(T)!), (state, item) =>
                                                                            item.Timestamp > state.Item2
                                                                               ? (true, item.Timestamp + interval, item.Value)
                                                                               : (false, state.Item2, item.Value))
                   .Where(t => t.Item1)
                   .Select(t => t.Item3);
   }

   internal static void ThrowIfDelayIsInvalid(this TimeSpan delay)
   {
      if (delay <= TimeSpan.Zero)
      {
         throw new ArgumentOutOfRangeException(nameof(delay), delay, "The delay must be greater than zero");
      }
   }
}
