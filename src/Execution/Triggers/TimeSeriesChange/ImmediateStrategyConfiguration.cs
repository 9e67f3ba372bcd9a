/*
 * Persisted settings for the immediate trigger strategy, which reacts to the first change at once.
 * Create resolves the change event service and the scheduler from the context's service provider
 * and builds the strategy with the watched series, Delay and the ignore flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive.Concurrency;

[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.ImmediateStrategyConfiguration))]
public class ImmediateStrategyConfiguration : TimeSeriesChangeStrategyConfiguration
{
   [DataMember]
   [ConfigurationPersistable]
   [Required]
   [PositiveTimeSpan(AllowZero = false)]
   [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Delay))]
   public TimeSpan Delay { get; set; }

   /// <summary>
   /// True drops changes that arrive within Delay of the last trigger; false keeps them and spaces
   /// the triggers at least Delay apart.
   /// </summary>
   [DataMember]
   [ConfigurationPersistable]
   [Required]
   [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.IgnoreChangesDuringDelayPeriod))]
   public bool IgnoreChangesDuringDelayPeriod { get; set; }

   public override TimeSeriesChangeTaskTriggerStrategy Create(TimeSeriesChangeStrategyCreationContext context)
   {
      var eventService   = context.ServiceProvider.GetService<ITimeSeriesChangeEventService>();
      var scheduler      = context.ServiceProvider.GetService<IScheduler>();
      return new ImmediateTimeSeriesChangeTaskTriggerStrategy(eventService, scheduler, context.TimeSeries, Delay, IgnoreChangesDuringDelayPeriod);
   }
}
