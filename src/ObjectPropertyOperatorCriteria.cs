using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Same members as EntityPropertyOperatorCriteria, without data contract or display attributes.
    /// </summary>
    public enum ObjectPropertyOperatorCriteria
    {
        /// <summary>
        /// Object must be exactly equal (default).
        /// </summary>
        Equal,
        /// <summary>
        /// Object property must contains the specified text.
        /// </summary>
        Contains
    }
}
