namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A single shared, stateless context for calls that need an IValidationContext when none
    /// exists.
    /// </summary>
    internal sealed class DummyValidationContext : IValidationContext
    {
        private static readonly DummyValidationContext instance = new DummyValidationContext();

        private DummyValidationContext()
        {
        }

        public static DummyValidationContext Instance => instance;
    }
}
