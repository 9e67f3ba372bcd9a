/*
 * Validation context that also exposes the configuration application.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    public interface IObjectValidationContext : IValidationContext
    {
        IConfigurationApplication Application { get; }
    }
}
