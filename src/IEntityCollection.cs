/*
 * Internal, untyped view of an entity collection: one list holds the entities and another holds
 * their references, and Add takes a new reference.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s
{
    internal interface IEntityCollection
    {
        System.Collections.IList Collection { get; }

        System.Collections.IList EntityReferenceCollection { get; }

        void Add(IEntityReference entityReference);
    }
}
