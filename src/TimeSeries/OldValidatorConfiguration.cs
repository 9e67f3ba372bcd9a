using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the configuration for a <see cref="FendaVia.Em2s.TimeSeries.ValidatorBase{TValue}"/>.
    /// </summary>
    /// <typeparam name="TValue">The type of the values of the <see cref="FendaVia.Em2s.TimeSeries.DataSample{TValue}"/> that the validator validates and/or creates.</typeparam>
    [Obsolete(
        "Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
    internal sealed class OldValidatorConfiguration<TValue> : IValidatorConfiguration<TValue>
    {
        [Obsolete(
            "Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
        private IDataSampleCachePolicy<TValue> cachePolicy;

        [Obsolete(
            "Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
        public OldValidatorConfiguration()
        {
            // Starts with the empty cache policy, so CachePolicy never returns null before setup.
            this.cachePolicy = EmptyDataSampleCachePolicy<TValue>.Instance;
        }

        /// <summary>
        /// Gets the policy used for caching of the data samples of the inputs declared by this configuration.
        /// </summary>
        /// <returns>The policy used for caching of the data samples of the inputs declared by this configuration.</returns>
        [Obsolete(
            "Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
        public IDataSampleCachePolicy<TValue> CachePolicy
        {
            get { return cachePolicy; }
        }

        /// <summary>
        /// Sets the policy used for caching of the data samples of the inputs declared by this configuration.
        /// </summary>
        /// <param name="cachePolicy">The policy used for caching of the data samples of the inputs declared by this configuration.</param>
        [Obsolete(
            "Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
        public void SetupCachePolicy(IDataSampleCachePolicy<TValue> cachePolicy)
        {
            // A null policy is rejected, which keeps CachePolicy non-null for its consumers.
            ValidationHelper.IsNotNull(cachePolicy, nameof(cachePolicy));

            this.cachePolicy = cachePolicy;
        }
    }
}
