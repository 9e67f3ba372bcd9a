/*
 * Severity of a configuration version importation error: either error or warning, each shown with
 * a localized name from the core UI resources.
 */
using System.Xml.Serialization;

namespace FendaVia.Em2s.Configuration
{
    public enum ConfigurationVersionImportationErrorType
    {
        [LocalizableEnumMemberDisplayName(typeof(CoreUIResources), "Error")]
        Error,
        [LocalizableEnumMemberDisplayName(typeof(CoreUIResources), "Warning")]
        Warning
    }
}
