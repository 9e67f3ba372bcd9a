/*
 * Bundles the ids of the entities modified and removed by a user change. Both collections are
 * stored as given, without null checks.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Configuration.MultiUser
{
    public class UserModification
    {
        public UserModification(IReadOnlyCollection<Guid> idsOfModifiedEntities, IReadOnlyCollection<Guid> idsOfRemovedEntities)
        {
            IdsOfModifiedEntities = idsOfModifiedEntities;
            IdsOfRemovedEntities = idsOfRemovedEntities;
        }
        public IReadOnlyCollection<Guid> IdsOfModifiedEntities { get; }

        public IReadOnlyCollection<Guid> IdsOfRemovedEntities { get; }
    }
}
