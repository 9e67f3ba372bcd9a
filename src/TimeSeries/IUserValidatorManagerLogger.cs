namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the logger interface for the time series management application.
    /// </summary>
    public interface IUserValidatorManagerLogger
    {
        /// <summary>
        /// Logs a user validation operation.
        /// </summary>
        /// <param name="operationType">Operation type.</param>
        /// <param name="userValidator">User validator configuration.</param>
        void LogOperation<TValue>(UserValidatorOperationType operationType, UserValidatorBase<TValue> userValidator);
    }
}
