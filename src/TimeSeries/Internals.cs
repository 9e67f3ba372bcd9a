#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using Contract = System.Diagnostics.Contracts.ContractReboot;
using Reflection = System.Reflection;
#endregion

namespace FendaVia.Em2s.TimeSeries
{

    /// <summary>
    /// Used in stateless mode. Count reports 0 so size checks pass, but any attempt to enumerate
    /// throws, so callers must not iterate it.
    /// </summary>
    internal class UnsupportedStatelessEntityBaseCollection : IReadOnlyCollection<EntityBase>
    {
        public int Count => 0;

        public IEnumerator<EntityBase> GetEnumerator()
        {
            throw new NotSupportedException("In stateless mode, whole entities cannot be used to initialize dependencies");
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    /// <summary>
    /// Data class for the DataSamplesEvent
    /// </summary>
    /// <typeparam name="TValue">the type of the value</typeparam>
    public class DataSamplesEventArgs<TValue> : EventArgs
    {
        private ReadOnlyCollection<DataSample<TValue>> dataSamples;
        /// <summary>
        /// Initializes a new instance of the DataSamplesEventArgs class.
        /// </summary>
        /// <param name="dataSamples">List of DataSample.</param>
        internal DataSamplesEventArgs(IList<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.AllItemsAreNotNull(dataSamples, "dataSamples");
            // The collection wraps the caller's list without copying it, so later changes to that
            // list show through DataSamples.
            this.dataSamples = new ReadOnlyCollection<DataSample<TValue>>(dataSamples);
        }

        /// <summary>
        /// List of DataSample
        /// </summary>
        public ReadOnlyCollection<DataSample<TValue>> DataSamples
        {
            get
            {
                return this.dataSamples;
            }
        }
    }
    /// <summary>
    /// Data class for a step of data samples.
    /// </summary>
    internal sealed class DataSampleStepType
    {
        private readonly TimeSeriesStepType stepType;

        private readonly TimeSeriesBase timeSeries;

        private ReadOnlyCollection<DataSample> dataSamples;

        /// <summary>
        /// Initializes a new instance of the DataSampleStepType class.
        /// </summary>
        /// <param name="timeSeries">Time series which contains the step.</param>
        /// <param name="dataSamples">List of DataSample which form the step.</param>
        /// <param name="stepType">The Step type.</param>
        public DataSampleStepType(TimeSeriesBase timeSeries, IReadOnlyList<DataSample> dataSamples, TimeSeriesStepType stepType)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.AllItemsAreNotNull(dataSamples, "dataSamples");
            ValidationHelper.IsDefined(stepType, "stepType");

            this.timeSeries = timeSeries;
            this.stepType = stepType;
            this.dataSamples = dataSamples.ToReadOnlyCollection();
        }

        /// <summary>
        /// List of DataSample which form the step.
        /// </summary>
        public ReadOnlyCollection<DataSample> DataSamples
        {
            get
            {
                return this.dataSamples;
            }
        }

        /// <summary>
        /// The StepType
        /// </summary>
        public TimeSeriesStepType StepType
        {
            get
            {
                return this.stepType;
            }
        }

        /// <summary>
        /// Time series which contains the step.
        /// </summary>
        public TimeSeriesBase TimeSeries
        {
            get
            {
                return this.timeSeries;
            }
        }
    }
    /// <summary>
    /// Represents the default method to compute the quality of a list of data samples.
    /// </summary>
    public sealed class DefaultDataSampleQualityMethod : DataSampleQualityMethodBase
    {
        /// <summary>
        /// Initializes a new instance of the DefaultDataSampleQualityMethod class.
        /// </summary>
        public DefaultDataSampleQualityMethod()
        {
        }

