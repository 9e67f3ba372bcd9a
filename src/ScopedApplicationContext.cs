/*
 * Holds an application context set after construction through SetContext and forwards version,
 * simulation and service lookups to it; before that call, each member returns null.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
   internal class ScopedApplicationContext : IScopedApplicationContext
   {
      private IApplicationContext? innerContext;

      public ConfigurationVersion? Version { get { return this.innerContext?.Version; } }

      public Simulation? Simulation { get { return this.innerContext?.Simulation; } }

      public void SetContext(IApplicationContext context)
      {
         this.innerContext = context;
      }

      public object? GetService(Type serviceType)
      {
         return innerContext?.GetService(serviceType);
      }
   }
}
