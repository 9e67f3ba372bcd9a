using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger minutely tasks.
/// A minutely task is performed in a specificed second every minutely minutes
/// </summary>
[DataContract(Name = "MinuteRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.MinuteRecurringPeriodConfiguration))]
public sealed class MinuteRecurringPeriodConfiguration : RecurringPeriodConfiguration,
                                                         IContextualValidatableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MinuteRecurringPeriodConfiguration"/> class.
    /// </summary>
    public MinuteRecurringPeriodConfiguration()
    {
        // Defaults to Each1 so a newly created configuration passes validation with Offset 0.
        this.Value = MinuteRecurringPeriodValue.Each1;
    }

    /// <summary>
    /// Gets or sets the number of seconds within the specified minute that the should run.
    /// </summary>
    /// <value>The number of seconds within the specified minute that the should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetSeconds))]
    public int Offset { get; set; }

    /// <summary>
    /// Gets or sets the minutes after the task should run.
    /// </summary>
    /// <value>The minutes after the task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Value))]
    public MinuteRecurringPeriodValue Value { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // Offset is an int number of seconds, unlike the TimeSpan offsets of the other periods.
        return new MinuteRecurringPeriod(this.Value, this.Offset);
    }

    /// <summary>
    /// Validates the current object.
    /// </summary>
    /// <param name="context">The validation context.</param>
    public void Validate(IObjectValidationContext context)
    {
        // The upper bound is inclusive: with Value cast to 2, an Offset of 120 seconds is
        // accepted, equal to the full period.
        if (this.Offset < 0 || this.Offset > 60 * (int)this.Value)
        {
            ((IValidationContext)context).AddPropertyError(() => this.Offset, CoreUIResources.DependentRange,
                                                           context.ModelMetadata.GetDisplayName<MinuteRecurringPeriodConfiguration>(s => s.Offset),
                                                           context.ModelMetadata.GetDisplayName<MinuteRecurringPeriodConfiguration>(s => s.Value));
        }
    }
}
