using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s
{
   /// <summary>
   /// Provides extension methods for the <see cref="IApplicationContext"/>.
   /// </summary>
   public static class ApplicationContextExtensions
   {
      /// <summary>
      /// Creates a new <see cref="IServiceScope"/> whose <see cref="IServiceScope.ServiceProvider"/> has the <paramref name="context" /> instance
      /// as the <see cref="IApplicationContext"/>.
      /// </summary>
      /// <param name="context">The application context.</param>
      /// <returns>A <see cref="IServiceScope" /></returns>
      public static IServiceScope CreateApplicationContextScope(this IApplicationContext context)
      {
         // The new scope's IScopedApplicationContext is bound to the context right away, so
         // services resolved from the scope see this version and simulation. The caller owns and
         // must dispose the returned scope.
         IServiceScope scope = context.CreateScope();
         scope.ServiceProvider.GetRequiredService<IScopedApplicationContext>().SetContext(context);
         return scope;
      }
   }
}