        /// <summary>
        /// Computes the quality of a list of data samples.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="dataSamples">The data samples to compute the quality.</param>
        /// <returns>Returns the quality of the list of data samples</returns>
        public override DataSampleQuality Compute<TValue>(IReadOnlyCollection<DataSample<TValue>> dataSamples)
        {
            
            // The order of these checks sets the precedence. For an empty collection All is true,
            // so an empty input returns GoodInvalid.
            if (dataSamples.All(dataSample => dataSample.Quality == DataSampleQuality.GoodInvalid))
            {
                return DataSampleQuality.GoodInvalid;
            }
            // One manual sample is enough to make the whole set GoodManual, unless every sample is
            // GoodInvalid.
            if (dataSamples.Any(dataSample => dataSample.Quality == DataSampleQuality.GoodManual))
            {
                return DataSampleQuality.GoodManual;
            }
            if (dataSamples.All(dataSample => dataSample.Quality == DataSampleQuality.GoodAUtomatical))
            {
                return DataSampleQuality.GoodAUtomatical;
            }
            
            // A mix of automatic samples with invalid or other qualities, without any manual
            // sample, falls through to Unknown.
            return DataSampleQuality.Unknown;
        }
    }
    /// <summary>
    /// Class for converter used by Unit System Service
    /// </summary>
    /// <example>MG/L view interface convert to KG/M3 for storage for example</example>
    public class DefaultFormattedDataSampleConverter : IFormattedDataSampleConverter
    {
        #region IFormattedDataSampleConverter Members
        /// <summary>
        /// gets a formatted data sample of the given time series object
        /// </summary>
        /// <param name="timeSeries">the time series object where the data sample has to be converted</param>
        /// <param name="dataSample">the data sample</param>
        /// <returns>returns the formatted data sample if the data sample is not null,
        /// null otherwise</returns>
        public virtual FormattedDataSample<double> GetFormattedDataSample(
            ScalarTimeSeries timeSeries, DataSample<double> dataSample)
        {
            // A null sample gives a null result instead of an exception. The time series is not
            // checked.
            if (dataSample == null)
            {
                return null;
            }
            return timeSeries.Quantity.ConvertAndFormatToDisplayUnit(dataSample);
        }

        /// <summary>
        /// gets a value converted to reference unit of the given time series object
        /// </summary>
        /// <param name="timeSeries">the time series object where the data sample has to be converted</param>
        /// <param name="userDataSampleValue">the user sample formatted and displayed to the user</param>
        /// <returns>returns value converted in reference unit, null otherwise</returns>
        public double? ConvertToReferenceUnitValue(TimeSeriesBase timeSeries, double? userDataSampleValue)
        {
            // A null user value is passed through to the quantity conversion without any check
            // here.
            return timeSeries.Quantity.ConvertFromDisplayUnit(userDataSampleValue);
        }

        #endregion
    }

    public class DeletedDataSamplesInfo
    {
        public DeletedDataSamplesInfo(Guid timeSeriesId, DateTime? start, DateTime? end, int count)
        { 
            TimeSeriesId = timeSeriesId;
            Start = start;
            End = end;
            Count = count;
        }
        /// <summary>
        /// Parameterless constructor, needed for serialization or other reflection-based
        /// construction.
        /// </summary>
        DeletedDataSamplesInfo() { }
        public Guid TimeSeriesId { get; set; }

        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }

        public int Count {  get; set; }
    }
    /// <summary>
    /// Describes how to display a time series value, including value conversion, units and formatting.
    /// </summary>
    public class DisplayUnitInformation
    {
        /// <summary>
        /// Initialize a new default instance of DisplayUnitInformation.
        /// </summary>
        public DisplayUnitInformation()
        {
        }

        /// <summary>
        /// Initialize a new instance of DisplayUnitInformation from a Quantity instance.
        /// </summary>
        /// <param name="quantity">The quantity.</param>
        /// <exception cref="ArgumentNullException">quantity is Null.</exception>
        public DisplayUnitInformation(Quantity quantity)
        {
            ValidationHelper.IsNotNull(quantity, "quantity");
            this.Id = quantity.Id;
            this.Name = quantity.Name;
            this.DisplaySymbol = quantity.DisplayedSymbol;
            // Labels stays null when the quantity has no value names.
            this.Labels = quantity.ValueNames?.ToArray();
            // When there is no display configuration, two decimal places are used.
            this.DecimalPlaces = quantity.DisplayConfiguration?.DecimalPlaces ?? 2;
            // A configured display unit overrides the symbol, scale and offset taken from the
            // quantity. Otherwise the quantity's own unit is used, with identity conversion (scale
            // 1, offset 0) when that unit is null.
            if (quantity.DisplayConfiguration?.DisplayUnit != null)
            {
                this.DisplaySymbol = quantity.DisplayConfiguration.DisplayUnit.Symbol;
                this.Scale = quantity.DisplayConfiguration.DisplayUnit.Scale;
                this.Offset = quantity.DisplayConfiguration.DisplayUnit.Offset;
            }
            else
            {
                this.Scale = quantity.Unit?.Scale ?? 1.0;
                this.Offset = quantity.Unit?.Offset ?? 0;
            }
        }

