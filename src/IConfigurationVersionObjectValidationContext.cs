/*
 * Validation context that also gives an object the entity set of the version being validated.
 */
namespace FendaVia.Em2s
{
    public interface IConfigurationVersionObjectValidationContext : IValidationContext
    {
        ReadOnlyEntitySet EntityStore { get; }
    }
}
