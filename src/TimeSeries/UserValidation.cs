namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// UserValidatorBase operation type
    /// </summary>
    public enum UserValidatorOperationType
    {
        /// <summary>
        /// Logged when a user validator is added.
        /// </summary>
        Added,
        /// <summary>
        /// Logged when a user validator is canceled.
        /// </summary>
        Canceled,
    }

    /// <summary>
    /// Defines the state of the validator manager
    /// </summary>
    public enum UserValidatorState
    {
        /// <summary>
        /// The validator is created in the repository but no job is done.
        /// </summary>
        Pending,

        /// <summary>
        /// The validator is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// The validation has complete succesfully.
        /// </summary>
        Completed,

        /// <summary>
        /// The validator has been canceled.
        /// </summary>
        Canceled,
    }
}
