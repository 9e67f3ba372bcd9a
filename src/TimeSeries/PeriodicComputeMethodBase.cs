namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Defines a base class for a periodic time computable method.
    /// </summary>
    /// <typeparam name="TValue">The type of the values</typeparam>
    [DataContract(Name = "PeriodicComputeMethodBase{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
    public abstract class PeriodicComputeMethodBase<TValue> : ComputeMethodBase<TValue>, IPeriodicComputeMethod
    {
        /// <summary>
        /// Set by the obsolete Compute overload's base body. It means the subclass does not
        /// override that overload and uses the newer one instead.
        /// </summary>
        private bool newComputeMethodOverride;

        /// <summary>
        /// Initializes this method.
        /// </summary>
        /// <param name="configuration">The method compute method configuration</param>
        protected abstract void OnInitialize(IPeriodicComputeMethodConfiguration configuration);

        /// <summary>
        /// Constructs a new <see cref="PeriodicComputeMethodBase{TValue}"/> instance.
        /// </summary>
        protected PeriodicComputeMethodBase()
        {
        }

        /// <summary>
        /// Computes a new time series value sample for a specified time.
        /// </summary>
        /// <param name="inputDataSamples">The inputs data samples</param>
        /// <param name="time">The computation time</param>
        /// <param name="computeContext">The computing context</param>
        /// <returns>A new value sample</returns>
        public virtual DataSample<TValue> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
        {
            ValidationHelper.IsNotNull(inputDataSamples, "inputDataSamples");
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");
            ValidationHelper.IsNotNull(computeContext, "computeContext");

            // Reached when a subclass overrides neither Compute overload.
            throw new NotImplementedException(TimeSeriesResources.NoPeriodicComputeMethodHasBeenOverride.FormatCurrentCulture(GetType().Name));
        }

        /// <inheritdoc/>
        internal override DataSample ComputeInternal(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeContext computeContext)
        {
            // Disabled series produce a missing sample without calling any override.
            if (this.TimeSeries.IsDisabled)
            {
                return DataSample<TValue>.CreateMissing(time);
            }

            var periodicComputeContext = (IPeriodicComputeContext)computeContext;

            // Once the flag is set, later calls skip the obsolete overload.
            if (newComputeMethodOverride)
            {
                return Compute(inputDataSamples, time, periodicComputeContext);
            }

            // The first call tries the obsolete overload. If it is not overridden, its base body
            // sets the flag, and the newer overload is then called below.
            var periodicDataSample = Compute(inputDataSamples, time);

            if (newComputeMethodOverride)
            {
                return Compute(inputDataSamples, time, periodicComputeContext);
            }

            return periodicDataSample;
        }

        /// <inheritdoc/>
        internal sealed override void Initialize(ComputeMethodConfigurationBase configuration)
        {
            base.Initialize(configuration);
            OnInitialize((PeriodicComputeMethodConfiguration)configuration);
        }

        /// <summary>
        /// Computes a new time series value sample for a specified time.
        /// </summary>
        /// <param name="dataSamples">The inputs data samples</param>
        /// <param name="time">The computation time</param>
        /// <returns>A new value sample</returns>
        [Obsolete("Override the public Compute(TimeSeriesInputsDataSamples, DateTime, IComputeContext) instead")]
        protected virtual DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");

            // Reaching this base body proves no subclass override exists, so the result is
            // discarded and the newer overload is used from now on.
            newComputeMethodOverride = true;
            return DataSample<TValue>.CreateMissing(time);
        }
    }
}
