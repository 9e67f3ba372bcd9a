/*
 * Internal XML namespaces for data contracts and services, plus the warning text that steers
 * callers from singletons to dependency injection.
 */
namespace FendaVia.Em2s
{
    internal static class Em2sConstants
    {
        /// <summary>
        /// Enums such as TimePeriodUnit and LineStyle serialize under this namespace, so changing
        /// its value changes their serialized form.
        /// </summary>
        public const string Em2sXmlNamespace = "http://schemas.fendavia.com/em2s/1.0.0";
        public const string Em2sServiceXmlNamespace = "http://schemas.fendavia.com/em2s/services/1.0.0";
        public const string DeprecationSingletonWarning =
            "Do not use singleton instances. It is recommended to inject the instance through dependency injection. This singleton will be removed in the next versions of EM2S";
    }
}
