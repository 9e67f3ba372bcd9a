using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// <para>Represents the base class for time series.</para>
    /// <para>
    /// Time series must be added to the
    /// <see cref="ITimeSeriesManager.TimeSeries">
    /// TimeSeries collection
    /// </see>
    /// of an existing
    /// <see cref="TimeSeriesManager"/> object then saved using the
    /// <see cref="ITimeSeriesManager.SaveChangesAsync(CancellationToken)">
    /// SaveChangesAsync
    /// </see>
    /// method of the <see cref="TimeSeriesManager"/> in order to be ready to
    /// use.
    /// </para>
    /// </summary>
    [DataContract(Name = nameof(TimeSeriesBase), Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract class TimeSeriesBase : EntityBase, ITimeSeriesBase
    {
        /// <summary>Entity store.</summary>
        private IEntityStore entityStore;

        /// <summary>Forecast data manager.</summary>
        private ITimeSeriesForecastDataManager forecastDataManager;

        /// <summary>Time series manager.</summary>
        private ITimeSeriesManager manager;

        /// <summary>Time series alarms.</summary>
        private AlarmsCollection alarms;

        /// <summary>Time series source.</summary>
        private TimeSeriesSource source;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesBase"/> class.
        /// </summary>
        internal TimeSeriesBase()
        {
            // The collection is created with this instance so that every alarm added later points
            // back to this series.
            this.alarms = new AlarmsCollection(this);
        }

        #region ITimeSeriesBase

        /// <summary>
        /// <para>Gets or sets a value indicating whether
        /// this <see cref="TimeSeriesBase"/> should be treated as inactive or
        /// not by the Calculate Actual Values service.</para>
        /// </summary>
        /// <value>
        /// If <see langword="true"/>, this <see cref="TimeSeriesBase"/> should be
        /// treated as inactive; otherwise, <see langword="false"/>.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesIsDisabled))]
        public bool IsDisabled { get; set; }

        /// <summary>
        /// <para>Gets the quantity of data samples at this
        /// <see cref="TimeSeriesBase"/>.</para>
        /// </summary>
        /// <value>
        /// <para>If a source was assigned to this <see cref="TimeSeriesBase"/>,
        /// the quantity of data samples of this <see cref="TimeSeriesBase"/>
        /// object, otherwise, <see langword="null"/>.
        /// </para>
        /// </value>
        public abstract Quantity Quantity { get; set; }

        /// <summary>
        /// <para>Gets the sampling interval at this
        /// <see cref="TimeSeriesBase"/>.</para>
        /// </summary>
        /// <value>
        /// <para>If a source was assigned to this <see cref="TimeSeriesBase"/>,
        /// the sampling interval of this <see cref="TimeSeriesBase"/> object,
        /// otherwise, <see langword="null"/>.
        /// </para>
        /// </value>
        public TimeSpan? SamplingInterval => this.source?.SamplingInterval;

        /// <summary>
        /// <para>Gets or sets the time series source.</para>
        /// </summary>
        /// <value>Time series source. The default value is <see langword="null"/>.</value>
        /// <remarks>
        /// <para>
        /// Only if a time series source is defined, the compute method will be
        /// ignored when running the hourly process.
        /// </para>
        /// </remarks>
        public TimeSeriesSource Source
        {
            get
            {
                return this.source;
            }

            set
            {
                // Setting the same source again does nothing, which avoids detaching and
                // reattaching it.
                if (this.source != value)
                {
                    // The previous source is detached first so that it no longer points back at
                    // this series.
                    if (this.source != null)
                    {
                        this.source.TimeSeries = null;
                    }

                    this.source = value;

                    if (this.source != null)
                    {
                        // Keeps the link in both directions: the new source's TimeSeries points
                        // back at this series.
                        this.source.TimeSeries = this;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the source suitable for display.
        /// </summary>
        public LocalizableString SourceDisplayName
        {
            get
            {
                // A series with no source is shown as calculated.
                if (this.Source == null)
                {
                    return LocalizableString.FromString(TimeSeriesUIResources.Calculated);
                }

                return this.source.DisplayName;
            }
        }

        #region Alarm

        /// <summary>
        /// Gets the time series alarms.
        /// </summary>
        [DataMember(Name = "Alarms")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesAlarms))]
        public Collection<TimeSeriesAlarmBase> Alarms
        {
            get { return this.alarms; }
        }

        #endregion

        /// <summary>Gets the object that is the source of the data samples.</summary>
        /// <returns>An <see cref="ITimeSeriesSource"/> object.</returns>
        ITimeSeriesSource ITimeSeriesBase.Source
        {
            get
            {
                return this.Source;
            }
        }

        /// <summary>Gets the time of the first data sample.</summary>
        /// <value>
        /// <para>
        /// If a data sample exists, the time of the first data sample, 
        /// <see langword="null"/> or if no data sample exists at this
        /// <see cref="TimeSeries"/>.
        /// </para>
        /// </value>
        [IgnoreDataMember]
        public abstract DateTime? FirstDataSampleTime { get; }

        /// <summary>Gets the time of the last data sample.</summary>
        /// <value>
        /// <para>
        /// If a data sample exists, the time of the last data sample, 
        /// <see langword="null"/> or if no data sample exists at this
        /// <see cref="TimeSeries"/>.
        /// </para>
        /// </value>
        [IgnoreDataMember]
        public abstract DateTime? LastDataSampleTime { get; }

        /// <summary>
        /// <para>
        /// Gets the time at which data samples were instructed to be locked.
        /// </para>
        /// </summary>
        /// <value>
        /// <para>
        /// The time at which data samples were instructed to be locked at, or
        /// <see langword="null"/> if not necessary.
        /// </para>
        /// </value>
        [Obsolete("Consider using " + nameof(ITimeSeriesBase) + "." + nameof(ITimeSeriesBase.GetLockTimeAsync) +
            "(" + nameof(TimeSeriesDataContainer) + ") instead if possible.")]
        public abstract DateTime? LockTime { get; }

        /// <summary>
        /// <para>
        /// Gets the time of the last computation for this
        /// <see cref="TimeSeriesBase">time series</see>.
        /// </para>
        /// </summary>
        /// <value>
        /// <para>
        /// The time of the last computation for this
        /// <see cref="TimeSeriesBase">time series</see>.
        /// </para>
        /// </value>
        internal abstract DateTime? LastComputeTime { get; }

        #endregion

        /// <summary>
        /// Creates a missing data sample with the provided time.
        /// </summary>
        /// <param name="time">Time.</param>
        /// <returns>Data sample with the provided time.</returns>
        public abstract DataSample CreateMissingDataSample(DateTime time);

        /// <summary>
        /// Gets the timestamp from which instant and interval queries will
        /// query data samples from.
        /// </summary>
        /// <param name="container">
        /// Data containers master instance from which
        /// <see cref="AsyncResult.AsyncState">state</see> must be provided.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}">task</see> object that represents the
        /// asynchronous get lock time operation. The
        /// <see cref="Task{TResult}.Result">task result</see> contains the
        /// timestamp if data samples are locked; otherwise,
        /// <see langword="null"/>.
        /// </returns>
        public abstract Task<DateTime?> GetLockTimeAsync(
            TimeSeriesDataContainer container,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// <para>
        /// Locks data samples at this time series before the specified time.
        /// </para>
        /// <para>
        /// Locking data samples prevents instant and interval queries to query
        /// data samples that are being computed and, thus, might be incorrect
        /// or incomplete.
        /// </para>
        /// <para>Call this method before sending the time series to Compute Manager.</para>
        /// <para>
        /// Only one level of locking is supported. Locking already locked data
        /// samples with a different time strictly less than the previous one
        /// has no effect.
        /// </para>
        /// </summary>
        /// <param name="timeBefore">Locked data samples time.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="timeBefore"/> is not specified in UTC time.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Locking data samples failed because of a concurrency issue. Retry
        /// the operation until success.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public abstract Task LockDataSamplesAsync(DateTime timeBefore, CancellationToken cancellationToken = default);

        /// <summary>
        /// <para>
        /// Locks data samples at this time series before the specified time.
        /// </para>
        /// <para>
        /// Locking data samples prevents instant and interval queries to query
        /// data samples that are being computed and, thus, might be incorrect
        /// or incomplete.
        /// </para>
        /// <para>Call this method before sending the time series to Compute Manager.</para>
        /// <para>
        /// Only one level of locking is supported. Locking already locked data
        /// samples with a different time strictly less than the previous one
        /// has no effect.
        /// </para>
        /// </summary>
        /// <param name="timeBefore">Locked data samples time.</param>
        /// <param name="container">
        /// Data containers master instance from which
        /// <see cref="AsyncResult.AsyncState">state</see> must be provided.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="timeBefore"/> is not specified in UTC time.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Locking data samples failed because of a concurrency issue. Retry
        /// the operation until success.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public abstract Task LockDataSamplesAsync(
            DateTime timeBefore,
            TimeSeriesDataContainer container,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// <para>Unlock data samples at this time series after the call to
        /// LockDataSamples.</para>
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="InvalidOperationException">
        /// Unlocking data samples failed because of a concurrency issue. Retry
        /// the operation until success.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public abstract Task UnlockDataSamplesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// <para>Unlock data samples stored in the specified container for
        /// this time series after the call to LockDataSamples.</para>
        /// </summary>
        /// <param name="container">
        /// Data containers master instance from which
        /// <see cref="AsyncResult.AsyncState">state</see> must be provided.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="InvalidOperationException">
        /// Unlocking data samples failed because of a concurrency issue. Retry
        /// the operation until success.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public abstract Task UnlockDataSamplesAsync(
            TimeSeriesDataContainer container,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// <para>Permanently deletes one or multiple data samples and their
        /// status records using the specified criteria.</para>
        /// </summary>
        /// <param name="criteria">Deletion criteria.</param>
        /// <returns>
        /// Results from each individual deletion specified in the deletion
        /// criteria object.
        /// </returns>
        public virtual DeletedTimeSeriesDataSamplesResult DeleteDataSamples(
            DataSamplesDeletionCriteria criteria)
        {
            // The check comes before the synchronous wait so a null argument throws directly, not
            // wrapped by the async call.
            ValidationHelper.IsNotNull(criteria, "criteria");

            // Runs the async deletion and blocks until it finishes, with no cancellation token.
            return AsyncHelper.RunSynchronously(() => this.DeleteDataSamplesAsync(criteria));
        }

        /// <summary>
        /// <para>Asynchronously and permanently deletes one or multiple data samples
        /// and their status records using the specified criteria.</para>
        /// </summary>
        /// <param name="criteria">Deletion criteria.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}">task</see> object that represents the
        /// asynchronous delete data samples operation. The
        /// <see cref="Task{TResult}.Result">task result</see> contains for each
        /// individual deletion specified in the deletion criteria object.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Value is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// This time series is not linked to a time series manager.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public virtual async Task<DeletedTimeSeriesDataSamplesResult> DeleteDataSamplesAsync(
            DataSamplesDeletionCriteria criteria,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(criteria, "criteria");

            // Manager falls back to the service provider, so this throws only when neither an
            // assigned manager nor a registered service exists.
            if (this.Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            // A single-series batch is built so the manager's batch deletion can be reused for one
            // series.
            var deletions = new TimeSeriesDataSamplesDeletionCriteria
            {
                TimeSeries = { new TimeSeriesDataSamplesDeletion(this, criteria) }
            };

            var batch = await this.Manager.DeleteDataSamplesAsync(
                deletions,
                new TimeSeriesDataSamplesDeletionOptions(),
                cancellationToken).ConfigureAwait(false);

            // The batch holds exactly this one series, so Single returns its result; it throws if
            // the manager returns any other count.
            return batch.TimeSeries.Single();
        }

        /// <summary>
        /// <para>Asynchronously and permanently deletes one or multiple data samples
        /// and their status records using the specified criteria from the specified
        /// data container.</para>
        /// </summary>
        /// <param name="criteria">Deletion criteria.</param>
        /// <param name="dataContainer">
        /// Data containers master instance from which
        /// <see cref="AsyncResult.AsyncState">state</see> must be provided.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}">task</see> object that represents the
        /// asynchronous delete data samples operation. The
        /// <see cref="Task{TResult}.Result">task result</see> contains for each
        /// individual deletion specified in the deletion criteria object.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Value is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// This time series is not linked to a time series manager.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public virtual async Task<DeletedTimeSeriesDataSamplesResult> DeleteDataSamplesAsync(
            DataSamplesDeletionCriteria criteria,
            TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            // Unlike the status-record overload below, this overload does not check dataContainer
            // for null here.
            ValidationHelper.IsNotNull(criteria, "criteria");

            if (this.Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            var deletions = new TimeSeriesDataSamplesDeletionCriteria
            {
                TimeSeries = { new TimeSeriesDataSamplesDeletion(this, criteria) }
            };

            // Unlike the overload above, this await does not use ConfigureAwait(false), so it
            // resumes on the captured context.
            var batch = await this.Manager.DeleteDataSamplesAsync(
                deletions,
                new TimeSeriesDataSamplesDeletionOptions(),
                dataContainer,
                cancellationToken);

            return batch.TimeSeries.Single();
        }

        /// <summary>
        /// <para>Asynchronously and permanently deletes one or multiple
        /// data sample status records using the specified criteria and
        /// options.</para>
        /// </summary>
        /// <param name="criteria">Deletion criteria.</param>
        /// <param name="options">Deletion options.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// A <see cref="Task">task</see> object that represents the
        /// asynchronous delete data samples operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Value is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// This time series is not linked to a time series manager.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public virtual Task DeleteDataSamplesStatusRecordsAsync(
            DataSamplesStatusRecordsDeletionCriteria criteria,
            TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
            CancellationToken cancellationToken = default)
        {
            // This method returns the manager's task directly instead of awaiting it, so argument
            // and manager errors throw synchronously, not through the returned task.
            ValidationHelper.IsNotNull(criteria, "criteria");
            ValidationHelper.IsNotNull(options, "options");

            if (this.Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            // Status records are deleted through the same single-series batch pattern as data
            // samples.
            var deletions = new TimeSeriesDataSamplesStatusRecordsDeletionCriteria
            {
                TimeSeries = { new TimeSeriesDataSamplesStatusRecordsDeletion(this, criteria) }
            };

            return this.Manager.DeleteDataSamplesStatusRecordsAsync(deletions, options, cancellationToken);
        }

        /// <summary>
        /// <para>Asynchronously and permanently deletes one or multiple data
        /// sample status records using the specified criteria and options from
        /// the specified data container.</para>
        /// </summary>
        /// <param name="criteria">Deletion criteria.</param>
        /// <param name="options">Deletion options.</param>
        /// <param name="dataContainer">
        /// Data containers master instance from which
        /// <see cref="AsyncResult.AsyncState">state</see> must be provided.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// A <see cref="Task">task</see> object that represents the
        /// asynchronous delete data samples operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Value is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// This time series is not linked to a time series manager.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Object is disposed.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// The operations is canceled.
        /// </exception>
        public virtual Task DeleteDataSamplesStatusRecordsAsync(
            DataSamplesStatusRecordsDeletionCriteria criteria,
            TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
            TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(criteria, "criteria");
            ValidationHelper.IsNotNull(options, "options");
            // This overload also requires a data container, which the manager call receives
            // unchanged.
            ValidationHelper.IsNotNull(dataContainer, "dataContainer");

            if (this.Manager == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.TimeSeriesNotLinkedToTimeSeriesManager);
            }

            var deletions = new TimeSeriesDataSamplesStatusRecordsDeletionCriteria
            {
                TimeSeries = { new TimeSeriesDataSamplesStatusRecordsDeletion(this, criteria) }
            };

            return this.Manager.DeleteDataSamplesStatusRecordsAsync(deletions, options, dataContainer, cancellationToken);
        }

        /// <summary>Saves the current state of the object.</summary>
        /// <param name="lastComputeTime">
        /// When
        /// <see cref="TimeSeriesBase.LastComputeTime">LastComputeTime</see>
        /// is resolved, time of the last computation for this
        /// <see cref="TimeSeriesBase"/>; otherwise,
        /// <see langword="null"/>.
        /// </param>
        internal abstract void Save(DateTime? lastComputeTime);

        /// <summary>Initializes this time series.</summary>
        /// <param name="inputTimeSeries">Input time series.</param>
        internal abstract void Initialize(IReadOnlyList<TimeSeriesBase> inputTimeSeries);

        /// <summary>
        /// Creates the scalar time series data sample to be returned by
        /// <see cref="M:ITimeSeries.GetDataSample">GetDataSample</see> and
        /// <see cref="M:ITimeSeries.GetDataSamples">GetDataSamples</see>
        /// including its derived values.
        /// </summary>
        /// <param name="dataSample">Data sample to convert.</param>
        /// <returns>
        /// Scalar time series data sample to be returned by
        /// <see cref="M:ITimeSeries.GetDataSample">GetDataSample</see> and
        /// <see cref="M:ITimeSeries.GetDataSamples">GetDataSamples</see>
        /// including its derived values.
        /// </returns>
        internal abstract ITimeSeriesDataSample CreateTimeSeriesDataSample(DataSample dataSample);

        /// <summary>Gets a single data sample using the specified query.</summary>
        /// <param name="query">Instant query.</param>
        /// <returns>Data sample.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "query")]
        internal abstract DataSample GetDataSampleInternal(InstantTimeSeriesQuery query);

        /// <summary>Gets multiple data samples using the specified query.</summary>
        /// <param name="query">Interval query.</param>
        /// <returns>Data samples.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "query")]
        internal abstract DataSample[] GetDataSamplesInternal(IntervalTimeSeriesQuery query);

        /// <summary>
        /// Gets time series data sample forecast data samples using the
        /// specified query.
        /// </summary>
        /// <param name="query">Time series data sample forecast query.</param>
        /// <returns>Time series data sample forecast data samples.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "query")]
        internal abstract IReadOnlyList<DataSample> GetForecastDataSamplesInternal(
            TimeSeriesForecastDataIntervalQuery query);

        /// <summary>
        /// <para>
        /// Gets the input data samples with the highest quality rank for each
        /// time series at each time.
        /// </para>
        /// </summary>
        /// <param name="query">Inputs query.</param>
        /// <param name="inputsTimeSeries">
        /// <see cref="IInputsTimeSeries">Inputs time-series</see> from which to
        /// extract input data samples.
        /// </param>
        /// <param name="object">
        /// Object which represents the distinction between multiple series of
        /// approximately the same time-series.
        /// </param>
        /// <returns>Input data samples.</returns>
        /// <exception cref="InvalidOperationException">
        /// <para><see cref="InputsTimeSeriesQuery.HasReferencePeriodAndTimeDecorators">Query.HasReferencePeriodAndTimeDecorators</see></para>
        /// <para>- and -</para>
        /// <para><see cref="InputsTimeSeriesQuery.DateTimeAsInt">Query.DateTimeAsInt</see></para>
        /// <para>- and -</para>
        /// <para><see cref="IInputsTimeSeries.RecordInterface">inputsTimeSeries.RecordInterface</see></para>
        /// <para>- and -</para>
        /// <para><paramref name="object"/></para>
        /// <para>- and -</para>
        /// <para><see cref="TimeSeriesBase"/>.</para>
        /// <para>is an unsupported combination.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "query")]
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "inputsTimeSeries")]
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Complex process.")]
        internal abstract TimeSeriesInputsDataSamples GetInputDataSamples(
            InputsTimeSeriesQuery query,
            IInputsTimeSeries inputsTimeSeries,
            ITimeSeriesObject @object);

        /// <summary>
        /// <para>Provides data samples to the validation worflow.</para>
        /// </summary>
        /// <param name="dataSamples">Data samples to capture.</param>
        /// <param name="inputsTimeSeries">
        /// Inputs time series from which to retrieve input data samples.
        /// </param>
        /// <param name="intervalTime">
        /// Finite range of time defining the time at which the data samples
        /// will be captured.
        /// </param>
        /// <param name="timeSeriesManager">Time series manager.</param>
        /// <param name="context">Validation workflow context.</param>
        /// <param name="saveInitialDataSamples">
        /// If <see langword="true" />, initial data samples are saved once the
        /// validation worflow has completed. Otherwise, they are check only.
        /// </param>
        /// <returns>
        /// Initial capture of data samples without extra captured depending on
        /// compute method dependency extraction like computed data samples for
        /// instance.
        /// </returns>
        internal abstract IReadOnlyList<DataSample> ExecuteWorkflow(
            IEnumerable<DataSample> dataSamples,
            IInputsTimeSeries inputsTimeSeries,
            FiniteIntervalTime intervalTime,
            IComputeManagerTimeSeriesManager timeSeriesManager,
            ITimeSeriesDataSamplesValidationWorkflowContext context,
            bool saveInitialDataSamples);

        /// <summary>Gets the parent time series value type.</summary>
        [IgnoreDataMember]
        internal abstract Type ValueType { get; }

        #region ForecastDataManager

        /// <summary>
        /// Gets or sets the forecast data manager.
        /// </summary>
        /// <value>The forecast data manager.</value>
        internal ITimeSeriesForecastDataManager ForecastDataManager
        {
            get
            {
                // Resolved lazily and cached; a null result is not cached, so the lookup is
                // retried on the next access.
                return this.forecastDataManager ??
                       (this.forecastDataManager = this.ServiceProvider?.GetService<ITimeSeriesForecastDataManager>());
            }

            set
            {
                this.forecastDataManager = value;
            }
        }

        #endregion

        #region Manager

        /// <summary>Gets or sets the manager.</summary>
        /// <value>The manager.</value>
        internal ITimeSeriesManager Manager
        {
            get
            {
                // An assigned manager takes priority over the service provider; setting null
                // allows the service lookup to happen again.
                return this.manager ??
                    (this.manager = this.ServiceProvider?.GetService<ITimeSeriesManager>());
            }

            set
            {
                this.manager = value;
            }
        }

        #endregion

        #region EntityStore

        /// <summary>Gets or sets the entity store.</summary>
        /// <value>The entity store.</value>
        internal IEntityStore EntityStore
        {
            get
            {
                // Cached after the first successful lookup; it stays null while ServiceProvider is
                // null.
                return this.entityStore ??
                    (this.entityStore = this.ServiceProvider?.GetService<IEntityStore>());
            }

            set
            {
                this.entityStore = value;
            }
        }

        #endregion

        /// <summary>Gets the compute method.</summary>
        [IgnoreDataMember]
        internal abstract ComputeMethodBase ComputeMethodInternal { get; }

        /// <summary>Gets the gap-filler.</summary>
        [IgnoreDataMember]
        internal abstract IGapFiller GapFillerInternal { get; }

        /// <summary>Gets the validators.</summary>
        [IgnoreDataMember]
        internal abstract IReadOnlyList<IValidator> ValidatorsInternal { get; }

        /// <summary>Gets the configuration.</summary>
        [IgnoreDataMember]
        internal abstract TimeSeriesConfiguration Configuration { get; }

        /// <summary>Gets the entity coded method.</summary>
        [IgnoreDataMember]
        internal abstract ITimeSeriesDependency EntityCodedMethodInternal { get; }

        /// <summary>
        /// Gets a value indicating whether this object has a compute method or not.
        /// </summary>
        /// <value>
        /// If <see langword="true"/>, this object has a compute method; otherwise,
        /// <see langword="false"/>.
        /// </value>
        [IgnoreDataMember]
        internal abstract bool IsComputeMethod { get; }

        /// <summary>
        /// <para>Called when an object is being deserialized.</para>
        /// </summary>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> that indicates the context of
        /// deserialization.
        /// </param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Deserialization skips the constructor, so the back-linked collection has to be
            // created here before alarms are read into it.
            this.alarms = new AlarmsCollection(this);
        }

        /// <summary>
        /// Called when an object is deserialized.
        /// </summary>
        /// <param name="context">Streaming context.</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (this.Alarms != null)
            {
                // The alarms are linked back to this series again after loading, because
                // deserialization may not have gone through InsertItem.
                foreach (var alarm in this.Alarms)
                {
                    alarm.TimeSeries = this;
                }
            }
        }

        #region AlarmsCollection

        /// <summary>Represents a collection of alarms.</summary>
        private sealed class AlarmsCollection : NonNullItemCollection<TimeSeriesAlarmBase>
        {
            /// <summary>Time series owning the alarms.</summary>
            private readonly TimeSeriesBase timeSeries;

            /// <summary>
            /// Initializes a new instance of the <see cref="AlarmsCollection"/> class.
            /// </summary>
            [SuppressMessage(
                "Microsoft.Security",
                "CA2214:DoNotCallOverridableMethodsInConstructors",
                Justification = "async/await pattern with Collection.")]
            public AlarmsCollection()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="AlarmsCollection"/> class using
            /// the specified time series.
            /// </summary>
            /// <param name="timeSeries">Time series.</param>
            [SuppressMessage(
                "Microsoft.Security",
                "CA2214:DoNotCallOverridableMethodsInConstructors",
                Justification = "async/await pattern with Collection.")]
            public AlarmsCollection(TimeSeriesBase timeSeries)
            {
                this.timeSeries = timeSeries;
            }

            /// <summary>
            /// Inserts an element into the collection at the specified index.
            /// </summary>
            protected override void InsertItem(int index, TimeSeriesAlarmBase item)
            {
                // The alarm is linked only after the base insert succeeds, so a rejected null item
                // leaves no partial state.
                base.InsertItem(index, item);

                item.TimeSeries = this.timeSeries;
            }

            /// <summary>Removes the element at the specified index.</summary>
            protected override void RemoveItem(int index)
            {
                // The item is read before removal so that its back-link can be cleared afterwards.
                TimeSeriesAlarmBase removedItem = this[index];
                base.RemoveItem(index);

                // A removed alarm no longer refers to this series.
                removedItem.TimeSeries = null;
            }

            /// <summary>
            /// Replaces the element at the specified index.
            /// </summary>
            protected override void SetItem(int index, TimeSeriesAlarmBase item)
            {
                // The back-link of the alarm being replaced is not cleared; only the new item is
                // linked.
                base.SetItem(index, item);

                item.TimeSeries = this.timeSeries;
            }
        }

        #endregion
    }
}
