namespace FendaVia.Em2s.TimeSeries
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics.Contracts;
  using System.Runtime.Serialization;

  using Configuration;
  using Execution;

  /// <summary>
  /// <para>Classe de base pour les validateurs de séries temporelles.
  /// </para>
  /// <para>Lorsqu'un validateur hérite de cette classe, ce qui est recommandé, il peut décider de redéfinir
  /// un ou plusieurs membres de la classe de base. Voici ceux-ci :</para>
  /// <list type="bullet">
  ///   <item><description><see cref="ValidatorBase{TValue}.OnInitialize(IValidatorConfiguration{TValue})"/>. Méthode appelée lors
  /// de l'initialisation. Cette méthode permet au
  /// validateur de spécifier sa politique d'utilisation de la mémoire cache.</description>
  ///   </item>
  ///   <item><description><see cref="ValidatorBase{TValue}.OnValidate(DataSample{TValue}, DateTime)"/>. Méthode appelée lors du
  /// traitement des échantillons de données d'entrée afin de vérifier si l'échantillon de donnée
  /// en cours est valide.</description></item>
  ///   <item><description><see cref="ValidatorBase{TValue}.OnValidate(System.Collections.Generic.ICollection{ObjectValidationError})"/>. Méthode appelée lors de la
  /// validation structurelle et sémantique.</description></item>
  ///   <item><description><see cref="ValidatorBase{TValue}.OnValidateVersionContext(ReadOnlyCollection{IEntityBase}, ICollection{ObjectValidationError})"/> Méthode appelée lors de
  /// la validation de la configuration auprès d'une version.</description></item>
  /// </list>
  /// <para>Lorsqu'une méthode redéfinie appelle une méthode surchargé de sa classe de base, il est
  /// nécessaire que cet appel soit fait en premier et ce, de façon générale.</para>
  /// </summary>
  /// <threadsafety static="true" instance="false"/>
  [DataContract( Name = "ValidatorBaseOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace )]
  public abstract class ValidatorBase< TValue > : ValidatorBase, IValidator, ITimeSeriesObject, IDataSampleCacheObject< TValue >, IContextualValidatableObject, IConfigurationVersionValidatableObject
  {
    #region Fields

    /// <summary>
    /// Set to true only by the base OnValidate(DataSample, DateTime); a derived class that
    /// overrides that legacy method without calling the base leaves it false and keeps the legacy
    /// path.
    /// </summary>
    private Boolean newValidateMethodOverride;
    private GapFillerBase< TValue > replacementFunction;
    [Obsolete("Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
    private OldValidatorConfiguration< TValue > oldConfiguration;
    private ValidatorConfiguration configuration;

    [Obsolete("Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
    private IDataSampleCache< TValue > cache;

    #endregion

    #region Constructors

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ValidatorBase{TValue}"/>.
    /// </summary>
    protected ValidatorBase()
    {}

    #endregion

    #region Properties

    /// <summary>
    /// Null until Initialize has run, since the field is assigned only there.
    /// </summary>
    TimeSeriesObjectConfigurationBase ITimeSeriesObject.Configuration
    {
      get { return this.configuration; }
    }

    /// <summary>
    /// Obtient ou défnit la série temporelle à laquelle appartient le validateur.
    /// </summary>
    /// <value>Une instance de <see cref="TimeSeriesBase{TValue}"/>.</value>
    public TimeSeriesBase< TValue > TimeSeries
    {
      get
      {
        return this.timeSeries;
      }

      // Keeps the replacement function bound to the same series as the validator.
      internal set
      {
        this.timeSeries = value;
        // The replacement function may be set before or after the series, so both setters
        // propagate the series.
        if( this.ReplacementFunction != null )
          this.ReplacementFunction.TimeSeries = value;
      }
    }
    private TimeSeriesBase< TValue > timeSeries;

    IGapFiller IValidator.ReplacementFunction
    {
      get { return this.replacementFunction; }
    }

    /// <summary>
    /// Obtient ou définit la fonction de remplacement à l'aide d'une série temporelle en entrée du validateur
    /// à utiliser pour remplacer un échantillon de données validé comme étant en faute.
    /// </summary>
    /// <value>Une instance de <see cref="GapFillerBase{T}"/>.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ ExecutionPersistable ]
    [ LocalizableDisplayName( typeof ( TimeSeriesUIResources ), nameof ( TimeSeriesUIResources.TimeSeriesGapFiller ) ) ]
    public GapFillerBase< TValue > ReplacementFunction
    {
      get
      {
        return this.replacementFunction;
      }

      set
      {
        // Reassigning the same instance is a no-op, so the series binding is left untouched.
        if( !ReferenceEquals( this.replacementFunction, value ) )
        {
          // The outgoing function is detached from the series so it no longer refers to this
          // validator's series.
          if( this.replacementFunction != null )
            this.replacementFunction.TimeSeries = null;

          this.replacementFunction = value;

          // The incoming function takes the current series, which may still be null if the series
          // has not been set yet.
          if( this.replacementFunction != null )
            this.replacementFunction.TimeSeries = this.TimeSeries;
        }
      }
    }

    /// <summary>
    /// Gets the cached data samples managed by this validator.
    /// </summary>
    /// <value>The array of <see cref="DataSample{T}" />.</value>
    [Obsolete("Use the new OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the validation operations.")]
    protected ReadOnlyCollection< DataSample< TValue > > Cache
    {
      get
      {
        // The legacy cache exists only after Initialize, which creates oldConfiguration and cache
        // together.
        if( this.oldConfiguration == null )
          throw new InvalidOperationException( TimeSeriesResources.ValidatorCacheNotInitialized );

        return this.cache.DataSamples;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Validates an output data sample.
    /// </summary>
    /// <param name="inputs">The input data for the validation process. Must not be <see langword="null"/>.</param>
    /// <param name="dataSampleValidation">The data sample to validate and to correct. Must not be <see langword="null"/>.</param>
    /// <param name="context">The validation context. Must not be <see langword="null"/>.</param>
    /// <returns><see langword="True"/> if the data sample is valid; Otherwise, <see langword="false"/>.</returns>
    /// <remarks>Cette méthode <b>doit</b> être redéfini.</remarks>
    public virtual Boolean Validate(
      TimeSeriesInputsDataSamples inputs,
      DataSampleValidation< TValue > dataSampleValidation,
      IValidationContext context )
    {
      // Argument checks run before the throw, so a null argument is reported as such rather than
      // as a missing override.
      ValidationHelper.IsNotNull( inputs, nameof( inputs ) );
      ValidationHelper.IsNotNull( dataSampleValidation, nameof( dataSampleValidation ) );
      ValidationHelper.IsNotNull( context, nameof( context ) );

      // Reached only when a derived class neither overrides this method nor keeps the legacy
      // OnValidate override path.
      throw new NotImplementedException(
        StringHelper.FormatCurrentCulture(
          TimeSeriesResources.NoValidateMethodHasBeenOverride,
          this.GetType().Name
        )
      );
    }

    /// <inheritdoc />
    public virtual void Validate( IObjectValidationContext context )
    {
      // Errors are collected through the legacy hook and then copied to the context, so overrides
      // of OnValidate still report.
      var errors = new List< ObjectValidationError >();
      this.OnValidate( errors );
      foreach( var error in errors )
      {
        context.AddError( error );
      }
    }

    /// <inheritdoc />
    public virtual void Validate( IConfigurationVersionObjectValidationContext context )
    {
      ValidationHelper.IsNotNull( context, "context" );

      var errors = new List< ObjectValidationError >();
      // Hands the store's entities to the legacy hook; errors are forwarded in the order the hook
      // added them.
      this.OnValidateVersionContext( context.EntityStore.Entities, errors );
      foreach( var error in errors )
      {
        context.AddError( error );
      }
    }

    void IValidator.InitializeDependencies(
      IReadOnlyCollection< EntityBase > entities,
      ITimeSeriesObjectDependencies dependencies )
    {
      this.OnInitializeDependencies( entities, dependencies );
    }

    internal void Initialize( ValidatorConfiguration configuration )
    {
      ValidationHelper.IsNotNull( configuration, nameof( configuration ) );

      // The replacement function is initialized first, from its own sub-configuration.
      if( this.ReplacementFunction != null )
        this.ReplacementFunction.Initialize( configuration.ReplacementFunction );

      // Initialize may run only once per instance; a second call would trip this assertion.
      ContractReboot.Assert( this.oldConfiguration == null, null );

      this.oldConfiguration = new OldValidatorConfiguration< TValue >();
      // The legacy hook runs before the cache is created because it sets the cache policy used
      // next.
      this.OnInitialize( ( IValidatorConfiguration< TValue > )this.oldConfiguration );
      this.cache = this.oldConfiguration.CachePolicy.CreateCache();
      // The cache is initialized with this validator, so the series must already be set at this
      // point.
      this.cache.Initialize( this );

      // The new hook runs after the legacy setup; the configuration is stored only once both hooks
      // have returned.
      this.OnInitialize( ( IValidatorConfiguration )configuration );
      this.configuration = configuration;
    }

    /// <summary>
    /// Adds a valid data sample to the underlying data sample cache.
    /// </summary>
    /// <param name="dataSample">The data sample to add. Must not be <see langword="null"/>.</param>
    [Obsolete("Will be deleted after when the integrators will use the new ValidatorBase API configuration declaration")]
    internal void AddInCache( DataSample< TValue > dataSample )
    {
      ValidationHelper.IsNotNull( dataSample, "dataSample" );

      // Requires Initialize to have run, since the cache is created there.
      ContractReboot.Assert( this.oldConfiguration != null, null );

      this.cache.Add( dataSample );
    }

    internal Boolean ValidateInternal(
      TimeSeriesInputsDataSamples inputs,
      DataSampleValidation< TValue > dataSampleValidation,
      IValidationContext context )
    {
      ValidationHelper.IsNotNull( inputs, nameof( inputs ) );
      ValidationHelper.IsNotNull( dataSampleValidation, nameof( dataSampleValidation ) );
      ValidationHelper.IsNotNull( context, nameof( context ) );

      // Once the new override is detected, the legacy OnValidate is skipped entirely.
      if( this.newValidateMethodOverride )
        return this.Validate( inputs, dataSampleValidation, context );

      // The first call through this path runs the legacy method; if it is the base version, it
      // sets the flag and the new Validate is used from then on.
      var result = this.OnValidate( dataSampleValidation.DataSample, DateTimeHelper.UtcMaxValueInSeconds );
      // The flag is checked again because the call above may have just set it, so the first sample
      // also goes through the new method.
      if( this.newValidateMethodOverride )
        return this.Validate( inputs, dataSampleValidation, context );
      else
        return result;
    }

    /// <summary>
    /// Validator configuration step. This method is called after the internal initialization procedures have been executed.
    /// </summary>
    /// <param name="configuration">Defines the facilities to configure the specified validator. Must not be <see langword="null"/>.</param>
    [Obsolete("Use the new OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the validation operations.")]
    protected virtual void OnInitialize( IValidatorConfiguration< TValue > configuration )
    {
      ValidationHelper.IsNotNull( configuration, nameof( configuration ) );
    }

    /// <summary>
    /// Validator configuration step. This method is called after the internal initialization procedures have been executed.
    /// </summary>
    /// <param name="configuration">Defines the facilities to configure the specified validator. Must not be <see langword="null"/>.</param>
    protected virtual void OnInitialize( IValidatorConfiguration configuration )
    {
      ValidationHelper.IsNotNull( configuration, nameof( configuration ) );
    }

    /// <summary>
    /// Called when the dependencies (objects and time series) of the current validator must be initialized.
    /// </summary>
    /// <param name="entities">The collection of the configuration entities. Must not be <see langword="null"/>.</param>
    /// <param name="dependencies">The dependencies (objects and time series) registration facility. Must not be <see langword="null"/>.</param>
    /// <remarks>
    /// Always override this method and call <c>base.OnInitializeDependencies(entities, dependencies)</c> in order to not break the
    /// normal behavior of the <see cref="ValidatorBase{TValue}"/> class.
    /// </remarks>
    protected virtual void OnInitializeDependencies(
      IReadOnlyCollection< EntityBase > entities,
      ITimeSeriesObjectDependencies dependencies )
    {
      ValidationHelper.IsNotNull( dependencies, nameof( dependencies ) );

      // Typed through IGapFiller to reach its InitializeDependencies member.
      IGapFiller replacementFunction = this.ReplacementFunction;
      if( replacementFunction != null )
        replacementFunction.InitializeDependencies( entities, dependencies );
    }

    /// <summary>
    /// Validates a data sample.
    /// </summary>
    /// <param name="dataSample">The data sample to validate. Never <see langword="null"/>.</param>
    /// <param name="forecastTime">The forecast time of the series the underlying validator is associated with. Never <see langword="null"/>.</param>
    /// <returns><see langword="True" /> if the specified data sample is valid, otherwise; <see langword="false" />.</returns>
    /// <remarks>
    /// If this method is not overridden, the
    /// <see cref="ValidatorBase{TValue}.Validate(TimeSeriesInputsDataSamples, DataSampleValidation{TValue}, IValidationContext)"/>
    /// method is used instead to validate the data samples.
    /// </remarks>
    [Obsolete("Overrides the Validate(IObjectValidationContext) method instead")]
    protected virtual Boolean OnValidate( DataSample< TValue > dataSample, DateTime forecastTime )
    {
      ContractReboot.Requires< ArgumentNullException >( dataSample != null, null );
      ValidationHelper.IsUtcDateTime( forecastTime, "forecastTime" );
      ValidationHelper.HasNoMillisecond( forecastTime, "forecastTime" );

      // Reaching this base version means no derived class replaced it, which marks the new
      // Validate as the one to use.
      this.newValidateMethodOverride = true;
      return true;
    }

    /// <summary>
    /// When overridden in a derived class, validates specific behavior or states of the current instance.
    /// </summary>
    /// <param name="errors">The collection of errors. Never <see langword="null"/>.</param>
    [Obsolete("Overrides the Validate(IObjectValidationContext) method instead")]
    protected virtual void OnValidate( ICollection< ObjectValidationError > errors )
    {
      ValidationHelper.IsNotNull( errors, nameof( errors ) );
    }

    /// <summary>
    /// When overridden in a derived class, validates a given configuration version of the specified processing graph.
    /// </summary>
    /// <param name="entities">The entities. Never <see langword="null"/>.</param>
    /// <param name="errors">The errors. Never <see langword="null"/>.</param>
    [Obsolete("Overrides the Validate(IConfigurationVersionObjectValidationContext) method instead")]
    protected virtual void OnValidateVersionContext(
      ReadOnlyCollection< IEntityBase > entities,
      ICollection< ObjectValidationError > errors )
    {
      ValidationHelper.IsNotNull( entities, nameof( entities ) );
      ValidationHelper.IsNotNull( errors, nameof( errors ) );
    }

    #endregion
  }

  /// <summary>
  /// Classe de base non typée pour les validateurs de séries temporelles.
  /// </summary>
  [DataContract( Name = "ValidatorBase", Namespace = Em2sConstants.Em2sXmlNamespace )]
  public abstract class ValidatorBase
  {
    #region Constructors

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ValidatorBase"/>.
    /// </summary>
    protected ValidatorBase()
    {}

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the origin of the current validator (new, copy or cloned).
    /// </summary>
    /// <value>The origin of the validator.</value>
    [DataMember]
    [ConfigurationPersistable]
    public String Origin { get; set; }

    #endregion
  }
}
