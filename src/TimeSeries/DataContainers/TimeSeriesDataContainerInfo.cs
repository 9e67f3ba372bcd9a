namespace FendaVia.Em2s.TimeSeries.DataContainers
{
    /// <summary>
    /// Describes a data container, as sent in time series events.
    /// </summary>
    public sealed class TimeSeriesDataContainerInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataContainerInfo"/> class.
        /// </summary>
        /// <param name="id">The identifier of the data container.</param>
        /// <param name="name">The name of the data container.</param>
        public TimeSeriesDataContainerInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Gets the identifier of the data container.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the name of the data container.
        /// </summary>
        public string Name { get; }
    }
}
