/*
 * Supplies a fixed version with a default simulation built for it, and forwards service lookups
 * straight to the given service provider.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
   /// <summary>
   /// This class handles version and simulation context for creating a new version
   /// </summary>
   internal class ConfigurationApplicationContext : IApplicationContext
   {
      private readonly System.IServiceProvider serviceProvider;

      public ConfigurationApplicationContext(System.IServiceProvider serviceProvider, ConfigurationVersion version)
      {
         this.serviceProvider = serviceProvider;
         this.Version = version;
         // Each instance gets a simulation with id 1 bound to the version's Id.
         this.Simulation = new Simulation(1, version.Id, "Default simulation");
      }

      public ConfigurationVersion Version { get; }

      public Simulation? Simulation { get; }

      public object GetService(Type serviceType)
      {
         return serviceProvider.GetService(serviceType);
      }
   }
}
