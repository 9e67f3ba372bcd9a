/*
 * Holds one configuration version: its id, name, description, a validity period from StartDate to
 * an optional EndDate, the id of the version it follows, and the times of the last changes, auto
 * configuration and validation. The public constructor creates an unsaved version with Id 0, and
 * the internal one rebuilds a stored version. Internal setters keep ids increasing along the chain
 * and keep the timestamps inside the period. Only fields marked DataMember belong to the data
 * contract.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    [DataContract(Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
    public sealed class ConfigurationVersion
    {
        [DataMember(Name = "Id")]
        int id;

        [DataMember(Name = "StartDate")]
        DateTime startDate;

        [DataMember(Name = "EndDate")]
        Nullable<DateTime> endDate;

        [DataMember(Name = "Name")]
        string name;

        [DataMember(Name = "Description")]
        string description;

        [DataMember(Name = "PreviousId")]
        Nullable<int> previousId;

        [DataMember(Name = "IsLinkedToSimulations")]
        bool isLinkedToSimulations;

        /// <summary>
        /// Like lastAutoConfigurationTime, SaveAllEntitiesRequired and UserId, this has no
        /// DataMember attribute, so it is left out when the contract is serialized.
        /// </summary>
        DateTime lastChangesTime;

        DateTime lastAutoConfigurationTime;

        [DataMember(Name = "LastValidationTime")]
        Nullable<DateTime> lastValidationTime;

        /// <summary>
        /// Initializes an instance of the ConfigurationVersion class.
        /// </summary>
        public ConfigurationVersion(string name, Nullable<DateTime> startDate = null)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.name = name;

            this.description = string.Empty;

            // A missing start falls back to the current UTC time. Both change timestamps begin at
            // the start, which meets the setters' lower bound.
            this.startDate = startDate ?? DateTime.UtcNow;

            this.lastChangesTime = this.startDate;
            this.lastAutoConfigurationTime = this.startDate;
        }

        /// <summary>
        /// Hydrates the ConfigurationVersion using all the information from
        /// the persistence layer.
        /// </summary>
        internal ConfigurationVersion(int id, string name, DateTime startDate,
            Nullable<DateTime> endDate, Nullable<int> previousId)
        {
            ValidationHelper.IsUtcDateTime(startDate, nameof(startDate));
            ValidationHelper.IsUtcDateTime(endDate, nameof(endDate));
            ValidationHelper.IsValidId(previousId, nameof(previousId));
            // The name must stay shorter than 100 characters, the same limit the Name setter
            // applies.
            ValidationHelper.IsLessThan(name.Length, 100);

            // Ids grow along the chain: with previousId 4, id must be at least 5. Here endDate
            // must be strictly later than startDate, whereas the EndDate setter also accepts
            // equality.
            ContractReboot.Requires<ArgumentOutOfRangeException>(!previousId.HasValue || id > previousId.Value);
            ContractReboot.Requires<ArgumentOutOfRangeException>(!endDate.HasValue || endDate.Value > startDate);

            this.id = id;
            this.name = name;
            this.startDate = startDate;
            this.endDate = endDate;
            this.previousId = previousId;
            this.description = string.Empty;

            this.lastChangesTime = this.startDate;
            this.lastAutoConfigurationTime = this.startDate;
        }

        public int Id
        {
            get { return this.id; }
            internal set
            {
                ValidationHelper.IsValidId(value, nameof(value));
                // This is checked against the stored previousId, so when both are assigned, Id
                // goes first. For example, with previousId 7, assigning 7 or 6 throws.
                if (this.previousId.HasValue && value <= this.previousId.Value)
                {
                    throw new ArgumentOutOfRangeException(ConfigurationResources.ConfigurationVersionIdLowerThanPrevious);
                }

                this.id = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates if the Configuration version is new. In this case
        /// Id will be 0.
        /// </summary>
        public bool IsNew { get { return this.Id <= 0; } }

        public string Name {
            get
            {
                return this.name;
            }
            set
            {
                ValidationHelper.IsNotNullOrWhiteSpace(value, nameof(value));
                ValidationHelper.IsLessThan(value.Length, 100);
                this.name = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.description = value;
            }
        }

        public DateTime StartDate
        {
            get { return this.startDate; }
        }

        public Nullable<DateTime> EndDate
        {
            get { return this.endDate; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || this.StartDate <= value.Value);

                this.endDate = value;
            }
        }

        public bool IsLinkedToSimulations
        {
            get { return this.isLinkedToSimulations; }
            internal set { this.isLinkedToSimulations = value; }
        }

        /// <summary>
        /// A version counts as closed as soon as an end date is set. Setting EndDate back to null
        /// reopens it.
        /// </summary>
        public bool IsClosed { get { return this.endDate.HasValue; } }

        public DateTime LastChangesTime
        {
            get { return this.lastChangesTime; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                // The value must fall in the half-open period [StartDate, EndDate). With StartDate
                // T and EndDate T+5h, T+5h itself is rejected. An open version has only the lower
                // bound.
                ContractReboot.Requires<ArgumentOutOfRangeException>(this.StartDate <= value
                    && (!this.EndDate.HasValue || value < this.EndDate.Value));

                this.lastChangesTime = value;
            }
        }

        public DateTime LastAutoConfigurationTime
        {
            get { return this.lastAutoConfigurationTime; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                ContractReboot.Requires<ArgumentOutOfRangeException>(this.StartDate <= value
                    && (!this.EndDate.HasValue || value < this.EndDate.Value));

                this.lastAutoConfigurationTime = value;
            }
        }

        public Nullable<DateTime> LastValidationTime
        {
            get { return this.lastValidationTime; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value, nameof(value));
                // This uses the same window as LastChangesTime, except that null is accepted to
                // clear the validation time.
                ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || (this.StartDate <= value
                    && (!this.EndDate.HasValue || value < this.EndDate.Value)));

                this.lastValidationTime = value;
            }
        }

        public bool SaveAllEntitiesRequired { get; internal set; }
        public string UserId { get; internal set; }

        public Nullable<int> PreviousId
        {
            get { return this.previousId; }
            internal set
            {
                ValidationHelper.IsValidId(value, nameof(value));
                // The value is compared with the current Id. On a new version whose Id is still 0,
                // only a negative value satisfies this condition, so assign Id first.
                ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || value.Value < this.Id);

                this.previousId = value;
            }
        }

        public override string ToString()
        {
            // Returns only Name, so two versions with equal names display alike.
            return this.Name;
        }
    }
}