        /// <summary>
        /// Gets or sets the quantity ID.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the quantity name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unit symbol.
        /// </summary>
        public string DisplaySymbol { get; set; }

        /// <summary>
        /// Gets or sets the decimal places for formatting the value to be displayed.
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Gets or sets the custom value names for labels of thresholds and constants.
        /// </summary>
        public ValueName[] Labels { get; set; }

        /// <summary>
        /// Gets or sets the unit scale, used for value conversions.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets the unit offset, used for value conversions.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Represents an empty readonly instance of DisplayUnitInformation.
        /// </summary>
        public static readonly DisplayUnitInformation Empty = new DisplayUnitInformation { Id = Guid.Empty };

    }
    /// <summary>
    /// Represents a cache policy that always provides an empty data sample cache.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
    internal sealed class EmptyDataSampleCachePolicy<TValue> : IDataSampleCachePolicy<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the EmptyDataSampleCachePolicy class.
        /// </summary>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
        private EmptyDataSampleCachePolicy()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
        public static EmptyDataSampleCachePolicy<TValue> Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Creates the empty data sample cache.
        /// </summary>
        /// <returns>The empty data sample cache.</returns>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
        public IDataSampleCache<TValue> CreateCache()
        {
            // Every policy instance returns the same shared cache. That cache ignores Add and
            // Initialize, so DataSamples is always empty.
            return DataSampleCache.Instance;
        }

        [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
        private static readonly EmptyDataSampleCachePolicy<TValue> instance = new EmptyDataSampleCachePolicy<TValue>();

        /// <summary>
        /// Represents a data sample cache that holds no data samples.
        /// </summary>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
        private class DataSampleCache : IDataSampleCache<TValue>
        {
            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            private readonly ReadOnlyCollection<DataSample<TValue>> dataSamples;

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            private DataSampleCache()
            {
                // The empty collection is created once and shared by all callers through the
                // singleton.
                this.dataSamples = new ReadOnlyCollection<DataSample<TValue>>(new DataSample<TValue>[0]);
            }

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            public static DataSampleCache Instance
            {
                get { return instance; }
            }

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            public ReadOnlyCollection<DataSample<TValue>> DataSamples
            {
                get { return this.dataSamples; }
            }

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            public void Add(DataSample<TValue> dataSample)
            {
            }

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            public void Initialize(IDataSampleCacheObject<TValue> obj)
            {
            }

            [Obsolete("Will be deleted after when the integrators will use the new GapFiller/Validator API configuration declaration")]
            private static readonly DataSampleCache instance = new DataSampleCache();
        }
    }
    /// <summary>
    /// Entry of <see cref="TimeSeriesBase"/> to an <see cref="EntityBase"/> object.
    /// </summary>
    public sealed class EntityTimeSeries
    {
        private readonly TimeSeriesBase instance;

        private readonly EntityBase owner;

        private readonly MemberPath path;

        private readonly Reflection.PropertyInfo property;
        private readonly Nullable<Guid> id;

