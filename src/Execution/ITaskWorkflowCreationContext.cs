/*
 * Context for creating workflows, exposing a service provider.
 */
using System;
using System.Collections.Concurrent;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskWorkflowCreationContext
    {
        IServiceProvider ServiceProvider { get; }
    }
}
