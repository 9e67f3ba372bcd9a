/*
 * Visitor over four validation error kinds, with one Visit overload for each, returning whatever
 * result type the caller chooses.
 */
namespace FendaVia.Em2s
{
    public interface IObjectValidationErrorVisitor<TResult>
    {
        public TResult Visit(ObjectValidationError error);

        public TResult Visit(CollectionValidationError error);

        public TResult Visit(PropertyObjectValidationError error);

        public TResult Visit(InnerObjectValidationError error);
    }
}