        /// <summary>
        /// Initializes a new instance of the EntityTimeSeries class.
        /// </summary>
        /// <param name="entityReference">The time series object.</param>
        /// <param name="owner">The owner entity object.</param>
        /// <param name="path">The path of the property.</param>
        /// <param name="property">The property.</param>
        internal EntityTimeSeries(IEntityReference entityReference, EntityBase owner, MemberPath path, Reflection.PropertyInfo property)
        {
            ValidationHelper.IsNotNull(entityReference, "entityReference");
            // The reference may be unresolved (Instance null) and still carry an Id, so Instance
            // can be null while Id is set.
            Contract.Requires<ArgumentException>(entityReference.Instance == null || entityReference.Instance is TimeSeriesBase);
            ValidationHelper.IsNotNull(owner, "owner");
            ValidationHelper.IsNotNull(path, "path");
            ValidationHelper.IsNotNull(property, "property");

            this.instance = (TimeSeriesBase)entityReference.Instance;
            this.id = entityReference.Id;
            this.owner = owner;
            this.path = path;
            this.property = property;
        }

        /// <summary>
        /// Gets the time series object.
        /// </summary>
        public TimeSeriesBase Instance
        {
            get
            {
                return this.instance;
            }
        }

        /// <summary>
        /// Gets the ID of the time series object.
        /// </summary>
        public Nullable<Guid> Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets the owner entity object.
        /// </summary>
        public EntityBase Owner
        {
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// Gets the path of the property.
        /// </summary>
        public MemberPath Path
        {
            get
            {
                return this.path;
            }
        }

        /// <summary>
        /// Gets the property, on the owner object, that refers to the time series.
        /// </summary>
        public Reflection.PropertyInfo Property
        {
            get
            {
                return this.property;
            }
        }
    }
    /// <summary>
    /// Represents some input data samples that will be used by the gap filler.
    /// </summary>
    /// <typeparam name="TValue">The type of the data sample value.</typeparam>
    public sealed class DataSamplesGapFilling<TValue> : IReadOnlyList<DataSample<TValue>>
    {
        private readonly IReadOnlyList<DataSample<TValue>> dataSamples;
        private readonly FiniteIntervalTime intervalTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSamplesGapFilling{TValue}"/> class.
        /// </summary>
        /// <param name="dataSamples">The input data samples.</param>
        /// <param name="intervalTime">The required diagnostic interval time.</param>
        public DataSamplesGapFilling(IReadOnlyList<DataSample<TValue>> dataSamples, FiniteIntervalTime intervalTime)
        {
            ValidationHelper.AllItemsAreNotNull(dataSamples, "dataSamples");
            ValidationHelper.IsNotNull(intervalTime, "intervalTime");

            // The samples are copied to an array, so later changes to the caller's list do not
            // affect this instance.
            this.dataSamples = dataSamples.ToArray();
            this.intervalTime = intervalTime;
        }

        /// <summary>
        /// Gets the start time of the required diagnotic interval time.
        /// </summary>
        public DateTime StartTime
        {
            get { return intervalTime.Start; }
        }

        /// <summary>
        /// Gets the end time of the required diagnotic interval time.
        /// </summary>
        public DateTime EndTime
        {
            get { return intervalTime.End; }
        }

        /// <summary>
        /// Gets the number of the input data samples.
        /// </summary>
        public int Count
        {
            get { return this.dataSamples.Count; }
        }

        /// <summary>
        /// Gets an input data sample by its index.
        /// </summary>
        /// <param name="index">The index of the required data sample.</param>
        /// <returns>The required data sample.</returns>
        public DataSample<TValue> this[int index]
        {
            get
            {
                return this.dataSamples[index];
            }
        }

