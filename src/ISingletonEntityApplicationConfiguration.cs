/*
 * Lists the entity types that are configured as singletons.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    public interface ISingletonEntityApplicationConfiguration
    {
        ReadOnlyCollection<Type> SingletonEntityTypes { get; }
    }
}
