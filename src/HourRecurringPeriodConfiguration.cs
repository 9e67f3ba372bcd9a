using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger hourly tasks.
/// An hourly task is performed in a specificed minute every hourly hours
/// </summary>
[DataContract(Name = "HourRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.HourRecurringPeriodConfiguration))]
public sealed class HourRecurringPeriodConfiguration : RecurringPeriodConfiguration,
                                                       IContextualValidatableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HourRecurringPeriodConfiguration"/> class.
    /// </summary>
    public HourRecurringPeriodConfiguration()
    {
        // Defaults to Each1 so a newly created configuration is valid with a zero Offset.
        this.Value = HourRecurringPeriodValue.Each1;
    }

    /// <summary>
    /// Gets or sets the number of minute within the specified hour that the should run.
    /// </summary>
    /// <value>The number of minute within the specified hour that the should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Offset))]
    public TimeSpan Offset { get; set; }

    /// <summary>
    /// Gets or sets the hours after the task should run.
    /// </summary>
    /// <value>The hours after the task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Value))]
    public HourRecurringPeriodValue Value { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // Offset is only range-checked by Validate, so Build relies on validation having run
        // first.
        return new HourRecurringPeriod(this.Value, this.Offset);
    }

    /// <summary>
    /// Validates the current object.
    /// </summary>
    /// <param name="context">The validation context.</param>
    public void Validate(IObjectValidationContext context)
    {
        // Offset must lie in the interval from zero up to, but not including, Value hours; for
        // example, with Value cast to 3 the largest allowed offset is just under 3:00:00.
        if (this.Offset < TimeSpan.Zero || this.Offset >= TimeSpan.FromHours((int)this.Value))
        {
            ((IValidationContext)context).AddPropertyError(() => this.Offset, CoreUIResources.DependentRange,
                                                           context.ModelMetadata.GetDisplayName<HourRecurringPeriodConfiguration>(s => s.Offset),
                                                           context.ModelMetadata.GetDisplayName<HourRecurringPeriodConfiguration>(s => s.Value));
        }
    }
}
