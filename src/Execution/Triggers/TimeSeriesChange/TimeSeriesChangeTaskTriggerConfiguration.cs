/*
 * Holds the settings for a trigger that watches a set of scalar time series: the strategy to apply
 * and the series to monitor. Create turns these into a TimeSeriesChangeTaskTrigger, and Validate
 * reports an empty series list. The public TimeSeries property is a view over the private
 * TimeSeriesCollection, which is the member carrying the serialization and persistence attributes.
 */
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Entities;
    using FendaVia.Em2s.Execution.Triggers;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>
    /// Configuration of a task trigger <see cref="TimeSeriesChangeTaskTrigger"/>.
    /// </summary>
    [LocalizableDisplayName(typeof(EntitiesUIResources), "TimeSeriesChangeTaskTriggerConfiguration")]
    [DataContract(Namespace = EntitiesSerializationSettings.DefaultNamespace)]
    public sealed class TimeSeriesChangeTaskTriggerConfiguration : TaskTriggerConfigurationBase, IContextualValidatableObject
    {
        public TimeSeriesChangeTaskTriggerConfiguration()
        {
            // Gives a newly constructed instance an empty collection, so TimeSeries can be read
            // and filled without a null check.
            this.TimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
        }

        /// <summary>
        /// List of time series that strategy must monitor for changes.
        /// </summary>
        public Collection<ScalarTimeSeries> TimeSeries => this.TimeSeriesCollection.Collection;

        /// <summary>
        /// Time series change strategy to apply.
        /// </summary>
        [DataMember(Name = "Strategy")]
        [LocalizableDisplayName(typeof(EntitiesUIResources), "Strategy")]
        [ConfigurationPersistable]
        [Required]
        public TimeSeriesChangeStrategyConfiguration Strategy { get; set; }

        /// <summary>
        /// Serialized and persisted under the name "TimeSeries"; callers edit its contents through
        /// the public TimeSeries property, which exposes its inner Collection.
        /// </summary>
        [DataMember(Name = "TimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesUIResources), "TimeSeries")]
        [ConfigurationPersistable]
        [Required]
        private EntityCollection<ScalarTimeSeries> TimeSeriesCollection { get; set; }

        /// <inheritdoc/>
        public override TaskTrigger Create() => new TimeSeriesChangeTaskTrigger(this.Strategy, this.TimeSeries);

        /// <inheritdoc/>
        public void Validate(IObjectValidationContext context)
        {
            // Required on TimeSeriesCollection only rejects null, and an empty collection passes
            // it, so emptiness is checked here.
            if (this.TimeSeries.Count == 0)
            {
                // The error is attached to the public TimeSeries property rather than to the
                // private collection.
                context.AddPropertyError(() => this.TimeSeries, EntitiesUIResources.TimeSeriesErrorIsEmpty);
            }
        }
    }
}
