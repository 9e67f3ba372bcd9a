using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents scalar time series.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSeries")]
    public class ScalarTimeSeries : TimeSeriesBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
        /// </summary>
        public ScalarTimeSeries()
        {
            // Every reference starts as an empty reference, set by its property's initializer for
            // every constructor, so the wrapper properties below can read and write through them
            // without null checks.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The instant compute method.</param>
        /// <exception cref="ArgumentNullException"><paramref name="instantCodedComputeMethod" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><see cref="ComputeMethod.ComputeMethod.Target">Target</see> of <paramref name="instantCodedComputeMethod"/> is not a <see cref="ITimeSeriesDependency"/>.</exception>
        /// <exception cref="InvalidOperationException">Scalar time series cannot use a vector time series compute method implementation.</exception>
        /// <exception cref="InvalidOperationException">This time series is a periodic time series and can only use a periodic time series compute method implementation.</exception>
        /// <exception cref="InvalidOperationException">This time series is a vector time series and can only use a null compute method implementation or a vector time series compute method implementation.</exception>
        /// <exception cref="ArgumentException"><paramref name="instantCodedComputeMethod"/> cannot be used because it is already configured.</exception>
        /// <exception cref="ArgumentException">The <paramref name="instantCodedComputeMethod"/> is not alone.</exception>
        [Obsolete("Use the ScalarTimeSeries(CodedInstantComputeMethod<double>) constructor instead")]
        public ScalarTimeSeries(InstantComputeMethod<double> instantCodedComputeMethod)
            : base(instantCodedComputeMethod)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The instant coded compute method.</param>
        /// <exception cref="ArgumentNullException"><paramref name="instantCodedComputeMethod" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><see cref="ComputeMethod.ComputeMethod.Target">Target</see> of <paramref name="instantCodedComputeMethod"/> is not a <see cref="ITimeSeriesDependency"/>.</exception>
        /// <exception cref="InvalidOperationException">Scalar time series cannot use a vector time series compute method implementation.</exception>
        /// <exception cref="InvalidOperationException">This time series is a periodic time series and can only use a periodic time series configured compute method.</exception>
        /// <exception cref="InvalidOperationException">This time series is a vector time series and can only use a null compute method implementation or a vector time series compute method implementation.</exception>
        public ScalarTimeSeries(CodedInstantComputeMethod<double> instantCodedComputeMethod)
            : base(instantCodedComputeMethod)
        {
            // These checks run after the base constructor has already received the compute method.
            instantCodedComputeMethod.IsNotNull(nameof(instantCodedComputeMethod));
            // The compute method target must implement ITimeSeriesDependency, otherwise
            // ArgumentException is thrown.
            ContractReboot.Requires<ArgumentException>(instantCodedComputeMethod.Target is ITimeSeriesDependency);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
        /// </summary>
        /// <param name="periodicCodedComputeMethod">The periodic compute method.</param>
        /// <param name="periodicConfigurationInitialization">The periodic compute method configuration initialization.</param>
        /// <exception cref="ArgumentNullException"><paramref name="periodicCodedComputeMethod"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="periodicConfigurationInitialization"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><see cref="ComputeMethod.ComputeMethod.Target">Target</see> of <paramref name="periodicCodedComputeMethod"/> is not a <see cref="ITimeSeriesDependency"/>.</exception>
        /// <exception cref="InvalidOperationException">Scalar time series cannot use a vector time series compute method implementation.</exception>
        /// <exception cref="ArgumentException"><paramref name="periodicCodedComputeMethod"/> cannot be used because it is already configured.</exception>
        /// <exception cref="ArgumentException"> The <paramref name="periodicCodedComputeMethod"/> is not alone.</exception>
        [Obsolete("Use the ScalarTimeSeries(CodedPeriodicComputeMethod<double>, PeriodicComputeMethodConfigurationInitialization) constructor instead")]
        public ScalarTimeSeries(PeriodicComputeMethod<double> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
            : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries"/> class.
        /// </summary>
        /// <param name="periodicCodedComputeMethod">The periodic coded compute method.</param>
        /// <param name="periodicConfigurationInitialization">The periodic compute method configuration initialization.</param>
        /// <exception cref="ArgumentNullException"><paramref name="periodicCodedComputeMethod"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="periodicConfigurationInitialization"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><see cref="ComputeMethod.ComputeMethod.Target">Target</see> of <paramref name="periodicCodedComputeMethod"/> is not a <see cref="ITimeSeriesDependency"/>.</exception>
        /// <exception cref="InvalidOperationException">Scalar time series cannot use a vector time series compute method implementation.</exception>
        /// <exception cref="ArgumentException"><paramref name="periodicCodedComputeMethod"/> cannot be used because it is already configured.</exception>
        public ScalarTimeSeries(CodedPeriodicComputeMethod<double> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
            : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
        {
            periodicCodedComputeMethod.IsNotNull(nameof(periodicCodedComputeMethod));
            periodicConfigurationInitialization.IsNotNull(nameof(periodicConfigurationInitialization));
            // The compute method target must implement ITimeSeriesDependency, otherwise
            // ArgumentException is thrown.
            ContractReboot.Requires<ArgumentException>(periodicCodedComputeMethod.Target is ITimeSeriesDependency);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarTimeSeries" /> class.
        /// </summary>
        /// <param name="instantCodedComputeMethod">The instant coded compute method.</param>
        /// <param name="instantConfigurationInitialization">The instant compute method configuration initialization.</param>
        /// <exception cref="ArgumentNullException"><paramref name="instantCodedComputeMethod" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="instantConfigurationInitialization" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><see cref="ComputeMethod.ComputeMethod.Target">Target</see> of <paramref name="instantCodedComputeMethod"/> is not a <see cref="ITimeSeriesDependency"/>.</exception>
        /// <exception cref="InvalidOperationException">Scalar time series cannot use a vector time series compute method implementation.</exception>
        /// <exception cref="ArgumentException"><paramref name="instantCodedComputeMethod" /> cannot be used because it is already configured.</exception>
        public ScalarTimeSeries(CodedInstantComputeMethod<double> instantCodedComputeMethod, InstantComputeMethodConfigurationInitialization instantConfigurationInitialization)
            : base(instantCodedComputeMethod, instantConfigurationInitialization)
        {
            instantCodedComputeMethod.IsNotNull(nameof(instantCodedComputeMethod));
            instantConfigurationInitialization.IsNotNull(nameof(instantConfigurationInitialization));
            ContractReboot.Requires<ArgumentException>(instantCodedComputeMethod.Target is ITimeSeriesDependency);
        }

        /// <summary>
        /// Gets or sets the critical upper threshold time series.
        /// </summary>
        /// <value>The critical upper threshold time series.</value>
        public ScalarTimeSeries CriticalUpperThresholdTimeSeries
        {
            // This property wraps the reference; replacing CriticalUpperThresholdReference with
            // null makes this getter throw.
            get { return CriticalUpperThresholdReference.Instance; }
            set { CriticalUpperThresholdReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the warning upper threshold time series.
        /// </summary>
        /// <value>The warning upper threshold time series.</value>
        public ScalarTimeSeries WarningUpperThresholdTimeSeries
        {
            get { return WarningUpperThresholdReference.Instance; }
            set { WarningUpperThresholdReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the critical lower threshold time series.
        /// </summary>
        /// <value>The critical lower threshold time series.</value>
        public ScalarTimeSeries CriticalLowerThresholdTimeSeries
        {
            get { return CriticalLowerThresholdReference.Instance; }
            set { CriticalLowerThresholdReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the warning lower threshold time series.
        /// </summary>
        /// <value>The warning lower threshold time series.</value>
        public ScalarTimeSeries WarningLowerThresholdTimeSeries
        {
            get { return WarningLowerThresholdReference.Instance; }
            set { WarningLowerThresholdReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the target time series.
        /// </summary>
        /// <value>The target time series.</value>
        public ScalarTimeSeries TargetTimeSeries
        {
            // Serialized and persisted through TargetReference under the name "TargetTimeSeries",
            // not through this property.
            get { return TargetReference.Instance; }
            set { TargetReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the critical upper threshold reference.
        /// </summary>
        /// <value>The critical upper threshold reference.</value>
        [DataMember(Name = "CriticalUpperThresholdTimeSeries")]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "CriticalUpperThreshold")]
        public EntityReference<ScalarTimeSeries> CriticalUpperThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>(false);

        /// <summary>
        /// Gets or sets the warning upper threshold reference.
        /// </summary>
        /// <value>The warning upper threshold reference.</value>
        [DataMember(Name = "WarningUpperThresholdTimeSeries")]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "WarningUpperThreshold")]
        public EntityReference<ScalarTimeSeries> WarningUpperThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>(false);

        /// <summary>
        /// Gets or sets the critical lower threshold reference.
        /// </summary>
        /// <value>The critical lower threshold reference.</value>
        [DataMember(Name = "CriticalLowerThresholdTimeSeries")]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "CriticalLowerThreshold")]
        public EntityReference<ScalarTimeSeries> CriticalLowerThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>(false);

        /// <summary>
        /// Gets or sets the warning lower threshold reference.
        /// </summary>
        /// <value>The warning lower threshold reference.</value>
        [DataMember(Name = "WarningLowerThresholdTimeSeries")]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "WarningLowerThreshold")]
        public EntityReference<ScalarTimeSeries> WarningLowerThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>(false);

        /// <summary>
        /// Gets or sets the target reference.
        /// </summary>
        /// <value>The target reference.</value>
        [DataMember(Name = "TargetTimeSeries")]
        [Configuration.ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "Target")]
        public EntityReference<ScalarTimeSeries> TargetReference { get; set; } = new EntityReference<ScalarTimeSeries>(false);
    }
}
