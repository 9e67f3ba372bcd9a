using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Represents base class for all TimePeriod implementations.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.example/em2s/1.0.0")]
public abstract class TimePeriodBase
{
    /// <summary>Gets or sets the unit.</summary>
    /// <value>The unit.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimePeriodUnit))]
    public TimePeriodUnit Unit { get; set; }

    /// <summary>Gets or sets the value.</summary>
    /// <value>The value.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimePeriodValue))]
    [Range(1, int.MaxValue)]
    public int Value { get; set; }

    /// <summary>Gets the time span duration.</summary>
    /// <param name="computeDate">The compute date.</param>
    /// <param name="offset">The time span offset.</param>
    /// <param name="negate">if set to <c>true</c> the result will be negated.</param>
    /// <returns>The instance of time span.</returns>
    /// <exception cref="System.Exception">'{this.Unit} not supported.'</exception>
    public TimeSpan GetTimeSpanDuration(DateTime computeDate, TimeSpan offset, bool negate = false)
    {
        // Fixed units scale Value directly; months and years vary in length, so they are worked
        // out from the compute date.
        switch (Unit)
        {
            case TimePeriodUnit.Seconds:
                // Value is limited to 1 through int.MaxValue, so the sign flip cannot overflow.
                return TimeSpan.FromSeconds(Value * (negate ? -1 : 1));

            case TimePeriodUnit.Minutes:
                return TimeSpan.FromMinutes(Value * (negate ? -1 : 1));

            case TimePeriodUnit.Hours:
                return TimeSpan.FromHours(Value * (negate ? -1 : 1));

            case TimePeriodUnit.Days:
                return TimeSpan.FromDays(Value * (negate ? -1 : 1));

            case TimePeriodUnit.Weeks:
                // Weeks are counted as exactly 7 days, with no calendar adjustment.
                return TimeSpan.FromDays(Value * 7 * (negate ? -1 : 1));

            case TimePeriodUnit.Months:
                return this.GetTimeSpanDurationWhenTimePeriodUnitIsMonths(computeDate, offset);

            case TimePeriodUnit.Years:
                return this.GetTimeSpanDurationWhenTimePeriodUnitIsYears(computeDate, offset);

            default:
                {
                    // Only units listed in this switch are handled; any other value throws at
                    // compute time rather than at configuration time.
                    throw new Exception($"{Unit} not supported.");
                }
        }
    }

    #region HideAll

    /// <summary>Get the time span duration when unit is Years.</summary>
    /// <returns>The instance of time span.</returns>
    protected abstract TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsYears(DateTime computeDate, TimeSpan offset);

    /// <summary>Get the time span duration when unit is Months.</summary>
    /// <returns>The instance of time span.</returns>
    protected abstract TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsMonths(DateTime computeDate, TimeSpan offset);

    /// <summary>Initializes a new instance of the <see cref="TimePeriodBase"/> class.</summary>
    protected TimePeriodBase()
    {
        // The default is one hour, so a new instance is valid before it is configured.
        Unit = TimePeriodUnit.Hours;
        Value = 1;
    }

    /// <summary>Initializes a new instance of the <see cref="TimePeriodBase"/> class.</summary>
    /// <param name="value">The value.</param>
    /// <param name="units">The unit.</param>
    protected TimePeriodBase(int value, TimePeriodUnit units)
    {
        // This constructor rejects zero and negative values, which the Range attribute alone only
        // reports during validation.
        ValidationHelper.IsGreaterThan(value, 0);
        ValidationHelper.IsDefined(units, nameof(units));

        Unit = units;
        Value = value;
    }

    #endregion HideAll
}
