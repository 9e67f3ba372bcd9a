/*
 * Carries the mutable details of a configuration version as freely settable properties:
 * description, end date, the last change, auto configuration and validation times, the simulation
 * link, the save flag and the user id. Setters only run the UTC and not-null checks. Unlike
 * ConfigurationVersion's setters, no rule ties the dates to each other or to a start date.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationVersionAdditionalInfo
    {
        string description;
        DateTime? endDate;
        DateTime lastChangesTime;
        DateTime lastAutoConfigurationTime;
        DateTime? lastValidationTime;

        /// <summary>
        /// Initializes an instance of the ConfigurationVersionAdditionalInfo class.
        /// </summary>
        public ConfigurationVersionAdditionalInfo()
        {
            // Assigned through the property so that the not-null check runs. Both non-nullable
            // times start at DateTimeHelper.UtcMinValue, while the nullable ones stay null.
            this.Description = string.Empty;
            this.lastChangesTime = DateTimeHelper.UtcMinValue;
            this.lastAutoConfigurationTime = DateTimeHelper.UtcMinValue;
        }

        public bool IsLinkedToSimulations { get; set; }

        public string Description
        {
            get { return this.description; }
            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.description = value;
            }
        }

        public DateTime? EndDate
        {
            get { return this.endDate; }
            set
            {
                // Only the UTC check runs; nothing tests whether the end date comes after the
                // other times.
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                this.endDate = value;
            }
        }

        public DateTime LastChangesTime
        {
            get { return this.lastChangesTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                this.lastChangesTime = value;
            }
        }

        public DateTime LastAutoConfigurationTime
        {
            get { return this.lastAutoConfigurationTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                this.lastAutoConfigurationTime = value;
            }
        }

        public DateTime? LastValidationTime
        {
            get { return this.lastValidationTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                this.lastValidationTime = value;
            }
        }

        public bool SaveAllEntitiesRequired { get; set; }
        public string UserId { get; set; }
    }
}
