using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.DataAnnotations;

#nullable enable

namespace FendaVia.Em2s
{
    /// <summary>
    /// Identifies a number of <see cref="PeriodSpanUnit"/>s.
    /// </summary>
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Period))]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [Obsolete("Use the RecurringPeriodConfiguration object model instead", false)]
    public sealed class PeriodSpan
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodSpan"/> class.
        /// </summary>
        public PeriodSpan()
        {
            // The parameterless constructor gives a one-hour period, which also keeps Value within
            // its Range(1, ...) rule.
            Unit = PeriodSpanUnit.Hours;
            Value = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodSpan"/> class.
        /// </summary>
        /// <param name="value">A value indicating the number of the <paramref name="units"/>.</param>
        /// <param name="units">A <see cref="PeriodSpanUnit"/> value indicating the unit of the period.</param>
        public PeriodSpan(int value, PeriodSpanUnit units)
        {
            // Zero and negative counts are rejected, matching the Range attribute on Value. The
            // setters do not enforce this, so assigned or deserialized values can still fall
            // outside it.
            ValidationHelper.IsGreaterThan(value, 0);
            ValidationHelper.IsDefined(units, nameof(units));

            Unit = units;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the unit of the timespan.
        /// </summary>
        [DataMember]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PeriodSpanUnit))]
        public PeriodSpanUnit Unit { get; set; }

        /// <summary>
        /// Gets or sets the value of the timespan.
        /// </summary>
        [DataMember]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PeriodSpanValue))]
        [Range(1, int.MaxValue)]
        public int Value { get; set; }

        /// <summary>
        /// Gets or sets the offset from zero.
        /// </summary>
        [DataMember]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PeriodSpanOffset))]
        [PositiveTimeSpan(AllowZero = true)]
        public TimeSpan Offset { get; set; }

        /// <summary>
        /// Gets the associated <see cref="TimeSpan"/> value.
        /// </summary>
        public TimeSpan TimeSpan
        {
            // Offset is not applied; this is only Value times the unit. For example, Value 2 with
            // Minutes gives 00:02:00.
            get
            {
                // Any unit other than seconds, minutes or hours, including undefined enum values,
                // is treated as days. For example, Value 3 with such a unit gives 3 days.
                switch (Unit)
                {
                    case PeriodSpanUnit.Seconds:
                        return TimeSpan.FromSeconds(Value);
                    case PeriodSpanUnit.Minutes:
                        return TimeSpan.FromMinutes(Value);
                    case PeriodSpanUnit.Hours:
                        return TimeSpan.FromHours(Value);
                    default:
                        return TimeSpan.FromDays(Value);
                }
            }
        }
    }
}
