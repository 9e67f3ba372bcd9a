/*
 * Base for task bus events: the task id plus metadata attributes keyed by name.
 */
using Lordetro.Em2s.Bus;
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    public interface IBaseTaskEvent : IInternalEvent
    {
        Guid TaskId { get; }
        Dictionary<string, TaskMetaDataAttribute> Metadata { get; }
    }
}
