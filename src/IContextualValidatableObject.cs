/*
 * An object that validates itself and reports its errors through the given context.
 */
namespace FendaVia.Em2s
{
    public interface IContextualValidatableObject
    {
        void Validate(IObjectValidationContext context);
    }
}
