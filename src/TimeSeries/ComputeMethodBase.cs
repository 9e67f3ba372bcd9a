using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// When inheriting from the <see cref="ComputeMethodBase"/> class, there are a few virtual methods to override,
/// depending on the desired behaviors:
/// <para>
/// <list type="bullet">
/// <item>
/// The <see cref="OnInitializeDependencies"/> method registers the time series the current time series
/// needs as input to perform its computation. <see cref="OnInitializeDependencies"/> must be implemented if at least
/// one time series is required to performed computation.
/// </item>
/// <item>
/// The <see cref="Validate(IObjectValidationContext)" /> method allows to verify custom object validation rules. This method must be implemented if
/// not all object validation rules can be expressed using DataAnnotations.
/// </item>
/// <item>
/// The <see cref="Validate(IConfigurationVersionObjectValidationContext)"/> method allows to verify custom validation rules on
/// other entities from the configuration version this object is part of. This method must be implemented if
/// validation rules depends on entities other than the current one.
/// </item>
/// </list>
/// </para>
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace, Name = "ComputeMethodBase")]
public abstract class ComputeMethodBase : IContextualValidatableObject, IConfigurationVersionValidatableObject, ITimeSeriesObject
{
    /// <summary>
    /// Null until Initialize has been called.
    /// </summary>
    TimeSeriesObjectConfigurationBase ITimeSeriesObject.Configuration => configuration;

    /// <summary>
    /// Gets or sets the <see cref="IDataSampleQualityMethod"/> to used for managing the compute result <see cref="DataSample.Quality"/> value.
    /// </summary>
    /// <remarks>
    /// The default implementation is <see cref="DefaultDataSampleQualityMethod"/>.
    /// </remarks>
    public IDataSampleQualityMethod DataSampleQualityMethod
    {
        get => _dataSampleQualityMethod;
        // Null is rejected, so the quality method is always set once construction completes.
        set
        {
            ValidationHelper.IsNotNull(value, nameof(value));
            _dataSampleQualityMethod = value;
        }
    }

    private TimeSeriesObjectConfigurationBase configuration;

    private IDataSampleQualityMethod _dataSampleQualityMethod;

    internal ComputeMethodBase()
    {
        // Goes through the setter, so the null check also runs here.
        DataSampleQualityMethod = new DefaultDataSampleQualityMethod();
    }

    internal abstract DataSample ComputeInternal(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeContext computeContext);

    public override string ToString()
    {
        return GetType().Name;
    }

    /// <summary>
    /// Validates the current object.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    public virtual void Validate(IObjectValidationContext context)
    {
        // Collects errors from the obsolete OnValidate hook so that derived classes still using it
        // keep reporting errors.
        var errors = new List<ObjectValidationError>();

        OnValidate(errors);

        foreach (var error in errors)
        {
            context.AddError(error);
        }
    }

    /// <summary>
    /// Validates the current object version.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    public virtual void Validate(IConfigurationVersionObjectValidationContext context)
    {
        // Only the version-context overload checks its context for null.
        ValidationHelper.IsNotNull(context, nameof(context));
        var errors = new List<ObjectValidationError>();

        // Overrides of the obsolete hook receive the entities of the configuration version.
        OnValidateVersionContext(context.EntityStore.Entities, errors);

        foreach (var error in errors)
        {
            context.AddError(error);
        }
    }

    internal void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        ValidationHelper.IsNotNull(dependencies, nameof(dependencies));
        OnInitializeDependencies(entities, dependencies);
    }

    /// <summary>
    /// Stores the configuration exposed through ITimeSeriesObject.Configuration; derived classes
    /// call this before their own setup.
    /// </summary>
    internal virtual void Initialize(ComputeMethodConfigurationBase configuration)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
        this.configuration = configuration;
    }

    /// <summary>
    /// Collects inputs without any configuration: the registrations are captured and returned as a
    /// snapshot.
    /// </summary>
    internal IReadOnlyCollection<TimeSeriesBase> GetDependencies()
    {
        var configuration = new ComputeMethodDependencies();
        // Overrides must register inputs from their own members and must not depend on the entity
        // collection.
        OnInitializeDependencies(new UnsupportedStatelessEntityBaseCollection(), configuration);
        return configuration.Dependencies.ToArray();
    }

    /// <summary>
    /// Specifies the custom validation rules for the configuration that contains this object.
    /// </summary>
    /// <param name="errors">
    /// A collection of errors to append new errors to.
    /// </param>
    [Obsolete("Overrides the Validate(IObjectValidationContext) method instead")]
    protected virtual void OnValidate(ICollection<ObjectValidationError> errors)
    {
        ValidationHelper.IsNotNull(errors, nameof(errors));
    }

    /// <summary>
    /// Specifies the custom validation rules for the configuration version that contains this object.
    /// </summary>
    /// <param name="entities">
    /// The entities contained in the configuration version.
    /// </param>
    /// <param name="errors">
    /// A collection of errors to append new errors to.
    /// </param>
    [Obsolete("Overrides the Validate(IConfigurationVersionObjectValidationContext) method instead")]
    protected virtual void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));
        ValidationHelper.IsNotNull(errors, nameof(errors));
    }

    protected virtual void OnInitializeDependencies(
        IReadOnlyCollection<EntityBase> entities,
        ITimeSeriesObjectDependencies dependencies)
    {
        ValidationHelper.IsNotNull(dependencies, nameof(dependencies));
    }

    /// <summary>
    /// Deserialization skips the constructor, so the default quality method is restored here; a
    /// custom one set earlier is not kept.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        _dataSampleQualityMethod = new DefaultDataSampleQualityMethod();
    }

    /// <summary>
    /// Records registered inputs in order; duplicates are kept.
    /// </summary>
    private class ComputeMethodDependencies : ITimeSeriesObjectDependencies
    {
        public IEnumerable<TimeSeriesBase> Dependencies => dependencies;

        public void RegisterInputs(IEnumerable<TimeSeriesBase> inputs)
        {
            dependencies.AddRange(inputs);
        }

        private readonly List<TimeSeriesBase> dependencies = [];
    }
}
