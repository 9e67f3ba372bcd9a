/*
 * Base for persisted trigger strategy settings; each subclass builds its strategy through Create.
 * The creation context bundles the service provider used to resolve services with the time series
 * to watch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries;
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;

[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.TimeSeriesChangeStrategyConfiguration))]
public abstract class TimeSeriesChangeStrategyConfiguration
{
   public abstract TimeSeriesChangeTaskTriggerStrategy Create(TimeSeriesChangeStrategyCreationContext context);
}

public class TimeSeriesChangeStrategyCreationContext
{
   public TimeSeriesChangeStrategyCreationContext(IServiceProvider serviceProvider, IReadOnlyCollection<TimeSeriesBase> timeSeries)
   {
      ServiceProvider = serviceProvider;
      TimeSeries      = timeSeries;
   }

   /// <summary>
   /// The shown subclasses resolve the change event service and the scheduler from it.
   /// </summary>
   public IServiceProvider ServiceProvider { get; }

   public IReadOnlyCollection<TimeSeriesBase> TimeSeries { get; }
}
