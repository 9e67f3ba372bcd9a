using System.ComponentModel.DataAnnotations;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s
{
    /// <summary>
    ///   Represents a unit.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Unit))]
    public sealed class Unit : EntityBase, IUnit
    {
        #region Fields

        private bool defaultUnit;

        #endregion
        
        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="Unit" /> class with the specified name.
        /// </summary>
        /// <param name="dimension">
        ///   The dimension of the unit.
        /// </param>
        /// <param name="name">
        ///   The name of the unit.
        /// </param>
        /// <param name="description">
        ///   The description of the unit.
        /// </param>
        /// <param name="symbol">
        ///   The symbol of the unit.
        /// </param>
        /// <param name="scale">
        ///   The scale factor for unit conversion.
        /// </param>
        /// <param name="offset">
        ///   The offset value for unit conversion.
        /// </param>
        public Unit(Dimension dimension, string name, string description, string symbol, double scale, double offset)
            :
            base(name)
        {
            // Dimension is required because it becomes the parent entity and conversions compare
            // units by it.
            Contract.Requires<ArgumentNullException>(dimension != null);
            Contract.Requires<ArgumentNullException>(description != null);
            ValidationHelper.IsNotNullOrWhiteSpace(symbol, nameof(symbol));

            Dimension = dimension;
            Description = description;
            Symbol = symbol;
            Scale = scale;
            Offset = offset;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Unit" /> class.
        /// </summary>
        /// <remarks>Reserved for serialization.</remarks>
        internal Unit()
        {
            // Symbol is non-nullable, so the serialization constructor gives it an empty value
            // until deserialization fills it.
            Symbol = string.Empty;
        }

        #endregion

        #region Properties
        
        /// <inheritdoc />
        public Dimension Dimension
        {
            // Dimension is stored as the parent; the Parent setter below guarantees that any
            // assigned parent is a Dimension.
            get => (Dimension) Parent!;
            set 
            {
                Contract.Requires<ArgumentNullException>(value != null);
                base.Parent = value;
            }
        }

        IDimension IUnit.Dimension => Dimension;

        /// <inheritdoc />
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UnitSymbol))]
        public string Symbol { get; set; }

        /// <inheritdoc />
        [DataMember]
        [ConfigurationPersistable]
        [NotEqualToValue(0d)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UnitScale))]
        public double Scale { get; set; }

        /// <inheritdoc />
        public override EntityBase? Parent
        {
            get => base.Parent;
            set
            {
                // Rejects any non-Dimension parent, including null, so the cast in the Dimension
                // getter cannot fail on an assigned value.
                if (value is not Dimension dimension)
                    throw new ArgumentException(CoreResources.ParentMustBeDimension, nameof(value));

                base.Parent = dimension;
            }
        }

        /// <inheritdoc />
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UnitOffset))]
        public double Offset { get; set; }

        /// <summary>
        /// Setting this to true forces Scale to 1 and Offset to 0. Setting it to false leaves both
        /// values as they were.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UnitDefaultUnit))]
        public bool DefaultUnit
        {
            get => defaultUnit;
            set
            {
                defaultUnit = value;
                // Later changes to Scale or Offset are not blocked; OnValidate reports a default
                // unit whose values have drifted.
                if (defaultUnit)
                {
                    Scale = 1;
                    Offset = 0;
                }
            }
        }

        #endregion
        
        #region Methods

        /// <summary>
        ///   Creates a new unit that is marked as the default unit for the given dimension.
        /// </summary>
        /// <param name="dimension">The dimension to which this unit will belong.</param>
        /// <param name="name">The name of this unit.</param>
        /// <param name="description">The description for this unit.</param>
        /// <param name="symbol">The symbol for this unit.</param>
        /// <returns>The default unit for the specified dimension.</returns>
        public static Unit CreateDefaultUnit(Dimension dimension, string name, string description, string symbol)
        {
            return new Unit(dimension, name, description, symbol, 1, 0) { DefaultUnit = true };
        }

        /// <inheritdoc />
        /// <remarks>Same as <see cref="UnitExtensions.ConvertFrom(Unit, double, IUnit)"/>.</remarks>
        public double ConvertTo(double value, IUnit destination)
        {
            ValidationHelper.IsNotNull(destination, nameof(destination));
            // Scale is a divisor in the conversion, so zero is rejected.
            Contract.Requires<ArgumentException>(Scale != 0);

            // Units are only convertible within the same dimension, compared by reference equality
            // unless Dimension overrides it.
            if (Dimension != destination.Dimension)
            {
                throw new ArgumentException(EntitiesResources.DimensionOfUnitDifferent);
            }

            // The value is first brought to the default unit ((value - Offset) / Scale) and then
            // mapped into the destination. Example: source Scale 1, Offset 0 and destination Scale
            // 1.8, Offset 32 turn 100 into 212.
            return destination.Scale * (value - Offset) / Scale + destination.Offset;
        }

        /// <inheritdoc />
        public override string ToString() => Symbol;

        /// <inheritdoc />
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            if (DefaultUnit)
            {
                if (Scale != 1 || Offset != 0)
                {
                    context.AddPropertyError(() => DefaultUnit, CoreUIResources.UnitDefaultFalse);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            if (Dimension == null)
            {
                // The error is attached to the Parent property name, because Dimension is stored
                // there.
                context.AddError(new PropertyObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.DimensionMissing, ReflectionHelper.GetProperty<Unit>(un=>un.Parent).Name));
            }
        }

        #endregion
    }

    /// <summary>
    ///   Extensions methods for <see cref="Unit"/>.
    /// </summary>
    public static class UnitExtensions
    {
        /// <inheritdoc />
        /// <remarks>Same as <see cref="Unit.ConvertTo"/>.</remarks>
        public static double ConvertFrom(this Unit destination, double value, IUnit source)
        {
            ValidationHelper.IsNotNull(destination, nameof(destination));
            Contract.Requires<ArgumentException>(source.Scale != 0);

            if (source.Dimension != destination.Dimension)
            {
                throw new ArgumentException(EntitiesResources.DimensionOfUnitDifferent);
            }

            // Delegates to the source's ConvertTo, so the result is identical to
            // source.ConvertTo(value, destination).
            return source.ConvertTo(value, destination);
        }
    }
}
