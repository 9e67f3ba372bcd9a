/*
 * Resolves version, simulation and services against one of two contexts: the scoped context, when
 * the current service provider supplies one whose version is set, or otherwise the versioned
 * context given at construction. The choice is made lazily on first use and then kept for the life
 * of the instance.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
   /// <summary>
   /// This class handles version and simulation context for services 
   /// </summary>
   internal class ApplicationContext : IApplicationContext
   {
      private readonly IVersionedApplicationContext versionedApplicationContext;
      private readonly System.IServiceProvider serviceProvider;
      private IApplicationContext innerContext;

      public ApplicationContext(IVersionedApplicationContext versionedApplicationContext,
         System.IServiceProvider serviceProvider)
      {
         this.versionedApplicationContext = versionedApplicationContext;
         this.serviceProvider = serviceProvider;
      }

      public ConfigurationVersion Version
      {
         get { return InnerContext.Version; }
      }

      public Simulation? Simulation
      {
         get { return InnerContext.Simulation; }
      }

      private IApplicationContext InnerContext
      {
         get
         {
            // The choice is cached after the first access, so a context set on the scoped service
            // later is not picked up by this instance.
            if (innerContext != null)
               return innerContext;

            innerContext = versionedApplicationContext;

            // If resolving the scoped context throws, the exception is swallowed and the versioned
            // context stays selected.
            try
            {
               IScopedApplicationContext scopedContext = serviceProvider.GetRequiredService<IScopedApplicationContext>();
               if (scopedContext.Version != null)
                  innerContext = scopedContext;
            }
            catch
            {
            }

            return innerContext;
         }
      }

      public object GetService(Type serviceType)
      {
         return InnerContext.GetService(serviceType);
      }
   }
}
