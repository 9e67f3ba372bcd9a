using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

#nullable enable

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a quantity induced by an object, object characteristic, process, substance or signal, e.g. water level,
    /// discharge or rainfall.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Quantity))]
    public class Quantity : EntityBase
    {
        #region Fields

        /// <summary>
        /// The configured display configuration of the <see cref="Quantity"/>.
        /// </summary>
        protected QuantityDisplayConfiguration? displayConfiguration;

        /// <summary>
        /// This field is not serialized directly; ValueNames is the data member, and it is filled
        /// through its getter during deserialization.
        /// </summary>
        private Collection<ValueName> valueNames;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the instance of the <see cref="Quantity"/> class.
        /// </summary>
        public Quantity()
        {
            // UnitReference is never null after construction, so Unit can always be read. An unset
            // reference shows up as a null Unit, not as an exception.
            UnitReference = new EntityReference<Unit>();
            Symbol = string.Empty;
            valueNames = new Collection<ValueName>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the symbol of the Quantity.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.QuantitySymbol))]
        public string? Symbol
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the unit of the Quantity.
        /// </summary>
        public Unit Unit
        {
            // Unit is not a data member itself; it is persisted through UnitReference under the
            // name "Unit".
            get { return UnitReference.Instance; }
            set { UnitReference.Instance = value; }
        }

        /// <summary>
        /// Gets the symbol which is displayed to users. In the case when <see cref="Unit"/> is not set, the result is the same
        /// as <see cref="Symbol"/>.
        /// </summary>
        public string? DisplayedSymbol
        {
            get
            {
                if (Unit != null)
                {
                    return Unit.Symbol;
                }

                return Symbol;
            }
        }

        /// <summary>
        /// Gets the collection of the value names of the <see cref="Quantity"/>.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.QuantityValueNames))]
        public Collection<ValueName> ValueNames
        {
            get
            {
                return valueNames;
            }
        }

        /// <summary>
        /// Gets or sets the specific display configuration of the <see cref="Quantity"/>.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DisplayConfiguration))]
        public QuantityDisplayConfiguration? DisplayConfiguration
        {
            get
            {
                // When an ITimeSeriesDisplayUnitProvider service is available, it decides the
                // effective display configuration and may ignore the stored one. Without a
                // service, the stored value is returned.
                var displayUnitProvider = ServiceProvider?.TryGetService<ITimeSeriesDisplayUnitProvider>();

                if (displayUnitProvider != null)
                {
                    return displayUnitProvider.GetDisplayUnit(this, displayConfiguration);
                }

                return displayConfiguration;
            }

            set
            {
                displayConfiguration = value;
            }
        }
        #endregion

        #region Private Properties
        [DataMember(Name = nameof(Unit))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.QuantityUnitReference))]
        private EntityReference<Unit> UnitReference
        {
            get; set;
        }

        /// <summary>
        /// This exposes the raw stored configuration for serialization and configuration
        /// persistence, so the provider-adjusted value from DisplayConfiguration is never written
        /// back.
        /// </summary>
        [DataMember(Name = nameof(DisplayConfiguration))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DisplayConfiguration))]
        internal QuantityDisplayConfiguration? DisplayConfigurationConfigured
        {
            get
            {
                return displayConfiguration;
            }

            set
            {
                displayConfiguration = value;
            }
        }
        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // A quantity must not have exactly one value name
            if (ValueNames != null)
            {
                // Exactly one value name is invalid, while zero or two or more are accepted.
                if (ValueNames.Count == 1)
                {
                    context.AddPropertyError(() => ValueNames, CoreUIResources.QuantityValueNamesCountInvalid);
                }

                // Check if there are any valueNames with same Name
                foreach (var valueNameOfSameName in ValueNames.GroupBy(e => e.Name))
                {
                    // Check if there is more valueNames with same Name
                    if (valueNameOfSameName.Count() != 1)
                    {
                        context.AddPropertyError(() => ValueNames, CoreUIResources.QuantityNameAlreadyExists.FormatCurrentCulture(valueNameOfSameName.Key));
                    }
                }

                // Check if there are any ValueNames with same Value
                foreach (var valueOfSameValue in ValueNames.GroupBy(e => e.Value))
                {
                    // Check if there is more ValueNames with same Value
                    if (valueOfSameValue.Count() != 1)
                    {
                        context.AddPropertyError(() => ValueNames, CoreUIResources.QuantityValueAlreadyExists.FormatCurrentCulture(valueOfSameValue.Key));
                    }
                }
            }
        }

        /// <summary>
        /// Assert if the symbols of the <see cref="Quantity"/> and thus the <see cref="UnitReference"/> are different.
        /// </summary>
        /// <param name="context">The validation context.</param>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // If the symbol is set together with a unit, raise a warning when it matches the unit symbol, otherwise an error
            if (Unit != null && !string.IsNullOrEmpty(Symbol))
            {
                // DisplayedSymbol equals Unit.Symbol whenever a Unit is set, so this compares the
                // stored Symbol with the unit's symbol.
                if (DisplayedSymbol == Symbol)
                {
                    context.AddError(new PropertyObjectValidationError(
                        ObjectValidationErrorType.Warning,
                        EntitiesResources.SymbolSame,
                        ReflectionHelper.GetProperty<Quantity>(quan => quan.Symbol).Name));
                }
                else
                {
                    context.AddError(new PropertyObjectValidationError(
                        ObjectValidationErrorType.Error,
                        EntitiesResources.SymbolDifferent.FormatCurrentCulture(Name, Unit.Name),
                        ReflectionHelper.GetProperty<Quantity>(quan => quan.Symbol).Name));
                }
            }
        }

        #endregion
        /// <summary>
        /// Constructors do not run during data contract deserialization, so the collection must
        /// exist before ValueNames is filled. Without this, its getter would return null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.valueNames = new Collection<ValueName>();
        }
    }
}
