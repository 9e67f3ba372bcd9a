/*
 * Checks a configuration version and reports problems through the validation context.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionValidator
    {
        void Validate(IConfigurationVersionValidationContext context);
    }
}
