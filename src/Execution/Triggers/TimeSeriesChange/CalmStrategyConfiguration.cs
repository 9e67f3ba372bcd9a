/*
 * Persisted settings for the calm trigger strategy, which fires only once time series changes have
 * stopped for Delay. Create resolves the change event service and the scheduler from the creation
 * context's service provider and passes them, the watched series and Delay to the strategy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Reactive.Concurrency;
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.CalmStrategyConfiguration))]
public class CalmStrategyConfiguration : TimeSeriesChangeStrategyConfiguration
{
   /// <summary>
   /// Must be strictly positive; the strategy constructor also throws for zero or negative values.
   /// </summary>
   [DataMember]
   [ConfigurationPersistable]
   [Required]
   [PositiveTimeSpan(AllowZero = false)]
   [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Delay))]
   public TimeSpan Delay { get; set; }

   public override TimeSeriesChangeTaskTriggerStrategy Create(TimeSeriesChangeStrategyCreationContext context)
   {
      var eventService   = context.ServiceProvider.GetService<ITimeSeriesChangeEventService>();
      var scheduler      = context.ServiceProvider.GetService<IScheduler>();
      return new CalmTimeSeriesChangeTaskTriggerStrategy(eventService, scheduler, context.TimeSeries, Delay);
   }
}
