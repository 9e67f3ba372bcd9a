using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represent a link between an entity and another entity.
    /// </summary>
    public interface IEntityReference
    {
        /// <summary>
        /// Gets the type of the referenced entity.
        /// </summary>
        Type Type { get; }


        /// <summary>
        /// Gets or sets the referenced entity. <c>null</c> indicates that the referenced entity has not been resolved yet or does not exist, please check the value of the <see cref="Id"/> property.
        /// </summary>
        IEntityBase Instance { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the referenced entity. <c>null</c> indicates that the reference target is undefined.
        /// </summary>
        Guid? Id { get; set; }

        /// <summary>
        /// Gets or sets whether the reference is an embedded reference.
        /// </summary>
        bool IsEmbedded { get; set; }

        /// <summary>
        /// Identifier of the owning entity, distinct from Id, which identifies the target.
        /// Nullable, so a reference can carry no owner.
        /// </summary>
        Guid? OwnerId { get; set; }
    }
}