        /// <summary>
        /// Get the collection enumerator.
        /// </summary>
        /// <returns>The collection enumerator.</returns>
        public IEnumerator<DataSample<TValue>> GetEnumerator()
        {
            return this.dataSamples.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    [DataContract(Name = "GapFillerBaseOf{0}", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "GapFillerBase")]
    public abstract class GapFillerBase<TValue> : IGapFiller, ITimeSeriesObject, IDataSampleCacheObject<TValue>
    {
        private bool newGapFillMethodOverride;
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        private OldGapFillerConfiguration<TValue> oldConfiguration;
        private GapFillerConfiguration configuration;
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        private IDataSampleCache<TValue> cache;

        /// <summary>
        /// Initializes a new instance of the GapFillerBase class.
        /// </summary>
        protected GapFillerBase()
        {
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "GapFillerBaseMaxGap")]
        public TimeSpan? MaxGap { get; set; }

        /// <summary>
        /// Gets the time series that embeds this object.
        /// </summary>
        public TimeSeriesBase<TValue> TimeSeries { get; internal set; }

        TimeSeriesObjectConfigurationBase ITimeSeriesObject.Configuration
        {
            get { return this.configuration; }
        }

        /// <summary>
        /// Gets the data sample cache.
        /// </summary>
        [Obsolete("Use the new OnInitialize(IGapFillerConfiguration) instead to declare the required data to perform the gap filling operations.")]
        protected System.Collections.ObjectModel.ReadOnlyCollection<DataSample<TValue>> Cache
        {
            get
            {
                // The null check is on oldConfiguration, not on cache, because both are set
                // together in Initialize. Before Initialize runs, this throws instead of
                // dereferencing a null cache.
                if (this.oldConfiguration == null)
                {
                    throw new InvalidOperationException(TimeSeriesResources.GapFillerCacheNotInitialized);
                }

                return this.cache.DataSamples;
            }
        }

        /// <summary>
        /// Gap fills a data sample selection and returns the gap filled and stale data samples.
        /// </summary>
        /// <param name="inputs">The input time series and theirs data samples that has been declared.</param>
        /// <param name="dataSamples">The data samples to gap filled.</param>
        /// <param name="context">The context of the gap filling operation.</param>
        /// <returns>The gap fill data samples.</returns>
        public virtual IReadOnlyList<DataSample<TValue>> GapFill(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<TValue> dataSamples, IGapFillingContext context)
        {
            ValidationHelper.IsNotNull(inputs, "inputs");
            ValidationHelper.IsNotNull(context, "context");
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            // Reaching here means neither GapFill nor the obsolete OnGapFill was overridden. The
            // arguments are checked first, so null inputs give a validation error instead of this
            // one.
            throw new NotImplementedException(StringHelper.FormatCurrentCulture(TimeSeriesResources.NoGapFillMethodHasBeenOverride, this.GetType().Name));
        }

        void IGapFiller.InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            ValidationHelper.IsNotNull(dependencies, "dependencies");

            this.OnInitializeDependencies(entities, dependencies);
        }

        internal void Initialize(GapFillerConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");
            // Initialize may run only once per instance, because the obsolete configuration and
            // cache are built here and never replaced.
            Contract.Assert(this.oldConfiguration == null);

            {
                // The obsolete configuration is always built, even for gap fillers that only use
                // the new API. Its default cache policy is the empty one, so the cache holds
                // nothing unless OnInitialize(IGapFillerConfiguration<TValue>) sets another
                // policy.
                this.oldConfiguration = new OldGapFillerConfiguration<TValue>();
                this.OnInitialize(this.oldConfiguration);
                this.cache = this.oldConfiguration.CachePolicy.CreateCache();
                {
                    // The cache is handed this gap filler as its data source, so any cache that
                    // reads from it sees a fully constructed obsolete configuration.
                    this.cache.Initialize(this);
                }
            }

            // The new configuration is stored only after OnInitialize returns. If the override
            // throws, ITimeSeriesObject.Configuration stays null.
            this.OnInitialize(configuration);
            this.configuration = configuration;
        }

        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        internal void AddInCache(DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, "dataSample");
            // AddInCache must not be called before Initialize has created the cache.
            Contract.Assert(this.oldConfiguration != null);

            this.cache.Add(dataSample);
        }

