using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents the display configuration for a <see cref="Quantity"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DisplayConfiguration))]
    public class QuantityDisplayConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuantityDisplayConfiguration"/> class.
        /// </summary>
        public QuantityDisplayConfiguration()
        {
            // The reference is created empty so DisplayUnit can be read and set on a new instance
            // without a null check.
            DisplayUnitReference = new EntityReference<Unit>();
        }

        /// <summary>
        /// Gets or sets the specific display unit of the <see cref="Quantity"/>.
        /// </summary>
        public Unit? DisplayUnit
        {
            get
            {
                return DisplayUnitReference?.Instance;
            }

            set
            {
                (DisplayUnitReference ??= new EntityReference<Unit>()).Instance = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of decimal places used during number formatting.
        /// </summary>
        [DataMember]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DecimalPlaces))]
        [Range(0, 24)]
        public int DecimalPlaces
        {
            get; set;
        }

        #region Private Properties
        [DataMember(Name = nameof(DisplayUnit))]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DisplayUnit))]
        private EntityReference<Unit>? DisplayUnitReference
        {
            get; set;
        }
        #endregion
    }
}
