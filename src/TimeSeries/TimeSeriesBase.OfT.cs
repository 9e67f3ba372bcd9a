using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries.Dependencies;
using Contract = System.Diagnostics.Contracts.ContractReboot;


namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// TimeSeries containing samples of type <typeparamref name="TValue"/>.
    /// </summary>
    [DataContract(Name = "TimeSeriesBaseOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
    public abstract class TimeSeriesBase<TValue> : TimeSeriesBase, ITimeSeries<TValue>
    {
        /// <summary>
        /// Occurs when the given data samples has been processed (including validation and gap filling)
        /// </summary>
        public event EventHandler<DataSamplesEventArgs<TValue>> DataSamplesProcessed;


        private static Func<ITimeSeries<TValue>, DataSample, ITimeSeriesDataSample> createTimeSeriesDataSample =
            (timeSeries, dataSample) => new TimeSeriesDataSample<TValue>(timeSeries, (DataSample<TValue>)dataSample);
        private readonly Lazy<UserValidatorManager<TValue>> userValidatorManager;
        private GapFillerBase<TValue> gapFiller;
        private TimeSeriesConfiguration configuration;
        private MethodInfo codedComputeMethod;
        [DataMember(Name = "IsCodedComputeMethod", EmitDefaultValue = false)]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesIsCodedComputeMethod")]
        private bool isCodedComputeMethod;
        private ComputeMethodBase internalComputeMethod;
        private ComputeMethodBase<TValue> computeMethod;
        private PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization;
        private InstantComputeMethodConfigurationInitialization instantConfigurationInitialization;

        /// <summary>
        /// Creates the new instance.
        /// </summary>
        protected TimeSeriesBase()
        {
            // Lazy so the logger is looked up from ServiceProvider on first use, not while the
            // constructor runs.
            userValidatorManager = new Lazy<UserValidatorManager<TValue>>(() => new UserValidatorManager<TValue>(ServiceProvider?.TryGetService<IUserValidatorManagerLogger>()));
            Validators = new ValidatorsCollection(this);
            QuantityReference = new EntityReference<Quantity>();
        }

        /// <summary>
        /// Creates a new instance from an <see cref="InstantComputeMethod{TValue}"/> delegate.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The <see cref="InstantComputeMethod{TValue}"/> instance.</param>
        [Obsolete("Use the TimeSeriesBase(CodedInstantComputeMethod<TValue>) constructor instead")]
        protected TimeSeriesBase(InstantComputeMethod<TValue> instantCodedComputeMethod) : this()
        {
            ValidationHelper.IsNotNull(instantCodedComputeMethod, "instantCodedComputeMethod");
            // The delegate target becomes the object that the coded method is rebound to, so
            // static methods and other targets are rejected.
            Contract.Requires<ArgumentException>(instantCodedComputeMethod.Target is ITimeSeriesDependency);

            EntityCodedMethod = (ITimeSeriesDependency)instantCodedComputeMethod.Target;
            CodedComputeMethod = instantCodedComputeMethod.Method;
        }

        /// <summary>
        /// Creates a new instance from an <see cref="CodedInstantComputeMethod{TValue}"/> delegate.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The <see cref="CodedInstantComputeMethod{TValue}"/> instance.</param>
        protected TimeSeriesBase(CodedInstantComputeMethod<TValue> instantCodedComputeMethod) : this()
        {
            ValidationHelper.IsNotNull(instantCodedComputeMethod, "instantCodedComputeMethod");
            Contract.Requires<ArgumentException>(instantCodedComputeMethod.Target is ITimeSeriesDependency);

            EntityCodedMethod = (ITimeSeriesDependency)instantCodedComputeMethod.Target;
            CodedComputeMethod = instantCodedComputeMethod.Method;
        }

        /// <summary>
        /// Creates a new instance from a <see cref="PeriodicComputeMethod{TValue}"/> delegate.
        /// </summary>
        /// <param name="periodicCodedComputeMethod">The <see cref="PeriodicComputeMethod{TValue}"/> instance.</param>
        [Obsolete("Use the TimeSeriesBase(CodedPeriodicComputeMethod<TValue>, PeriodicComputeMethodConfigurationInitialization) constructor instead")]
        protected TimeSeriesBase(PeriodicComputeMethod<TValue> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization) : this()
        {
            ValidationHelper.IsNotNull(periodicCodedComputeMethod, "periodicCodedComputeMethod");
            ValidationHelper.IsNotNull(periodicConfigurationInitialization, "periodicConfigurationInitialization");
            Contract.Requires<ArgumentException>(periodicCodedComputeMethod.Target is ITimeSeriesDependency);

            EntityCodedMethod = (ITimeSeriesDependency)periodicCodedComputeMethod.Target;
            CodedComputeMethod = periodicCodedComputeMethod.Method;
            this.periodicConfigurationInitialization = periodicConfigurationInitialization;
        }

        /// <summary>
        /// Creates a new instance from a <see cref="CodedPeriodicComputeMethod{TValue}"/> delegate.
        /// </summary>
        /// <param name="periodicCodedComputeMethod">The <see cref="CodedPeriodicComputeMethod{TValue}"/> instance.</param>
        /// <param name="periodicConfigurationInitialization">
        /// The delegate that will be used to initialize the compute method configuration.
        /// </param>
        protected TimeSeriesBase(CodedPeriodicComputeMethod<TValue> periodicCodedComputeMethod,
            PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization) : this()
        {
            ValidationHelper.IsNotNull(periodicCodedComputeMethod, "periodicCodedComputeMethod");
            ValidationHelper.IsNotNull(periodicConfigurationInitialization, "periodicConfigurationInitialization");
            Contract.Requires<ArgumentException>(periodicCodedComputeMethod.Target is ITimeSeriesDependency);

            EntityCodedMethod = (ITimeSeriesDependency)periodicCodedComputeMethod.Target;
            CodedComputeMethod = periodicCodedComputeMethod.Method;
            this.periodicConfigurationInitialization = periodicConfigurationInitialization;
        }

        /// <summary>
        /// Creates a new instance from a <see cref="CodedInstantComputeMethod{TValue}"/> delegate.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The <see cref="CodedInstantComputeMethod{TValue}"/> instance.</param>
        /// <param name="instantConfigurationInitialization">
        /// The delegate that will be used to initialize the compute method configuration.
        /// </param>
        protected TimeSeriesBase(CodedInstantComputeMethod<TValue> instantCodedComputeMethod,
            InstantComputeMethodConfigurationInitialization instantConfigurationInitialization) : this()
        {
            ValidationHelper.IsNotNull(instantCodedComputeMethod, "instantCodedComputeMethod");
            ValidationHelper.IsNotNull(instantConfigurationInitialization, "instantConfigurationInitialization");
            Contract.Requires<ArgumentException>(instantCodedComputeMethod.Target is ITimeSeriesDependency );

            EntityCodedMethod = (ITimeSeriesDependency)instantCodedComputeMethod.Target;
            CodedComputeMethod = instantCodedComputeMethod.Method;
            this.instantConfigurationInitialization = instantConfigurationInitialization;
        }

        /// <summary>
        /// Gets the user validation manager associated to this instance.
        /// </summary>
        public UserValidatorManager<TValue> UserValidatorManager
        {
            get
            {
                return userValidatorManager.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the compute method is coded or created in Em2s.
        /// </summary>
        public bool IsCodedComputeMethod
        {
            get
            {
                return isCodedComputeMethod;
            }
        }

        /// <summary>
        /// Gets the link to the source.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [ExecutionPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesSource")]
        public new TimeSeriesSource<TValue> Source
        {
            get
            {
                return (TimeSeriesSource<TValue>)base.Source;
            }
            set
            {
                base.Source = value;
            }
        }

        /// <summary>
        /// Gets or sets the internal compute element that calculates the time series data samples.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesComputeMethod")]
        public ComputeMethodBase<TValue> ComputeMethod
        {
            get
            {
                return computeMethod;
            }
            set
            {
                // Ownership is moved: the old method is detached, the cached internal method is
                // dropped so it is rebuilt, and the new one points back here.
                if (computeMethod != value)
                {
                    if (computeMethod != null)
                    {
                        computeMethod.TimeSeries = null;
                    }

                    this.internalComputeMethod = null;
                    computeMethod = value;

                    if (computeMethod != null)
                    {
                        computeMethod.TimeSeries = this;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of validators.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "Validators")]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesValidators")]
        public Collection<ValidatorBase<TValue>> Validators { get; private set; }

        /// <summary>
        /// Gets or sets the gap filler.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [ExecutionPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesGapFiller")]
        public GapFillerBase<TValue> GapFiller
        {
            get
            {
                return gapFiller;
            }
            set
            {
                // Same detach and attach handling as ComputeMethod, so a gap filler points only to
                // the series that holds it.
                if (gapFiller != value)
                {
                    if (gapFiller != null)
                    {
                        gapFiller.TimeSeries = null;
                    }

                    gapFiller = value;

                    if (gapFiller != null)
                    {
                        gapFiller.TimeSeries = this;
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the associated quantity.
        /// </summary>
        /// <value>The associated quantity.</value>
        [DataMember(Name = "Quantity")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "TimeSeriesQuantity")]
        private EntityReference<Quantity> QuantityReference { get; set; }

        /// <summary>
        /// Gets or sets the associated quantity.
        /// </summary>
        /// <value>The associated quantity.</value>
        public override Quantity Quantity
        {
            get
            {
                return QuantityReference.Instance;
            }
            set
            {
                QuantityReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the quantity identifier.
        /// </summary>
        public Guid? QuantityId
        {
            get
            {
                return QuantityReference.Id;
            }
        }

        /// <summary>
        /// Gets the time of the first data sample saved (or locked).
        /// </summary>
        /// <value>
        /// The time of the first data sample saved (or locked).
        /// This value can be <c>null</c> if no data sample has been saved or locked yet.
        /// </value>
        public override DateTime? FirstDataSampleTime
        {
            get
            {
                if (Manager == null)
                {
                    throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
                }

                return AsyncHelper.RunSynchronously(() => Manager.GetPropertiesAsync<TValue>(this)).FirstDataSampleTime;
            }
        }

        /// <summary>
        /// Gets the time of the last data sample saved.
        /// </summary>
        /// <value>
        /// The time of the last data sample saved.
        /// This value can be <c>null</c> if no data sample has been saved.
        /// </value>
        public override DateTime? LastDataSampleTime
        {
            get
            {
                if (Manager == null)
                {
                    throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
                }

                return AsyncHelper.RunSynchronously(() => Manager.GetPropertiesAsync<TValue>(this)).LastDataSampleTime;
            }
        }

        /// <summary>
        /// Gets the time before which the values are considered as final.
        /// </summary>
        /// <value>
        /// The time before which the values are considered as final.
        /// This value can be <c>null</c> which means that the values are not considered as final.
        /// </value>
        [Obsolete("Consider using ITimeSeriesBase.GetLockTimeAsync(TimeSeriesDataContainer) instead if possible.")]
        public override DateTime? LockTime
        {
            get
            {
                return AsyncHelper.RunSynchronously(() => GetLockTimeAsync(null));
            }
        }

        internal override DateTime? LastComputeTime
        {
            get
            {
                if (Manager == null)
                {
                    throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
                }

                return AsyncHelper.RunSynchronously(() => Manager.GetPropertiesAsync<TValue>(this)).LastComputeTime;
            }
        }

        /// <summary>
        /// Built lazily and cached; setting ComputeMethod clears the cache. Coded methods take
        /// priority over a configured ComputeMethod.
        /// </summary>
        internal override ComputeMethodBase ComputeMethodInternal
        {
            get
            {
                if (this.internalComputeMethod == null)
                {
                    if (IsCodedComputeMethod)
                    {
                        // A coded method is periodic exactly when a periodic configuration
                        // delegate was passed at construction.
                        if (IsPeriodicCodedComputeMethod)
                        {
                            internalComputeMethod = new CodedPeriodicComputeMethodBase(this);
                        }
                        else
                        {
                            internalComputeMethod = new CodedInstantComputeMethodBase(this);
                        }
                    }
                    else if (this.ComputeMethod != null)
                    {
                        this.internalComputeMethod = this.ComputeMethod;
                        this.ComputeMethod.TimeSeries = this;
                    }
                }

                return this.internalComputeMethod;
            }
        }

        internal override IGapFiller GapFillerInternal
        {
            get
            {
                return GapFiller;
            }
        }

        internal override IReadOnlyList<IValidator> ValidatorsInternal
        {
            get
            {
                return Validators;
            }
        }

        internal override Type ValueType
        {
            get
            {
                return typeof(TValue);
            }
        }

        internal override TimeSeriesConfiguration Configuration
        {
            get
            {
                return configuration;
            }
        }

        internal override ITimeSeriesDependency EntityCodedMethodInternal
        {
            get
            {
                return EntityCodedMethod;
            }
        }

        internal override bool IsComputeMethod
        {
            get 
            {
                if (this.ComputeMethod != null)
                {
                    return true;
                }

                if (IsCodedComputeMethod)
                {
                    return true;
                }

                return false;
            }
        }

        private static TraceSource TraceSource => TimeSeriesHelper.TraceSource;

        private ITimeSeriesDependency EntityCodedMethod { get; set; }

        private MethodInfo CodedComputeMethod
        {
            get
            {
                return codedComputeMethod;
            }
            set
            {
                codedComputeMethod = value;

                if (codedComputeMethod != null)
                {
                    isCodedComputeMethod = true;
                }
                else
                {
                    isCodedComputeMethod = false;
                }
            }
        }

        private bool IsPeriodicCodedComputeMethod
        {
            get
            {
                if (periodicConfigurationInitialization != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the time before which the values are considered as final for the specified data container.
        /// </summary>
        /// <param name="container">The data container to get the lock time from.</param>
        /// <returns>
        /// A task which result is the time before which the values are considered as final (which can be <c>null</c> if the values are not considered as final.)
        /// </returns>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        public override async Task<DateTime?> GetLockTimeAsync(TimeSeriesDataContainer container, CancellationToken cancellationToken = default)
        {
            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return (await Manager.GetPropertiesAsync<TValue>(this, container, cancellationToken))?.LockTime;
        }

        /// <summary>
        /// Creates a new <see cref="DataSample"/> instance which has a missing status.
        /// </summary>
        /// <param name="time">The time of the data sample to create.</param>
        /// <returns>The new <see cref="DataSample"/> instance.</returns>
        public override DataSample CreateMissingDataSample(DateTime time)
        {
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");

            return DataSample<TValue>.CreateMissing(time);
        }

        /// <summary>
        /// Gets the data samples in the given interval using the specified query.
        /// </summary>
        /// <param name="query">The query to use to get the data samples.</param>
        /// <returns>The data samples found.</returns>
        public virtual DataSample<TValue>[] GetDataSamples(IntervalTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(query, "query");

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query)).WrapToArray();
        }

        /// <summary>
        /// Gets the data samples in the given interval using the specified query.
        /// </summary>
        /// <param name="query">The query to use to get the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data samples found.</returns>
        public virtual Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSamplesAsync(this, query, cancellationToken);
        }

        /// <summary>
        /// Gets the data samples in the given interval using the specified query and data container.
        /// </summary>
        /// <param name="query">The query to use to get the data samples.</param>
        /// <param name="dataContainer">The container to use to get the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data samples found.</returns>
        public virtual Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSamplesAsync(this, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Gets an enumeration of data samples at an exact instant using the specified query.
        /// </summary>
        /// <param name="query">THe query to use to get the data samples.</param>
        /// <returns>The array of data samples found.</returns>
        public virtual IReadOnlyList<DataSample<TValue>> GetDataSamples(InstantTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(query, "query");

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        /// <summary>
        /// Gets an enumeration of data samples at an exact instant asynchronously using the specified query.
        /// </summary>
        /// <param name="query">THe query to use to get the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data samples found.</returns>
        public virtual Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSamplesAsync(this, query, cancellationToken);
        }

        /// <summary>
        /// Gets an enumeration of data samples at an exact instant asynchronously using the specified query and data container.
        /// </summary>
        /// <param name="query">THe query to use to get the data samples.</param>
        /// <param name="dataContainer">The container to use to get the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data samples found.</returns>
        public virtual Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSamplesAsync(this, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Gets a single data sample at an exact time using the specified query.
        /// </summary>
        /// <param name="query">The query to use to get the data sample.</param>
        /// <returns>The data sample found.</returns>
        public virtual DataSample<TValue> GetDataSample(InstantTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(query, "query");
            // Only single-sample instant queries are accepted here.
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            return AsyncHelper.RunSynchronously(() => GetDataSampleAsync(query));
        }

        /// <summary>
        /// Gets a single data sample at an exact time using the specified query.
        /// </summary>
        /// <param name="query">The query to use to get the data sample.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data sample found.</returns>
        public virtual Task<DataSample<TValue>> GetDataSampleAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSampleAsync(this, query, cancellationToken);
        }

        /// <summary>
        /// Gets a single data sample at an exact time using the specified query and data container.
        /// </summary>
        /// <param name="query">The query to use to get the data sample.</param>
        /// <param name="dataContainer">The container to use to get the data sample.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the data sample found.</returns>
        public virtual Task<DataSample<TValue>> GetDataSampleAsync(InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");
            Contract.Requires<ArgumentException>(query.DataSampleCount == 1);

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            return Manager.GetDataSampleAsync(this, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Saves the data samples of type <typeparamref name="TValue"/>.
        /// </summary>
        /// <param name="dataSamples">The sequence of data sample to be saved.</param>
        /// <returns>The result of the data sample saving.</returns>
        public virtual IReadOnlyList<SavedDataSample<TValue>> SaveDataSamples(IReadOnlyCollection<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            return AsyncHelper.RunSynchronously(() => SaveDataSamplesAsync(dataSamples));
        }

        /// <summary>
        /// Saves the data samples of type <typeparamref name="TValue"/>.
        /// </summary>
        /// <param name="dataSamples">The sequence of data sample to be saved.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the result of the data sample saving.</returns>
        public virtual Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(IReadOnlyCollection<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }
            return Manager.SaveDataSamplesAsync(this, dataSamples, cancellationToken);
        }

        /// <summary>
        /// Saves the data samples of type <typeparamref name="TValue"/> into the specified data container asynchronously.
        /// </summary>
        /// <param name="dataSamples">The sequence of data sample to be saved.</param>
        /// <param name="dataContainer">The container in which to save the data sample.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>A task that represent the awaitable asynchronous operation and which result is the result of the data sample saving.</returns>
        public virtual Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(IReadOnlyCollection<DataSample<TValue>> dataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }
            return Manager.SaveDataSamplesAsync(this, dataSamples, dataContainer, cancellationToken);
        }


        /// <summary>
        /// Gets forecasts of this time series using the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the forecasts.
        /// </returns>
        public virtual Task<IReadOnlyList<ForecastData.Forecast>> GetForecastsAsync(ForecastIntervalQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }

            return ForecastDataManager.GetForecastsAsync(this, query, cancellationToken);
        }

        /// <summary>
        /// Gets forecasts of this time series in the specified lookahead forecast data container using the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="dataContainer">The lookahead forecast data container.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the forecasts.
        /// </returns>
        public virtual Task<IReadOnlyList<ForecastData.Forecast>> GetForecastsAsync(ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");


            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }

            return ForecastDataManager.GetForecastsAsync(this, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Gets a sequence of forecasted data samples using the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the sequence of forecasted data samples.
        /// </returns>
        public Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");

            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }

            return ForecastDataManager.GetDataSamplesAsync(this, query, cancellationToken);
        }

        /// <summary>
        /// Gets a sequence of forecasted data samples using the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="dataContainer">The container to use to get the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the sequence of forecasted data samples.
        /// </returns>
        public Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query, "query");
            ValidationHelper.IsNotNull(dataContainer, "dataContainer");

            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }

            return ForecastDataManager.GetDataSamplesAsync(this, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Saves the forecasted data samples in the forecast data manager asynchronously.
        /// </summary>
        /// <param name="dataSamples">The forecasted data samples to save.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the result of the forecasted data sample saving.
        /// </returns>
        public virtual Task<IReadOnlyList<SavedDataSample<TValue>>> SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> dataSamples, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }
            return ForecastDataManager.SaveDataSamplesAsync(this, dataSamples, cancellationToken);
        }

        /// <summary>
        /// Saves the forecasted data samples in the specified lookahead forecast data container asynchronously.
        /// </summary>
        /// <param name="dataSamples">The forecasted data samples to save.</param>
        /// <param name="dataContainer">The container in which to save the data samples.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation and which result is the result of the forecasted data sample saving.
        /// </returns>
        public virtual Task<IReadOnlyList<SavedDataSample<TValue>>> SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> dataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            if (ForecastDataManager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToForecastDataManager);
            }
            return ForecastDataManager.SaveDataSamplesAsync(this, dataSamples, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Locks the data sample asynchronously.
        /// </summary>
        /// <param name="timeBefore">All data samples in the time series before this time are locked and must not be changed anymore.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation.
        /// </returns>
        public override Task LockDataSamplesAsync(DateTime timeBefore, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsUtcDateTime(timeBefore, "timeBefore");
            ValidationHelper.HasNoMillisecond(timeBefore, "timeBefore");

            return UpdateLockTimeAsync(timeBefore, null, cancellationToken);
        }

        /// <summary>
        /// Locks the data sample in the specified data container asynchronously.
        /// </summary>
        /// <param name="timeBefore">All data samples in the time series before this time are locked and must not be changed anymore.</param>
        /// <param name="container">The container in which the data sample shall be locked.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation.
        /// </returns>
        public override Task LockDataSamplesAsync(DateTime timeBefore, TimeSeriesDataContainer container, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsUtcDateTime(timeBefore, "timeBefore");
            ValidationHelper.HasNoMillisecond(timeBefore, "timeBefore");

            return UpdateLockTimeAsync(timeBefore, container, cancellationToken);
        }

        /// <summary>
        /// Unlocks the data sample asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation.
        /// </returns>
        public override Task UnlockDataSamplesAsync(CancellationToken cancellationToken = default)
        {
            return UpdateLockTimeAsync(null, null, cancellationToken);
        }

        /// <summary>
        /// Unlocks the data sample in the specified data container asynchronously.
        /// </summary>
        /// <param name="container">The container in which the data sample shall be unlocked.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the asynchronous operation.</param>
        /// <returns>
        /// A task that represent the awaitable asynchronous operation.
        /// </returns>
        public override Task UnlockDataSamplesAsync(TimeSeriesDataContainer container, CancellationToken cancellationToken = default)
        {
            return UpdateLockTimeAsync(null, container, cancellationToken);
        }

        internal override ITimeSeriesDataSample CreateTimeSeriesDataSample(DataSample dataSample)
        {
            Contract.Assert(dataSample != null);

            return createTimeSeriesDataSample(this, dataSample);
        }

        internal override DataSample GetDataSampleInternal(InstantTimeSeriesQuery query)
        {
            return GetDataSample(query);
        }

        internal override DataSample[] GetDataSamplesInternal(IntervalTimeSeriesQuery query)
        {
            DataSample[] result = GetDataSamples(query);
            return result;
        }

        internal override IReadOnlyList<DataSample> GetForecastDataSamplesInternal(TimeSeriesForecastDataIntervalQuery query)
        {
            ValidationHelper.IsNotNull(query, "query");

            // No check for a missing forecast manager here; a null result becomes an empty array.
            var forecastDataSamples = AsyncHelper.RunSynchronously(() => ForecastDataManager.GetDataSamplesAsync(this, query));

            if (forecastDataSamples == null)
            {
                return Array.Empty<DataSample>();
            }

            return forecastDataSamples.DataSamples;
        }

        internal virtual IList<DataSample<TValue>> SaveDataSamplesInternal(IList<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.AllItemsAreNotNull(dataSamples, "dataSamples");

            return SaveDataSamples(dataSamples.AsReadOnlyList())
                .Select(sd => sd.Final)
                .ToList();
        }

        internal virtual IList<DataSample<TValue>> SaveForecastDataSamplesInternal(ForecastDataSamples<TValue> forecastDataSamples)
        {
            ValidationHelper.IsNotNull(forecastDataSamples, "forecastDataSamples");

            return AsyncHelper.RunSynchronously(() => SaveForecastDataSamplesAsync(forecastDataSamples))
                .Select(sd => sd.Final)
                .ToList();
        }

        internal override void Save(DateTime? lastComputeTime)
        {
            ValidationHelper.IsUtcDateTime(lastComputeTime, "lastComputeTime");
            ValidationHelper.HasNoMillisecond(lastComputeTime, "lastComputeTime");

            // Saving the compute time also reads and rewrites the current lock time, because both
            // properties are stored together.
            var properties = new TimeSeriesPersistableProperties(lastComputeTime, LockTime);

            AsyncHelper.RunSynchronously(() => Manager.SavePropertiesAsync<TValue>(this, properties));
        }

        internal override TimeSeriesInputsDataSamples GetInputDataSamples(InputsTimeSeriesQuery query, IInputsTimeSeries timeSeries, ITimeSeriesObject @object)
        {
            var inputDataSamples = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();
            IReadOnlyCollection<IInputTimeSeries> targetInputs = timeSeries.Inputs.Where(input => input.Object == @object).ToArray();

            if (targetInputs.Count > 0)
            {
                if (@object.Configuration is PeriodicComputeMethodConfiguration configuration)
                {
                    foreach (var input in targetInputs)
                    {
                        var windowConfiguration = input.Object.Configuration.GetInputWindow(input.TimeSeries);
                        // For periodic configurations the window is aligned to period boundaries:
                        // the first period is moved back by the before duration and the last
                        // period forward by the after duration, on the configuration's calendar.
                        var start = configuration.GetFirstPeriod(query.StartTime, query.EndTime, query.IncludeIncompleteLastPeriodIfNotConfigured).Value;
                        start = configuration.Calendar.Add(start, -windowConfiguration.BeforeDuration);
                        var end = configuration.GetLastPeriod(query.StartTime, query.EndTime, query.IncludeIncompleteLastPeriodIfNotConfigured).Value;
                        end = configuration.Calendar.Add(end, windowConfiguration.AfterDuration);

                        // Samples carry whole seconds only, so moving the start one second later
                        // drops the sample at the start.
                        if (!windowConfiguration.IncludeBeginningDataSample)
                        {
                            start = start.AddSeconds(1);
                        }

                        var inputQuery = new IntervalInputTimeSeriesQuery(start, end,
                            windowConfiguration.IncludeBeginningDataSample, windowConfiguration.IncludeEndingDataSample);

                        // Add throws if two inputs of the object name the same time series.
                        inputDataSamples.Add(input.TimeSeries, input.Repository.GetDataSamples(inputQuery));
                    }
                }
                else
                {
                    foreach (var input in targetInputs)
                    {
                        var window = input.Object.Configuration.GetInputWindow(input.TimeSeries);
                        // Non-periodic windows extend the query directly and clamp at
                        // DateTime.MinValue and MaxValue instead of overflowing; the start sample
                        // is always included.
                        var start = query.StartTime.SubtractWithoutExceedMinValue(window.GetBeforeDuration(query.StartTime));
                        var end = query.EndTime.AddWithoutExceedMaxValue(window.GetAfterDuration(query.EndTime));
                        var inputQuery = new IntervalInputTimeSeriesQuery(start, end,
                            true, window.IncludeEndingDataSample);

                        inputDataSamples.Add(input.TimeSeries, input.Repository.GetDataSamples(inputQuery));
                    }
                }
            }

            return new TimeSeriesInputsDataSamples(inputDataSamples);
        }

        internal override IReadOnlyList<DataSample> ExecuteWorkflow(IEnumerable<DataSample> dataSamples,
            IInputsTimeSeries inputsTimeSeries, FiniteIntervalTime intervalTime,
            IComputeManagerTimeSeriesManager timeSeriesManager,
            ITimeSeriesDataSamplesValidationWorkflowContext context,
            bool saveInitialDataSamples)
        {
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");
            ValidationHelper.IsNotNull(inputsTimeSeries, "inputsTimeSeries");
            ValidationHelper.IsNotNull(intervalTime, "intervalTime");
            ValidationHelper.IsNotNull(timeSeriesManager, "timeSeriesManager");
            ValidationHelper.IsNotNull(context, "context");

            IList<DataSample<TValue>> correctedSamples;

            // Workflow validation runs when there is no source or the source asks for it;
            // otherwise samples pass straight to alarms and the event.
            if (Source == null || Source.ExecuteWorkflowValidation)
            {
                if (saveInitialDataSamples)
                {
                    // When requested, the initial samples are saved first and the saved versions
                    // are validated, not the raw input.
                    correctedSamples = timeSeriesManager.SaveDataSamples(this, dataSamples.Cast<DataSample<TValue>>().ToArray());
                }
                else
                {
                    correctedSamples = dataSamples.Cast<DataSample<TValue>>().ToList();
                }

                // Order matters: validation, then gap filling, then user validation, each working
                // on the previous step's output, so later steps see corrected and reconstructed
                // values.
                var result = ExecuteValidation(correctedSamples, inputsTimeSeries, intervalTime, timeSeriesManager);
                correctedSamples = result.Samples;

                // A replacement function that fired during validation replaces the ordinary gap
                // filling for the whole batch, not just for the affected samples.
                if (!result.ReplacementFunctionTriggered)
                {
                    correctedSamples = ExecuteGapFilling(GapFiller, correctedSamples, inputsTimeSeries, intervalTime, timeSeriesManager);
                }

                correctedSamples = ExecuteUserValidation(correctedSamples, timeSeriesManager);
            }
            else
            {
                correctedSamples = dataSamples.Cast<DataSample<TValue>>().ToArray();
            }

            // Alarms and the processed event run on the final corrected samples in both branches.
            RaiseAlarms(correctedSamples, context);
            OnDataSamplesProcessed(new DataSamplesEventArgs<TValue>(correctedSamples));
            // This cast succeeds only if the list also implements IReadOnlyList; the List and
            // array built in this method do.
            return (IReadOnlyList<DataSample>)correctedSamples;
        }

        internal override void Initialize(IReadOnlyList<TimeSeriesBase> inputTimeSeries)
        {
            // The configuration is built before the parts are initialized and frozen only after
            // Check, so parts can still fill it while initializing.
            configuration = new TimeSeriesConfiguration(this, inputTimeSeries);

            // Only a compute method already built through ComputeMethodInternal is initialized
            // here; if none has been read yet, none is initialized.
            if (this.internalComputeMethod != null)
            {
                this.internalComputeMethod.Initialize(configuration.ComputeMethod);
            }

            for (int index = 0; index < Validators.Count; index++)
            {
                // The configuration validators are matched by index, so they must be in the same
                // order and count as Validators.
                Validators[index].Initialize(configuration.Validators[index]);
            }

            if (GapFiller != null)
            {
                GapFiller.Initialize(configuration.GapFiller);
            }

            configuration.Check();
            configuration.Freeze();

            OnInitialize();
        }

        /// <summary>
        /// Called when the time series has been saved during the configuration persist.
        /// </summary>
        /// <param name="context">The context.</param>
        protected internal override void OnSaved(EntitySavedContext context)
        {
            base.OnSaved(context);

            if (ComputeMethod == null)
            {
                return;
            }

            // Dependencies are stored only in stateless configurations and only for configured
            // compute methods, not coded ones.
            if (!context.GetService<IConfiguration>().IsStateless())
            {
                return;
            }

            var dependencies = GetDependencies().ToArray();

            if (dependencies.Length > 0)
            {
                AsyncHelper.RunSynchronously(async () =>
                {
                    var serviceProvider = context.GetService<System.IServiceProvider>();
                    var currentConfigurationVersion = serviceProvider.GetRequiredService<IConfigurationVersionManager>().GetCurrent();
                    var applicationContext = new ConfigurationApplicationContext(serviceProvider, currentConfigurationVersion);

                    using (var scope = applicationContext.CreateApplicationContextScope())
                    {
                        var dependenciesRepository = scope.ServiceProvider.GetRequiredService<ITimeSeriesDependenciesRepository>();

                        // Null dependencies are skipped; only their ids are stored.
                        await dependenciesRepository.UpdateTimeSeriesDependencies(Id,
                            dependencies.Where(d => d != null).Select(d => d.Id));
                    }
                });
            }
        }

        private IEnumerable<TimeSeriesBase> GetDependencies()
        {
            foreach (var dependency in ComputeMethod.GetDependencies())
            {
                yield return dependency;
            }
        }

        /// <summary>
        /// Called when the time series has been initialized.
        /// </summary>
        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Raises the <see cref="DataSamplesProcessed" /> event.
        /// </summary>
        /// <param name="e">An <see cref="DataSamplesEventArgs{TValue}" /> instance that contains the event data.</param>
        protected virtual void OnDataSamplesProcessed(DataSamplesEventArgs<TValue> e)
        {
            // The handler is read twice, so a handler removed on another thread between the check
            // and the call can cause a NullReferenceException.
            if (DataSamplesProcessed != null)
            {
                DataSamplesProcessed(this, e);
            }
        }

        /// <summary>
        /// Called when the object has been validated but before it is saved.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // A non-coded series needs exactly one of ComputeMethod and Source; a coded series
            // must have neither.
            if (!IsCodedComputeMethod)
            {
                if (ComputeMethod == null && Source == null)
                {
                    context.AddError(TimeSeriesUIResources.TimeSeriesSourceOrComputeNotExists);
                }
                else if (ComputeMethod != null && Source != null)
                {
                    context.AddError(TimeSeriesUIResources.TimeSeriesSourceAndComputeSpecifiedSameTime);
                }
            }
            else if (ComputeMethod != null || Source != null)
            {
                context.AddError(TimeSeriesUIResources.TimeSeriesCodedComputeMethodSourceOrComputeDefined);
            }
        }

        /// <summary>
        /// Called when the object has been validated and is ready to be persisted.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <remarks>
        /// Validation should be done when this method is called because the object has not been persisted yet.
        /// </remarks>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            if (ComputeMethod != null)
            {
                ComputeMethod.Validate(context);
            }

            foreach (var validator in Validators)
            {
                validator.Validate(context);
            }

            if (Source != null)
            {
                Source.Validate(context);
            }

            base.OnValidate(context);
        }

        /// <summary>
        /// Called when the time series has been deleted during the configuration persist.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void OnDelete(EntityDeletionContext context)
        {
            base.OnDelete(context);

            if (!context.GetService<IConfiguration>().IsStateless())
            {
                return;
            }

            AsyncHelper.RunSynchronously(async () =>
            {
                var serviceProvider = context.GetService<System.IServiceProvider>();
                var currentConfigurationVersion = serviceProvider.GetRequiredService<IConfigurationVersionManager>().GetCurrent();
                var applicationContext = new ConfigurationApplicationContext(serviceProvider, currentConfigurationVersion);

                using (var scope = applicationContext.CreateApplicationContextScope())
                {
                    var dependenciesRepository = scope.ServiceProvider.GetRequiredService<ITimeSeriesDependenciesRepository>();

                    await dependenciesRepository.DeleteTimeSeriesDependenciesAsync(Id);
                }
            });
        }

        /// <summary>
        /// Matches by exact time; a sample at a time not yet present is appended, so the list can
        /// grow and its order is not kept.
        /// </summary>
        private static void AddOrReplaceDataSamplesWithSameTime(IList<DataSample<TValue>> dataSamples, IEnumerable<DataSample<TValue>> dataSamplesToAdd)
        {
            foreach (DataSample<TValue> dataSampleToAdd in dataSamplesToAdd)
            {
                var index = dataSamples.IndexOf(ds => ds.Time == dataSampleToAdd.Time);

                if (index != null)
                {
                    dataSamples[index.Value] = dataSampleToAdd;
                }
                else
                {
                    dataSamples.Add(dataSampleToAdd);
                }
            }
        }

        private Task UpdateLockTimeAsync(DateTime? time, TimeSeriesDataContainer container, CancellationToken cancellationToken)
        {
            if (Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            // Changing the lock reads LastComputeTime synchronously and writes it back with the
            // new lock time; null unlocks.
            var properties = new TimeSeriesPersistableProperties(LastComputeTime, time);

            return Manager.SavePropertiesAsync<TValue>(this, properties, container, cancellationToken);
        }

        private void RaiseAlarms(IEnumerable<DataSample<TValue>> dataSamples, ITimeSeriesDataSamplesValidationWorkflowContext context)
        {
            if (Alarms.Count > 0)
            {
                foreach (var dataSample in dataSamples)
                {
                    foreach (var alarm in Alarms)
                    {
                        alarm.Validate(dataSample, context);
                    }
                }
            }
        }

        /// <summary>
        /// With no validators the samples are returned as they are and no replacement is reported.
        /// </summary>
        private ValidationResult ExecuteValidation(IList<DataSample<TValue>> dataSamples, IInputsTimeSeries inputsTimeSeries, FiniteIntervalTime intervalTime, IComputeManagerTimeSeriesManager timeSeriesManager)
        {
            if (Validators.Count == 0)
            {
                return new ValidationResult(dataSamples);
            }

            IList<DataSample<TValue>> changedDataSamples = new List<DataSample<TValue>>();
            var samplesToAdd = ValidateSampleAllSamples(dataSamples, inputsTimeSeries, intervalTime, timeSeriesManager, changedDataSamples);

            if (changedDataSamples.Count > 0)
            {
                // Changed samples are saved in one call, and the saved versions replace the
                // entries with the same time.
                IList<DataSample<TValue>> addedSamples = timeSeriesManager.SaveDataSamples(this, changedDataSamples);
                AddOrReplaceDataSamplesWithSameTime(dataSamples, addedSamples);
            }

            return new ValidationResult(dataSamples, samplesToAdd);
        }

        /// <returns>true if a replacement function has been triggered, false otherwise</returns>
        private bool ValidateSampleAllSamples(IList<DataSample<TValue>> dataSamples, IInputsTimeSeries inputsTimeSeries,
            FiniteIntervalTime intervalTime, IComputeManagerTimeSeriesManager timeSeriesManager,
            IList<DataSample<TValue>> changedDataSamples)
        {
            bool replacementFunctionTriggered = false;
            var dataSamplesInValidationSession = new List<DataSample<TValue>>();

            // Samples already invalid are not validated again, but still enter every validator's
            // cache so later samples can see them.
            for (var i = 0; i < dataSamples.Count; i++)
            {
                if (!dataSamples[i].IsValid)
                {
                    // The lambda captures i, but ForEach runs at once, so each call sees the
                    // current index.
                    Validators.ForEach(validator => validator.AddInCache(dataSamples[i]));

                    continue;
                }

                var validationResult = ValidateDataSample(dataSamples[i], inputsTimeSeries, intervalTime,
                    timeSeriesManager, dataSamplesInValidationSession);

                // The session keeps each validated sample so replacement functions for later
                // samples can use earlier results from the same batch.
                dataSamplesInValidationSession.Add(validationResult.FinalSample);

                if (validationResult.HasTriggeredValidators)
                {
                    // Only samples that failed a validator are replaced and reported as changed;
                    // passing samples stay untouched in the list.
                    dataSamples[i] = validationResult.FinalSample;
                    // On a changed sample the validators' caches get it twice: the validated value
                    // here and the final value after the check below.
                    Validators.ForEach(val => val.AddInCache(dataSamples[i]));

                    if (validationResult.FlagAsInvalid)
                    {
                        // If no replacement function repaired the sample, it is rebuilt as
                        // invalid, with one tag per failed validator type name.
                        var builder = dataSamples[i].Create().Invalid();

                        foreach (string type in validationResult.FailedValidatorTypes)
                        {
                            builder.WithTag(type);
                        }

                        dataSamples[i] = builder;
                    }

                    changedDataSamples.Add(dataSamples[i]);

                    // Once true, the flag stays true for the rest of the batch.
                    if (!replacementFunctionTriggered)
                    {
                        replacementFunctionTriggered = validationResult.HasTriggeredGapFillers;
                    }
                }

                Validators.ForEach(validator => validator.AddInCache(dataSamples[i]));
            }
            return replacementFunctionTriggered;
        }

        private TimeSeriesValidatorResult<TValue> ValidateDataSample(DataSample<TValue> dataSample,
            IInputsTimeSeries inputsTimeSeries, FiniteIntervalTime intervalTime,
            IComputeManagerTimeSeriesManager timeSeriesManager,
            IList<DataSample<TValue>> dataSamplesInValidationSession)
        {
            var sampleToValidate = dataSample;
            var validatorResult = new TimeSeriesValidatorResult<TValue>();
            bool flagAsInvalid = false;

            foreach (var validator in Validators)
            {
                // Inputs are fetched per validator for the single instant of the sample, each with
                // that validator's own input window.
                var inputDataSamples = GetInputDataSamples(
                    new InputsTimeSeriesQuery(sampleToValidate.Time, sampleToValidate.Time), inputsTimeSeries,
                    validator);

                var monoSample = new List<DataSample<TValue>> { sampleToValidate };
                var context = DummyValidationContext.Instance;

#pragma warning disable CS0612 // Type or member is obsolete
                if (!validator.ValidateInternal(inputDataSamples, new DataSampleValidation<TValue>(sampleToValidate), context))
#pragma warning restore CS0612 // Type or member is obsolete
                {
                    // The sample is marked not valid before the replacement function runs, so the
                    // filler treats it as a gap.
                    flagAsInvalid = true;
                    sampleToValidate = sampleToValidate.Create().WithValidity(false);
                    monoSample[0] = sampleToValidate;

                    if (validator.HasReplacementFunction())
                    {
                        var correctedSample = ExecuteGapFilling(validator.ReplacementFunction, monoSample,
                            inputsTimeSeries, intervalTime, timeSeriesManager,
                            dataSamplesInValidationSession?.Where(s => s.Time != sampleToValidate.Time))
                            .FirstOrDefault();

                        // A repaired sample clears the invalid flag and becomes the input for the
                        // next validator; the failure is still recorded.
                        if (correctedSample != null)
                        {
                            flagAsInvalid = false;
                            sampleToValidate = correctedSample;
                        }
                    }

                    // A failure is recorded even when repaired, so HasTriggeredValidators is true
                    // and the sample is saved as changed.
                    validatorResult.AddFailedValidator(validator.GetType().Name, 
                        validator.ReplacementFunction?.GetType().Name);
                }
            }

            validatorResult.FinalSample = sampleToValidate;
            validatorResult.FlagAsInvalid = flagAsInvalid;
            return validatorResult;
        }

        private IList<DataSample<TValue>> ExecuteUserValidation(IList<DataSample<TValue>> dataSamples,
            IComputeManagerTimeSeriesManager timeSeriesManager)
        {
            if (UserValidatorManager.Validators.Count == 0)
            {
                return dataSamples;
            }

            IList<DataSample<TValue>> changedDataSamples = new List<DataSample<TValue>>();

            for (int i = 0; i < dataSamples.Count; i++)
            {
                var result = UserValidatorManager.Validate(dataSamples[i]);

                if (result != null)
                {
                    // A user validator result is restamped with status User and tagged with the
                    // validator name; a null result leaves the sample as it is.
                    var sample = result.DataSample.Create()
                        .WithStatus(DataSampleStatus.User)
                        .WithTag(result.UserValidatorName);

                    changedDataSamples.Add(sample);
                }
            }

            if (changedDataSamples.Count > 0)
            {
                IList<DataSample<TValue>> addedSamples = timeSeriesManager.SaveDataSamples(this, changedDataSamples);
                AddOrReplaceDataSamplesWithSameTime(dataSamples, addedSamples);
            }

            return dataSamples;
        }

        private TimeSeriesInputsDataSamples ReplaceInputDataSamples(TimeSeriesInputsDataSamples inputsDataSamples, IList<DataSample<TValue>> dataSamples)
        {
            // Only applies when this series is among its own inputs; otherwise the input set is
            // returned unchanged.
            if (inputsDataSamples.DataSamples.ContainsKey(this))
            {
                var samplesToAdd = new TimeValuesCollection<DataSample<TValue>>(
                    inputsDataSamples.DataSamples[this].Cast<DataSample<TValue>>().Select(
                    dataSample => new KeyValuePair<DateTime, DataSample<TValue>>(dataSample.Time, dataSample)));

                foreach (var dataSample in dataSamples)
                {
                    // Removing every entry at the time before adding keeps at most one sample per
                    // time for this series in the input view.
                    samplesToAdd.Remove(dataSample.Time, _ => true);
                    samplesToAdd.Add(dataSample.Time, dataSample);
                }

                // A new dictionary is built instead of mutating the original, so the caller's
                // input set is left untouched.
                var samples = inputsDataSamples.DataSamples
                    .Where(ds => ds.Key != this)
                    .ToDictionary(ds => ds.Key, ds => ds.Value);
                samples.Add(this, samplesToAdd.ToArray());
                inputsDataSamples = new TimeSeriesInputsDataSamples(samples);
            }

            return inputsDataSamples;
        }

        private IList<DataSample<TValue>> ExecuteGapFilling(GapFillerBase<TValue> targetGapFiller,
            IList<DataSample<TValue>> dataSamples, IInputsTimeSeries inputsTimeSeries,
            FiniteIntervalTime intervalTime, IComputeManagerTimeSeriesManager timeSeriesManager,
            IEnumerable<DataSample<TValue>> dataSamplesInValidationSession = null)
        {
            if (targetGapFiller == null)
            {
                return dataSamples;
            }

            var inputDataSamples = GetInputDataSamples(new InputsTimeSeriesQuery(intervalTime.Start, intervalTime.End),
                inputsTimeSeries, targetGapFiller);

            if (dataSamplesInValidationSession != null)
            {
                // Session samples are applied first and the current batch second, so when both
                // hold the same time the batch value wins.
                inputDataSamples = ReplaceInputDataSamples(inputDataSamples, dataSamplesInValidationSession.ToList());
            }

            inputDataSamples = ReplaceInputDataSamples(inputDataSamples, dataSamples);

#pragma warning disable CS0612 // Type or member is obsolete
            // The gap filler receives the merged input view built above, so it sees this series'
            // current candidate values instead of the stored ones; without the two replacements it
            // would reconstruct from stale data.
            var replacementSamples = targetGapFiller.GapFillInternal(inputDataSamples, new DataSamplesGapFilling<TValue>(dataSamples.ToArray(), intervalTime), DummyGapFillingContext.Instance).ToList();
#pragma warning restore CS0612 // Type or member is obsolete

            if (replacementSamples?.Count > 0)
            {
                for (int i = 0; i < replacementSamples.Count; i++)
                {
                    // Every reconstructed sample is forced to status Reconstructed and quality
                    // Doubtful, whatever the gap filler returned, and is added to the filler's
                    // cache before saving.
                    replacementSamples[i] = replacementSamples[i].Create().WithStatus(DataSampleStatus.Reconstructed).WithQuality(DataSampleQuality.Doubtful);
                    targetGapFiller.AddInCache(replacementSamples[i]);
                }

                // The saved result, not the gap filler output, is merged back, because the manager
                // may alter samples while saving; merging replaces by time and appends samples at
                // new times.
                IList<DataSample<TValue>> correctedSamples = timeSeriesManager.SaveDataSamples(this, replacementSamples);
                AddOrReplaceDataSamplesWithSameTime(dataSamples, correctedSamples);
            }

            return dataSamples;
        }

        /// <summary>
        /// Deserialization bypasses the collection hooks, so each validator's back reference is
        /// restored here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if(Validators != null)
            {
                foreach(var validator in Validators)
                {
                    validator.TimeSeries = this;
                }
            }
        }

        [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
        private sealed class CodedInstantComputeMethodBase : InstantComputeMethodBase<TValue>
        {
            private readonly CodedInstantComputeMethod<TValue> instantComputeMethod;
            private readonly InstantComputeMethod<TValue> oldInstantComputeMethod;

            public CodedInstantComputeMethodBase(TimeSeriesBase<TValue> timeSeries)
            {
                ValidationHelper.IsNotNull(timeSeries, "timeSeries");

                TimeSeries = timeSeries;
                // The last argument false makes CreateDelegate return null instead of throwing
                // when the method does not match the obsolete delegate signature; the newer
                // signature is tried next.
                oldInstantComputeMethod = (InstantComputeMethod<TValue>)Delegate.CreateDelegate(
                    typeof(InstantComputeMethod<TValue>), timeSeries.EntityCodedMethod, timeSeries.CodedComputeMethod,
                    false);
                if (oldInstantComputeMethod != null)
                {
                    instantComputeMethod = OldCompute;
                    return;
                }
                // Without the false argument this throws when the method matches neither
                // signature.
                instantComputeMethod = (CodedInstantComputeMethod<TValue>)Delegate.CreateDelegate(
                    typeof(CodedInstantComputeMethod<TValue>), timeSeries.EntityCodedMethod,
                    timeSeries.CodedComputeMethod);
            }

            public override string ToString()
            {
                return TimeSeries.CodedComputeMethod.Name;
            }

            public override DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
            {
                return instantComputeMethod(dataSamples, time, context);
            }

            protected override void OnInitialize(IInstantComputeMethodConfiguration configuration)
            {
                // Instant coded series may have no initialization delegate, so the call is skipped
                // when it is missing.
                TimeSeries.instantConfigurationInitialization?.Invoke(configuration);
            }
            private DataSample<TValue> OldCompute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
            {
                // The obsolete signature takes no context, so the samples are rewrapped and the
                // context is dropped.
                return oldInstantComputeMethod(new TimeSeriesInputsDataSample(dataSamples.DataSamples), time);
            }
        }

        [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
        private sealed class CodedPeriodicComputeMethodBase : PeriodicComputeMethodBase<TValue>
        {
            private readonly CodedPeriodicComputeMethod<TValue> periodicComputeMethod;
            private readonly PeriodicComputeMethod<TValue> oldPeriodicComputeMethod;

            public CodedPeriodicComputeMethodBase(TimeSeriesBase<TValue> timeSeries)
            {
                ValidationHelper.IsNotNull(timeSeries, "timeSeries");

                TimeSeries = timeSeries;
                oldPeriodicComputeMethod = (PeriodicComputeMethod<TValue>)Delegate.CreateDelegate(typeof(PeriodicComputeMethod<TValue>), timeSeries.EntityCodedMethod, timeSeries.CodedComputeMethod, false);
                if (oldPeriodicComputeMethod != null)
                {
                    periodicComputeMethod = OldCompute;
                    return;
                }
                periodicComputeMethod = (CodedPeriodicComputeMethod<TValue>)Delegate.CreateDelegate(typeof(CodedPeriodicComputeMethod<TValue>), timeSeries.EntityCodedMethod, timeSeries.CodedComputeMethod);
            }

            public override DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext computeContext)
            {
                return periodicComputeMethod(dataSamples, time, computeContext);
            }

            public override string ToString()
            {
                return TimeSeries.CodedComputeMethod.Name;
            }

            protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
            {
                ValidationHelper.IsNotNull(configuration, "configuration");

                // Periodic coded series always come from a constructor that requires this
                // delegate, so it is called without a null check.
                TimeSeries.periodicConfigurationInitialization(configuration);
            }
            private DataSample<TValue> OldCompute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
            {
                return oldPeriodicComputeMethod(dataSamples, time);
            }
        }

        private sealed class TimeSeriesPersistableProperties : ITimeSeriesPersistableProperties
        {
            /// <summary>
            /// Both times may be null; non-null values must be UTC with no milliseconds.
            /// </summary>
            public TimeSeriesPersistableProperties(DateTime? lastComputeTime, DateTime? lockTime)
            {
                ValidationHelper.IsUtcDateTime(lastComputeTime, "lastComputeTime");
                ValidationHelper.HasNoMillisecond(lastComputeTime, "lastComputeTime");
                
                ValidationHelper.IsUtcDateTime(lockTime, "lockTime");
                ValidationHelper.HasNoMillisecond(lockTime, "lockTime");
                
                LastComputeTime = lastComputeTime;
                LockTime = lockTime;
            }

            public DateTime? LastComputeTime { get; }

            public DateTime? LockTime { get; }
        }

        private sealed class ValidatorsCollection : NonNullItemCollection<ValidatorBase<TValue>>
        {
            private readonly TimeSeriesBase<TValue> timeSeries;

            public ValidatorsCollection()
            {
            }

            public ValidatorsCollection(TimeSeriesBase<TValue> timeSeries)
            {
                this.timeSeries = timeSeries;
            }

            /// <summary>
            /// The back reference is set after the base insert, which rejects null items before
            /// they are used.
            /// </summary>
            protected override void InsertItem(int index, ValidatorBase<TValue> item)
            {
                base.InsertItem(index, item);

                item.TimeSeries = timeSeries;
            }

            /// <summary>
            /// The item is read before removal so it can be detached afterwards.
            /// </summary>
            protected override void RemoveItem(int index)
            {
                ValidatorBase<TValue> removedItem = this[index];

                base.RemoveItem(index);

                removedItem.TimeSeries = null;
            }

            protected override void SetItem(int index, ValidatorBase<TValue> item)
            {
                base.SetItem(index, item);

                item.TimeSeries = timeSeries;
            }
        }

        private sealed class ValidationResult
        {
            public ValidationResult(IList<DataSample<TValue>> samples, bool replacementFunctionTriggered = false)
            {
                Samples = samples;
                ReplacementFunctionTriggered = replacementFunctionTriggered;
            }


            public IList<DataSample<TValue>> Samples { get; }

            public bool ReplacementFunctionTriggered { get; }
        }

        private sealed class TimeSeriesValidatorResult<TSampleValue>
        {
            private readonly List<string> failedValidators = new List<string>();
            private readonly List<string> triggeredGapFillers = new List<string>();

            internal TimeSeriesValidatorResult()
            {
                FailedValidatorTypes = new ReadOnlyCollection<string>(failedValidators);
                TriggeredGapFiller = new ReadOnlyCollection<string>(triggeredGapFillers);
            }

            public IReadOnlyCollection<string> FailedValidatorTypes { get; }

            public IReadOnlyCollection<string> TriggeredGapFiller { get; }

            public DataSample<TSampleValue> FinalSample { get; set; }

            public bool FlagAsInvalid { get; set; }

            public bool HasTriggeredGapFillers
            {
                get
                {
                    return TriggeredGapFiller.Count > 0;
                }
            }

            public bool HasTriggeredValidators
            {
                get
                {
                    return FailedValidatorTypes.Count > 0;
                }
            }

            internal void AddFailedValidator(string validatorType, string triggeredGapFillerType)
            {
                failedValidators.Add(validatorType);
                if (!string.IsNullOrEmpty(triggeredGapFillerType))
                {
                    // The list holds the validator type name, not the gap filler name; only its
                    // count is read, through HasTriggeredGapFillers.
                    triggeredGapFillers.Add(validatorType);
                }
            }
        }
    }
}
