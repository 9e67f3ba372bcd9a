namespace FendaVia.Em2s.TimeSeries
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Linq;
  using System.Runtime.Serialization;

  using DataAnnotations;
  using Configuration;
  using Execution;

  /// <summary>
  /// <para>Un validateur de pente est un validateur permettant de déterminer si la valeur d'un
  /// échantillon de donnée pour une série temporelle scalaire donnée respecte une pente valide.
  /// Cette pente doit se trouver dans l'intervalle : [<see cref="ScalarSlopeValidator.MinSlopeValue"/>, <see cref="ScalarSlopeValidator.MaxSlopeValue"/>].</para>
  /// <para>La pente est calculée entre l'échantillon de donnée actuel et le dernier échantillon de donnée de la même série
  /// qui le précède, recherché dans une fenêtre de durée <see cref="ScalarSlopeValidator.MaximumLastDataSampleTimeSpan"/>.</para>
  /// <list type="bullet">
  ///   <item><see cref="MaximumLastDataSampleTimeSpan"/> : Durée maximale entre l'échantillon de donnée actuel et l'échantillon précédent.
  ///   Si aucun échantillon précédent n'est trouvé dans cette durée, la pente n'est pas calculée et l'échantillon est considéré valide.</item>
  ///   <item><see cref="SlopeTimeSpan"/> : Durée utilisée comme base pour exprimer les propriétés <see cref="MinSlopeValue"/> et <see cref="MaxSlopeValue"/>.</item>
  ///   <item><see cref="MaxSlopeValue"/> et <see cref="MinSlopeValue"/> : Le coefficient directeur maximal et minimal. La pente est calculée en prenant la différence
  ///   entre deux valeurs de données puis en la divisant par le temps de cet intervalle.</item>
  /// </list>
  /// <para>À noter qu'il est possible que les données aient une variation négative ou positive, donc le coefficient
  /// directeur peut être négatif.</para>
  /// <para>Si l'échantillon actuel ou l'échantillon précédent est manquant, l'échantillon est considéré valide.</para>
  /// </summary>
  /// <threadsafety static="true" instance="false"/>
  [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarSlopeValidator ) ) ]
  [ DataContract( Namespace = Em2sConstants.Em2sXmlNamespace ) ]
  public class ScalarSlopeValidator : ValidatorBase< Double >
  {
    #region Constructor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ScalarSlopeValidator"/>.
    /// </summary>
    public ScalarSlopeValidator()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Durée maximale entre l'échantillon de donnée actuel et l'échantillon précédent de la série.
    /// </summary>
    /// <value>Durée maximale entre l'échantillon de donnée actuel et l'échantillon précédent de la série.
    /// Cette durée doit être supérieure à <see cref="TimeSpan.Zero"/>.</value>
    [ DataMember ]
    [ Required ]
    [ ConfigurationPersistable ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.MaximumLastDataSampleTimeSpan ) ) ]
    [ PositiveTimeSpan( AllowZero = false ) ]
    public TimeSpan MaximumLastDataSampleTimeSpan { get; set; }

    /// <summary>
    /// Durée utilisée comme base pour calculer la valeur de la pente entre deux valeurs.
    /// </summary>
    /// <value>La durée de référence des bornes de la pente. Cette durée doit être supérieure à <see cref="TimeSpan.Zero"/>.</value>
    [ DataMember ]
    [ Required ]
    [ ConfigurationPersistable ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarSlopeValidatorSlopeTimeSpan ) ) ]
    [ PositiveTimeSpan( AllowZero = false ) ]
    public TimeSpan SlopeTimeSpan { get; set; }

    /// <summary>
    /// Obtient ou définit la slope maximale à laquelle la différence entre deux données successives ne doit pas dépasser
    /// dans le temps accordée par la propriété <see cref="ScalarSlopeValidator.SlopeTimeSpan"/>.
    /// </summary>
    /// <value>La différence acceptée au maximum entre deux données successives dans le temps accordée par <see cref="ScalarSlopeValidator.SlopeTimeSpan"/>.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ GreaterOrEqualThan( nameof( ScalarSlopeValidator.MinSlopeValue ) ) ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarSlopeValidatorMaxSlopeValue ) ) ]
    public Double MaxSlopeValue { get; set; }

    /// <summary>
    /// Obtient ou définit la pente (coefficient directeur) minimale en dessous de laquelle la différence entre deux données successives ne doit pas descendre.
    /// </summary>
    /// <value>La différence acceptée au minimum entre deux données successives dans le temps accordée par <see cref="ScalarSlopeValidator.SlopeTimeSpan"/>.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarSlopeValidatorMinSlopeValue ) ) ]
    public Double MinSlopeValue { get; set; }

    /// <summary>
    /// Converts the configured bound into units per second so it can be compared with the
    /// per-second slope in Validate; for example 10 per 5 minutes gives 10 / 300 = 0.0333 per
    /// second.
    /// </summary>
    private Double MaxSlopePerSecond
    {
      get
      {
        var maxSlopePerSecond = this.MaxSlopeValue / this.SlopeTimeSpan.TotalSeconds;
        return maxSlopePerSecond;
      }
    }

    /// <summary>
    /// Same conversion as the maximum; a negative MinSlopeValue stays negative, allowing for
    /// falling values. SlopeTimeSpan must be non-zero or the division yields infinity or NaN.
    /// </summary>
    private Double MinSlopePerSecond
    {
      get
      {
        var minSlopePerSecond = this.MinSlopeValue / this.SlopeTimeSpan.TotalSeconds;
        return minSlopePerSecond;
      }
    }

    #endregion

    #region Validator methods

    /// <summary>
    /// Valide un échantillon de donnée selon sa pente configurée.
    /// </summary>
    /// <param name="inputs">Containe les valeurs des échantillons des données d'entrée. Ne doit pas être <see langword="null"/>.</param>
    /// <param name="dataSampleValidation">Échantillon de donnée à valider. Ne doit pas être <see langword="null"/>.</param>
    /// <param name="context">Contexte d'une validation d'échantillon de données. Ne doit pas être <see langword="null"/>.</param>
    /// <returns><see langword="True" /> si l'échantillon de donnée est valide; Sinon, <see langword="false"/>.
    /// <para>Un échantillon de donnée est valide si, et seulement si :</para>
    /// <para> - aucun échantillon précédent n'est disponible, ou l'un des deux échantillons est manquant, ou</para>
    /// <para> - la pente calculée se trouve entre <see cref="ScalarSlopeValidator.MinSlopeValue"/> et <see cref="ScalarSlopeValidator.MaxSlopeValue"/>.
    /// </para></returns>
    public override Boolean Validate(
      TimeSeriesInputsDataSamples inputs,
      DataSampleValidation< Double > dataSampleValidation,
      IValidationContext context )
    {
      // Reads the input window set up in OnInitialize, which reaches back
      // MaximumLastDataSampleTimeSpan before the current sample.
      var inputDataSamples = inputs.Get< Double >( this.TimeSeries );
      // LastOrDefault with a strict time comparison takes the latest sample strictly earlier than
      // the current one; this relies on the window being ordered by time.
      var previousValidDataSample = inputDataSamples.LastOrDefault( s => s.Time < dataSampleValidation.DataSample.Time );
      // With no earlier sample in the window, or either sample missing, no slope can be computed
      // and the sample is treated as valid.
      if( previousValidDataSample == null ||
        dataSampleValidation.DataSample.IsMissing ||
        previousValidDataSample.IsMissing )
      {
        return true;
      }

      // The elapsed time is strictly positive because the previous sample was selected with a
      // strict earlier-than test, so the division below never divides by zero.
      var elapsedTime = dataSampleValidation.DataSample.Time - previousValidDataSample.Time;
      // Example: going from 100 to 130 in 60 seconds gives a slope of 0.5 per second, compared
      // with the per-second bounds.
      var slope = ( dataSampleValidation.DataSample.Value - previousValidDataSample.Value ) / elapsedTime.TotalSeconds;
      // Both comparisons are strict, so a slope exactly equal to a bound is accepted.
      if( slope > this.MaxSlopePerSecond ||
          slope < this.MinSlopePerSecond )
      {
        return false;
      }

      return true;
    }

    /// <inheritdoc />
    protected override void OnInitializeDependencies(
      IReadOnlyCollection< EntityBase > entities,
      ITimeSeriesObjectDependencies dependencies )
    {
      // The base call registers the replacement function's dependencies and must come first.
      base.OnInitializeDependencies( entities, dependencies );
      // Declares this validator's own series as an input, because the slope needs the earlier
      // samples of that series.
      dependencies.RegisterInputs( this.TimeSeries );
    }

    /// <inheritdoc />
    protected override void OnInitialize( IValidatorConfiguration configuration )
    {
      base.OnInitialize( configuration );

      // The window size equals MaximumLastDataSampleTimeSpan; TakeBefore rejects a zero duration
      // or one with milliseconds, so the property must meet both rules.
      configuration.SetupInputWindow< Double >( this.TimeSeries )
                   .TakeBefore( this.MaximumLastDataSampleTimeSpan );
    }

    #endregion
  }
}
