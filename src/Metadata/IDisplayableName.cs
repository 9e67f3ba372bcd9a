/*
 * Exposes a localizable display name.
 */
namespace FendaVia.Em2s.Metadata;

internal interface IDisplayableName
{
    LocalizableString DisplayName { get; }
}