        internal IReadOnlyList<DataSample<TValue>> GapFillInternal(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<TValue> dataSamples, IGapFillingContext context)
        {
            ValidationHelper.IsNotNull(inputs, "inputs");
            ValidationHelper.IsNotNull(context, "context");
            ValidationHelper.IsNotNull(dataSamples, "dataSamples");

            // Once the base OnGapFill has run a single time, later calls skip the obsolete path
            // and go straight to GapFill.
            if (this.newGapFillMethodOverride)
            {
                return this.GapFill(inputs, dataSamples, context);
            }

            // Only reached while the obsolete-path flag is unset. The base OnGapFill sets
            // newGapFillMethodOverride and returns an empty array, so a subclass that does not
            // override OnGapFill ends up routed to GapFill on this same call.
            var gapFilledSamples = this.OnGapFill(dataSamples.ToArray());
            // The flag is checked again because OnGapFill may have just set it. If an override of
            // OnGapFill returned real samples, the flag stays false and those samples are
            // returned.
            return this.newGapFillMethodOverride
                ? this.GapFill(inputs, dataSamples, context)
                : gapFilledSamples;
        }
        [Obsolete("Use the new OnInitialize(IGapFillerConfiguration) instead to declare the required data to perform the gap filling operations.")]
        protected virtual void OnInitialize(IGapFillerConfiguration<TValue> configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");
        }

        /// <summary>
        /// Initialize all parameters required to gap fill a data sample selection.
        /// </summary>
        /// <param name="entities">The injected Entities.</param>
        /// <param name="dependencies">The object dependencies.</param>
        protected virtual void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            ValidationHelper.IsNotNull(dependencies, "dependencies");
        }

        /// <summary>
        /// Initialize all parameters required to gap fill a data sample selection.
        /// </summary>
        /// <param name="configuration">The setup object.</param>
        protected virtual void OnInitialize(IGapFillerConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");
        }

        /// <summary>
        /// Gap fill an array of data sample.
        /// </summary>
        /// <param name="dataSamples">The data samples array, containing data samples to gap fill.</param>
        /// <returns>An array of gap filled data samples.</returns>
        [Obsolete("Override the public GapFill(TimeSeriesInputsDataSample, DataSamplesGapFilling, IGapFillingContext) instead")]
        protected virtual DataSample<TValue>[] OnGapFill(DataSample<TValue>[] dataSamples)
        {
            Contract.Requires<ArgumentNullException>(dataSamples != null);

            // Setting this flag is what tells GapFillInternal that the subclass does not implement
            // the obsolete OnGapFill and uses GapFill instead. Derived overrides that call
            // base.OnGapFill also set it.
            this.newGapFillMethodOverride = true;

            return NoDataSamples;
        }

