/*
 * Service provider that holds a simulation's entities, its execution repository and its time
 * series dependency graph. Load fills the store for a simulation with options, and IsLoaded
 * reports whether that has happened. Entities can then be added, or found by id or by type.
 */
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Execution
{
    public interface IEntityStore : IServiceProvider
    {
        bool IsLoaded { get; }
        Simulation Simulation { get; }
        IReadOnlyEntitiesCollection Entities { get; }
        IExecutionRepository ExecutionRepository { get; }
        ITimeSeriesDependencyGraph TimeSeriesDependencyGraph { get; }
        void Load(Simulation simulation, EntityStoreLoadOptions options);
        void AddEntity(EntityBase entity);
        EntityBase GetEntityById(Guid id);
        IReadOnlyList<EntityBase> GetEntities(Type type);
    }
}
