namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A data sample as it was asked to be saved, and as it was stored.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public sealed class SavedDataSample<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavedDataSample{TValue}"/> class.
        /// </summary>
        /// <param name="requested">The data sample given to save.</param>
        /// <param name="final">The data sample as stored.</param>
        public SavedDataSample(DataSample<TValue> requested, DataSample<TValue> final)
        {
            ValidationHelper.IsNotNull(requested, nameof(requested));
            ValidationHelper.IsNotNull(final, nameof(final));

            Requested = requested;
            Final = final;
        }

        /// <summary>
        /// Gets the data sample given to save.
        /// </summary>
        public DataSample<TValue> Requested { get; }

        /// <summary>
        /// Gets the data sample as stored.
        /// </summary>
        public DataSample<TValue> Final { get; }
    }
}
