/*
 * An object that validates itself against the entities of the whole configuration version.
 */
namespace FendaVia.Em2s
{
    public interface IConfigurationVersionValidatableObject
    {
        void Validate(IConfigurationVersionObjectValidationContext context);
    }
}