        private static readonly DataSample<TValue>[] NoDataSamples = new DataSample<TValue>[0];
    }
    /// <summary>
    /// Represents the internal implementation of the configuration interface of the <see cref="GapFillerBase{TValue}"/>.
    /// </summary>
    internal sealed class GapFillerConfiguration : TimeSeriesObjectConfigurationBase, IGapFillerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GapFillerConfiguration"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series being configured.</param>
        /// <param name="inputTimeSeries">The input time series.</param>
        public GapFillerConfiguration(TimeSeriesBase timeSeries, IReadOnlyList<TimeSeriesBase> inputTimeSeries) : base(timeSeries, inputTimeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
            ValidationHelper.IsNotNull(inputTimeSeries, "inputTimeSeries");
        }

        IGapFillerInputTimeSeriesWindowConfiguration IGapFillerConfiguration.SetupInputWindow<TValue>(TimeSeriesBase<TValue> input)
        {
            ValidationHelper.IsNotNull(input, "input");

            // The cast relies on CreateConfigurationInputWindow always building a
            // GapFillerInputTimeSeriesWindowConfiguration.
            return (IGapFillerInputTimeSeriesWindowConfiguration)this.SetupInputWindow(input);
        }

        protected override InputTimeSeriesWindowConfigurationBase CreateConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi)
        {
            return new GapFillerInputTimeSeriesWindowConfiguration(timeSeries, input);
        }
    }
    internal sealed class GapFillerInputTimeSeriesWindowConfiguration : InputTimeSeriesWindowConfigurationBase, IGapFillerInputTimeSeriesWindowConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GapFillerInputTimeSeriesWindowConfiguration"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series being configured.</param>
        /// <param name="input">The time series to declare an input window for.</param>
        public GapFillerInputTimeSeriesWindowConfiguration(TimeSeriesBase timeSeries, TimeSeriesBase input) : base(timeSeries, input)
        {
            ValidationHelper.IsNotNull(input, "input");
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");
        }

        IGapFillerInputTimeSeriesWindowConfiguration IGapFillerInputTimeSeriesWindowConfiguration.IncludeBeginningDataSample()
        {
            // The cast relies on the Setup methods returning this same window configuration.
            return (IGapFillerInputTimeSeriesWindowConfiguration)this.SetupIncludeBeginningDataSample();
        }

        IGapFillerInputTimeSeriesWindowConfiguration IGapFillerInputTimeSeriesWindowConfiguration.IncludeEndingDataSample()
        {
            return (IGapFillerInputTimeSeriesWindowConfiguration)this.SetupIncludeEndingDataSample();
        }

        IGapFillerInputTimeSeriesWindowConfiguration IGapFillerInputTimeSeriesWindowConfiguration.TakeBefore(TimeSpan duration)
        {
            // Window durations must be positive and whole seconds. Zero, negative and sub-second
            // spans are rejected before the window is changed.
            ValidationHelper.IsGreaterThan(duration, TimeSpan.Zero);
            ValidationHelper.HasNoMillisecond(duration, "duration");

            return (IGapFillerInputTimeSeriesWindowConfiguration)this.SetupTakeBefore(duration);
        }

        IGapFillerInputTimeSeriesWindowConfiguration IGapFillerInputTimeSeriesWindowConfiguration.TakeAfter(TimeSpan duration)
        {
            ValidationHelper.IsGreaterThan(duration, TimeSpan.Zero);
            ValidationHelper.HasNoMillisecond(duration, "duration");

            return (IGapFillerInputTimeSeriesWindowConfiguration)this.SetupTakeAfter(duration);
        }
    }

    /// <summary>
    /// Contains the setup values for a gap filler.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
    internal sealed class OldGapFillerConfiguration<TValue> : IGapFillerConfiguration<TValue>
    {
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        private IDataSampleCachePolicy<TValue> cachePolicy;

        /// <summary>
        /// Initializes a new instance of the OldGapFillerConfiguration class.
        /// </summary>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        public OldGapFillerConfiguration()
        {
            this.cachePolicy = EmptyDataSampleCachePolicy<TValue>.Instance;
        }

        /// <summary>
        /// Gets the cache policy applied to the owner gapfiller.
        /// </summary>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        public IDataSampleCachePolicy<TValue> CachePolicy
        {
            get
            {
                return this.cachePolicy;
            }
        }

        /// <summary>
        /// Setups the specification of cache required to gap fill data samples.
        /// </summary>
        /// <param name="cachePolicy">The cache policy to apply to the gap filler.</param>
        [Obsolete("Will be deleted after when the integrators will use the new GapFiller API configuration declaration")]
        public void SetupCachePolicy(IDataSampleCachePolicy<TValue> cachePolicy)
        {
            ValidationHelper.IsNotNull(cachePolicy, "cachePolicy");

            this.cachePolicy = cachePolicy;
        }
    }

    /// <summary>
    /// Represent a gap filler for Scalar time series.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarBackwardStepGapFiller")]
    public class ScalarBackwardStepGapFiller : GapFillerBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the ScalarBackwardStepGapFiller class.
        /// </summary>
        public ScalarBackwardStepGapFiller()
        {
        }

        /// <summary>
        /// Gap fills a data sample selection and returns the gap filled and stale data samples.
        /// </summary>
        /// <param name="inputs">The input time series and theirs data samples that has been declared.</param>
        /// <param name="dataSamples">The data samples to gap filled.</param>
        /// <param name="context">The context of the gap filling operation.</param>
        /// <returns>The gap fill data samples.</returns>
        public override IReadOnlyList<DataSample<double>> GapFill(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<double> dataSamples, IGapFillingContext context)
        {
            List<DataSample<double>> samples = new List<DataSample<double>>();
            // Samples are walked from newest to oldest, so lastValidValue holds the nearest later
            // valid value for each gap. For example, with times 10:00 missing, 10:05 missing and
            // 10:10 = 7, both gaps are filled with 7.
            var orderedSamples = dataSamples.OrderByDescending(ds => ds.Time);
            double? lastValidValue = null;
            DateTime? lastValidTime = null;
            foreach (var item in orderedSamples)
            {
                // A valid, present sample becomes the source for the earlier gaps that follow it
                // in this order. It is not returned itself.
                if (!item.IsMissing && item.IsValid)
                {
                    lastValidValue = item.Value;
                    lastValidTime = item.Time;
                }
                else if (lastValidValue != null && lastValidTime != null)
                {
                    if (this.MaxGap != null)
                    {
                        // If the last time is more than MaxGap
                        if ((lastValidTime.Value - item.Time).TotalSeconds > this.MaxGap.Value.TotalSeconds)
                        {
                            // A gap that is skipped leaves lastValidValue unchanged, so even
                            // earlier gaps are also too far away and are skipped as well.
                            continue;
                        }
                    }
                    DataSample<double> dataSample = new DataSample<double>(item.Time, lastValidValue.Value, DataSampleStatus.Reconstructed);
                    samples.Add(dataSample);
                }
            }
            // Only the reconstructed samples are returned, in descending time order. Valid input
            // samples are never part of the result.
            return samples.ToArray();
        }
    }
    /// <summary>
    /// Represent a gap filler for Scalar time series.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDefaultValueGapFiller")]
    public class ScalarDefaultValueGapFiller : GapFillerBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the ScalarDefaultValueGapFiller class.
        /// </summary>
        public ScalarDefaultValueGapFiller()
        {
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        [DataMember]
        [Required]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarDefaultValueGapFillerDefaultValue")]
        public double DefaultValue { get; set; }

        /// <summary>
        /// Gap fills a data sample selection and returns the gap filled and stale data samples.
        /// </summary>
        /// <param name="inputs">The input time series and theirs data samples that has been declared.</param>
        /// <param name="dataSamples">The data samples to gap filled.</param>
        /// <param name="context">The context of the gap filling operation.</param>
        /// <returns>The gap fill data samples.</returns>
        public override IReadOnlyList<DataSample<double>> GapFill(TimeSeriesInputsDataSamples inputs, DataSamplesGapFilling<double> dataSamples, IGapFillingContext context)
        {
            List<DataSample<double>> samples = new List<DataSample<double>>();
            foreach (var item in dataSamples)
            {
                // Every missing or invalid sample is replaced with DefaultValue, with no MaxGap
                // limit. The result keeps the input order and contains only the reconstructed
                // samples.
                if (item.IsMissing || !item.IsValid)
                {
                    DataSample<double> dataSample = new DataSample<double>(item.Time, this.DefaultValue, DataSampleStatus.Reconstructed);
                    samples.Add(dataSample);
                }
            }
            return samples.ToArray();
        }
    }
}


namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents an internal gap filling context used by the framework.
    /// </summary>
    internal sealed class DummyGapFillingContext : IGapFillingContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DummyGapFillingContext"/> class.
        /// </summary>
        private DummyGapFillingContext()
        {
        }

        /// <summary>
        /// Gets the singleton instance of the gap filling context of the framework.
        /// </summary>
        public static DummyGapFillingContext Instance
        {
            get { return instance; }
        }

        private static readonly DummyGapFillingContext instance = new DummyGapFillingContext();
    }

    /// <summary>
    /// Represets an empty singleton instance of inputs.
    /// </summary>
    internal sealed class EmptyInputsTimeSeries : IInputsTimeSeries
    {
        /// <summary>
        /// Each instance holds one shared empty list, and there is only the singleton instance.
        /// </summary>
        private readonly ReadOnlyCollection<IInputTimeSeries> noInputs = new ReadOnlyCollection<IInputTimeSeries>(new IInputTimeSeries[0]);

        /// <summary>
        /// Initializes a new instance of the EmptyInputsTimeSeries class.
        /// </summary>
        private EmptyInputsTimeSeries()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static EmptyInputsTimeSeries Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets an empty collection of all input time series of the owner time series.
        /// </summary>
        public ReadOnlyCollection<IInputTimeSeries> Inputs
        {
            get { return this.noInputs; }
        }

        private static readonly EmptyInputsTimeSeries instance = new EmptyInputsTimeSeries();
    }

}
