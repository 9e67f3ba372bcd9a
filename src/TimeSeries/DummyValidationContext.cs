/*
 * A do-nothing IValidationContext singleton. It exposes no model metadata, discards every error
 * passed to AddError, and returns null for any service lookup, so callers can validate without
 * collecting results.
 */
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.TimeSeries
{
    internal sealed class DummyValidationContext : IValidationContext
    {
        private static readonly DummyValidationContext instance = new DummyValidationContext();

        private DummyValidationContext()
        {
        }

        public static DummyValidationContext Instance => instance;

        public IModelMetadata ModelMetadata => null;

        public void AddError(ObjectValidationError error)
        {
        }

        public object TryGetService(Type serviceType)
        {
            return null;
        }
    }
}
