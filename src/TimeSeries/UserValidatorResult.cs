namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Pairs a sample changed by an override with the override's type name. Both are required, and
    /// the name must not be blank.
    /// </summary>
    internal sealed class UserValidatorResult<TValue>
    {
        private readonly DataSample<TValue> dataSample;
        private readonly string userValidatorName;

        public UserValidatorResult(DataSample<TValue> dataSample, string userValidatorName)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));
            ValidationHelper.IsNotNullOrWhiteSpace(userValidatorName, nameof(userValidatorName));
            this.dataSample = dataSample;
            this.userValidatorName = userValidatorName;
        }

        /// <summary>
        /// Gets the name of the validator.
        /// </summary>
        public string UserValidatorName => userValidatorName;

        /// <summary>
        /// Gets the <see cref="DataSample{TValue}"/> returned by the validator.
        /// </summary>
        public DataSample<TValue> DataSample => dataSample;
    }
}
