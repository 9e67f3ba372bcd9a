namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Wraps the sample under validation so validators get it alongside their inputs. The sample is
    /// required and cannot change after construction.
    /// </summary>
    public sealed class DataSampleValidation<TValue>
    {
        private readonly DataSample<TValue> dataSample;

        public DataSampleValidation(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));
            this.dataSample = dataSample;
        }

        /// <summary>
        /// Gets the <see cref="DataSample{TValue}"/> to validate.
        /// </summary>
        public DataSample<TValue> DataSample => dataSample;

        /// <summary>
        /// Gets the string representation of this instance.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        public override string ToString() => dataSample.ToString();
    }
}
