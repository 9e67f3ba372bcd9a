using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a dimensional coordinate of a physical quantity (<a href="http://en.wikipedia.org/wiki/Dimension_(physics)" target="_blank">read on wikipedia</a>).
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Dimension))]
    public sealed class Dimension : EntityBase, IDimension
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentNullException">name</exception>
        public Dimension(string name)
            : base(name)
        {
            // Rejects names that are empty or only whitespace, so a Dimension created by callers
            // always has a usable name.
            ValidationHelper.IsNotNullOrWhiteSpace(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        internal Dimension()
        {
        }

        #endregion
    }
}
