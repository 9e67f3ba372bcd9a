namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the base class of the queries of data samples: the filters that both instant
    /// and interval queries apply. A <see langword="null"/> flag means that the flag is not
    /// filtered on.
    /// </summary>
    public abstract class TimeSeriesQueryBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesQueryBase"/> class.
        /// </summary>
        private protected TimeSeriesQueryBase()
        {
        }

        /// <summary>
        /// Gets the statuses that the query keeps or drops.
        /// </summary>
        public DataSampleStatusFilter Status { get; } = new DataSampleStatusFilter();

        /// <summary>
        /// Gets or sets the validity of the data samples to keep, or <see langword="null"/> to keep
        /// both.
        /// </summary>
        public bool? IsValid { get; set; }

        /// <summary>
        /// Gets or sets whether to keep missing or non-missing data samples, or
        /// <see langword="null"/> to keep both.
        /// </summary>
        public bool? IsMissing { get; set; }

        /// <summary>
        /// Gets or sets whether to keep ignored or non-ignored data samples, or
        /// <see langword="null"/> to keep both.
        /// </summary>
        public bool? IsIgnored { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the status records of the data samples are
        /// returned too, and not only the data samples.
        /// </summary>
        public bool IncludeRecordByStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data samples are returned with their tags.
        /// </summary>
        public bool IncludeTags { get; set; }
    }
}
