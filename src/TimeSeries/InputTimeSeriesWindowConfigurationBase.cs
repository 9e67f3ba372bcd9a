using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the base for an input time series window configuration.
    /// </summary>
    internal abstract class InputTimeSeriesWindowConfigurationBase
    {
        protected TimeSeriesBase timeSeries;
        private TimeSpan beforeDuration;
        private TimeSpan afterDuration;
        /// <summary>
        /// Once set by Freeze, every Setup method throws InvalidOperationException; there is no way
        /// to unfreeze.
        /// </summary>
        private bool frozen;
        private TimeSeriesBase input;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputTimeSeriesWindowConfigurationBase"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="input">The input.</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeries"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="input"/> is <see langword="null"/>.</exception>
        protected InputTimeSeriesWindowConfigurationBase(TimeSeriesBase timeSeries, TimeSeriesBase input)
            : this(timeSeries, input, true)
        {
            timeSeries.IsNotNull(nameof(timeSeries));
            input.IsNotNull(nameof(input));
            this.timeSeries = timeSeries;
            this.input = input;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputTimeSeriesWindowConfigurationBase"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="input">The input.</param>
        /// <param name="fluentApi">if set to <c>true</c> [fluent API].</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeries"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="input"/> is <see langword="null"/>.</exception>
        protected InputTimeSeriesWindowConfigurationBase(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
        {
            timeSeries.IsNotNull(nameof(timeSeries));
            input.IsNotNull(nameof(input));
            this.timeSeries = timeSeries;
            this.input = input;
            FluentApi = fluentApi;
        }

        /// <summary>
        /// Gets a value indicating whether fluent api is used.
        /// </summary>
        /// <value>
        /// <c>true</c> if fluent api is used; otherwise, <c>false</c>.
        /// </value>
        public bool FluentApi { get; }

        /// <summary>
        /// Gets the before duration.
        /// </summary>
        public TimeSpan BeforeDuration => beforeDuration;

        /// <summary>
        /// Gets the after duration.
        /// </summary>
        public TimeSpan AfterDuration => afterDuration;

        /// <summary>
        /// Gets a value indicating whether including beginning data sample.
        /// </summary>
        /// <value><c>true</c> if including beginning data sample; otherwise, <c>false</c>.</value>
        public bool IncludeBeginningDataSample { get; private set; }

        /// <summary>
        /// Gets a value indicating whether including ending data sample.
        /// </summary>
        /// <value><c>true</c> if including ending data sample; otherwise, <c>false</c>.</value>
        public bool IncludeEndingDataSample { get; private set; }

        /// <summary>
        /// Freeze.
        /// </summary>
        public void Freeze()
        {
            frozen = true;
        }

        /// <summary>
        /// Checks this instance.
        /// </summary>
        public void Check()
        {
        }

        /// <summary>
        /// Gets the before duration at time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The duration before given instant.</returns>
        public virtual TimeSpan GetBeforeDuration(DateTime time)
        {
            return beforeDuration;
        }

        /// <summary>
        /// Gets the after duration at time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The duration after given instant.</returns>
        public virtual TimeSpan GetAfterDuration(DateTime time)
        {
            return afterDuration;
        }

        /// <summary>
        /// Setups the including beginning data sample.
        /// </summary>
        /// <returns>The time series window configuration.</returns>
        protected InputTimeSeriesWindowConfigurationBase SetupIncludeBeginningDataSample()
        {
            CheckIsEditable();
            IncludeBeginningDataSample = true;
            return this;
        }

        /// <summary>
        /// Setups the including ending data sample.
        /// </summary>
        /// <returns>The time series window configuration.</returns>
        protected InputTimeSeriesWindowConfigurationBase SetupIncludeEndingDataSample()
        {
            CheckIsEditable();
            IncludeEndingDataSample = true;
            return this;
        }

        /// <summary>
        /// Setups to the take before.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>The time series window configuration.</returns>
        protected InputTimeSeriesWindowConfigurationBase SetupTakeBefore(TimeSpan duration)
        {
            // Durations must be zero or positive; the check runs before the frozen check.
            duration.IsGreaterOrEqualThan(TimeSpan.Zero);
            CheckIsEditable();
            beforeDuration = duration;
            return this;
        }
        
        /// <summary>
        /// Setups to the take after.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>The time series window configuration.</returns>
        protected InputTimeSeriesWindowConfigurationBase SetupTakeAfter(TimeSpan duration)
        {
            duration.IsGreaterOrEqualThan(TimeSpan.Zero);
            CheckIsEditable();
            afterDuration = duration;
            return this;
        }

        /// <summary>
        /// Checks the is editable.
        /// </summary>
        /// <exception cref="InvalidOperationException">Configuration is frozen.</exception>
        protected void CheckIsEditable()
        {
            if (frozen)
            {
                throw new InvalidOperationException(TimeSeriesResources.UnableChangeConfigurationTimeSeriesComputeMethod);
            }
        }
    }
}
