/*
 * Exposes one shared TraceSource, created on first use of the class from
 * IConfigurationApplication, for configuration-application tracing.
 */
using System.Diagnostics;

namespace FendaVia.Em2s.Configuration
{
    internal static class ConfigurationApplicationTrace
    {
        public static TraceSource Source
        {
            get
            {
                return source;
            }
        }

        private static readonly TraceSource source = TraceSourceExtensions.Create<IConfigurationApplication>();
    }
}
