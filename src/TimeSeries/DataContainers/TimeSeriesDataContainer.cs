namespace FendaVia.Em2s.TimeSeries.DataContainers
{
    /// <summary>
    /// A place where the data samples of time series are kept.
    /// </summary>
    public sealed class TimeSeriesDataContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataContainer"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        public TimeSeriesDataContainer(int id, string name)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            Id = id;
            Name = name;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }
    }
}
