using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Equal is zero, so an unset criteria reads as Equal. Members serialize by name through
    /// EnumMember, so renaming one changes serialized data.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesUIResources), "EntityPropertyOperatorCriteria")]
    public enum EntityPropertyOperatorCriteria
    {
        /// <summary>
        /// Object must be exactly equal (default).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesUIResources), "EntityPropertyOperatorCriteriaEqual")]
        Equal,
        /// <summary>
        /// Object property must contains the specified text.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesUIResources), "EntityPropertyOperatorCriteriaContains")]
        Contains
    }
}
