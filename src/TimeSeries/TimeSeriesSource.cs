using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents an abstract TimeSeriesSource.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "TimeSeriesSource", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract class TimeSeriesSource : ITimeSeriesSource, IContextualValidatableObject, IConfigurationVersionValidatableObject
    {
        /// <summary>
        /// Saves the given data samples through the current source.
        /// </summary>
        internal abstract void SaveDataSamplesInternal(IReadOnlyList<DataSample> dataSamples);

        /// <summary>
        /// Internal constructor: only types in this assembly can derive, which keeps
        /// SaveDataSamplesInternal implementable only here.
        /// </summary>
        internal TimeSeriesSource() : base() { }

        /// <summary>
        /// Gets the time series associated to the source.
        /// A time series can have only on defined source.
        /// </summary>
        public TimeSeriesBase TimeSeries { get; internal set; }

        /// <summary>
        /// Gets a value whether the default source validationProcess should be executed to check configuration.
        /// </summary>
        public virtual bool ExecuteWorkflowValidation { get { return true; } }

        /// <summary>
        /// Gets the display name for the current TimeSeriesSource.
        /// </summary>
        public virtual LocalizableString DisplayName
        {
            get
            {
                // Computed from the runtime type on every read, so a subclass shows its own
                // display attribute without overriding this property.
                return AttributeHelper.GetDisplayName(this.GetType());
            }
        }

        /// <summary>
        /// Gets or sets the sampling interval.
        /// </summary>
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "SamplingInterval")]
        [System.Runtime.Serialization.DataMember]
        public Nullable<TimeSpan> SamplingInterval { get; set; }

        ///<inheritdoc/>
        public virtual void Validate(IObjectValidationContext context)
        {
            // Errors are collected into a local list first so the obsolete OnValidate hook never
            // touches the context directly.
            List<ObjectValidationError> errors = new List<ObjectValidationError>();
            this.OnValidate(errors);

            foreach (ObjectValidationError error in errors)
            {
                context.AddError(error);
            }
        }

        ///<inheritdoc/>
        public virtual void Validate(IConfigurationVersionObjectValidationContext context)
        {
            // Checked before use because context.EntityStore is dereferenced on the next lines.
            ValidationHelper.IsNotNull(context, "context");

            List<ObjectValidationError> errors = new List<ObjectValidationError>();
            // Subclasses that still override the obsolete hook receive the store's entities and
            // add their errors here; the base hook adds none.
            this.OnValidateVersionContext(context.EntityStore.Entities, errors);

            foreach (ObjectValidationError error in errors)
            {
                context.AddError(error);
            }
        }

        /// <summary>
        /// Kept only for subclasses that have not moved to Validate(IObjectValidationContext); an
        /// override of both runs both.
        /// </summary>
        [Obsolete("Overrides the Validate(IObjectValidationContext) method instead")]
        virtual protected void OnValidate(ICollection<ObjectValidationError> errors)
        {
            ContractReboot.Requires<ArgumentNullException>(errors != null);
            // Requires a non-null list with no null entries, so each error later passed to
            // AddError is non-null.
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(errors, error => error != null));
        }

        [Obsolete("Overrides the Validate(IConfigurationVersionObjectValidationContext) method instead")]
        virtual protected void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            ContractReboot.Requires<ArgumentNullException>(entities != null);
            ContractReboot.Requires<ArgumentNullException>(errors != null);
            // An empty errors list passes this check, since ForAll holds for no elements.
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(errors, error => error != null));
        }
    }
}
