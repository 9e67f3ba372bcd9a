using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.State
{
    /// <summary>
    /// Type de changement d'état.
    /// </summary>
    [DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "EquipmentChangeStateLabel")]
    public enum EquipmentChangeState
    {
        /// <summary>
        /// Les deux types de changement d'état sont pris en compte (par défaut).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.EquipmentChangeStateBoth))]
        Both,
        /// <summary>
        /// Seuls les passages de marche à l'arrêt sont pris en compte.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.EquipmentChangeStateOnToOff))]
        OnToOff,
        /// <summary>
        /// Seuls les passages d'arrêt à marche sont pris en compte.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.EquipmentChangeStateOffToOn))]
        OffToOn
    }
}
