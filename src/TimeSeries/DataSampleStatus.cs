namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The status of a data sample: where its value comes from. Each status is a single
    /// instance, so statuses compare by reference.
    /// </summary>
    public sealed class DataSampleStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSampleStatus"/> class.
        /// </summary>
        /// <param name="name">The name of the status.</param>
        private DataSampleStatus(string name)
        {
            Name = LocalizableString.FromString(name);
        }

        /// <summary>
        /// Gets the status of a data sample as it was given, by a source or a computation; the
        /// status of a new data sample.
        /// </summary>
        public static DataSampleStatus Raw { get; } = new DataSampleStatus("Raw");

        /// <summary>
        /// Gets the status of a data sample entered or forced by a user.
        /// </summary>
        public static DataSampleStatus User { get; } = new DataSampleStatus("User");

        /// <summary>
        /// Gets the status of a data sample reconstructed by a gap filler or a replacement
        /// function.
        /// </summary>
        public static DataSampleStatus Reconstructed { get; } = new DataSampleStatus("Reconstructed");

        /// <summary>
        /// Gets the name of the status.
        /// </summary>
        public LocalizableString Name { get; }

        /// <summary>
        /// Returns the name of the status.
        /// </summary>
        /// <returns>The name of the status.</returns>
        public override string ToString()
        {
            return Name.Value;
        }
    }
}
