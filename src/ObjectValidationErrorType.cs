/*
 * Severity of an object validation error, shown with a localized name; Error is zero and so is the
 * default.
 */
using System.Xml.Serialization;

namespace FendaVia.Em2s
{
    public enum ObjectValidationErrorType
    {
        [LocalizableEnumMemberDisplayName(typeof(CoreUIResources), "Error")]
        Error,
        [LocalizableEnumMemberDisplayName(typeof(CoreUIResources), "Warning")]
        Warning,
    }
}
