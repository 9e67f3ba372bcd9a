/*
 * Context passed to a module's Started call, exposing the configuration application and services.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationApplicationModuleStartedContext : IServiceProvider
    {
        IConfigurationApplication Application { get; }
    }
}
