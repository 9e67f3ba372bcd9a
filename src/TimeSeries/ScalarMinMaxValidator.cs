namespace FendaVia.Em2s.TimeSeries
{
  using System;
  using System.Runtime.Serialization;

  using DataAnnotations;
  using Configuration;
  using Execution;
  using Metadata;

  /// <summary>
  /// <para>Un validateur d'amplitude absolue est un validateur permettant de déterminer si la valeur d'un
  /// échantillon de donnée pour une série temporelle scalaire donnée se trouve entre deux bornes absolues.</para>
  /// <para>Deux propriétés doivent être initialisées de manière obligatoire, « <see cref="ScalarMinMaxValidator.MinValue"/> » et « <see cref="ScalarMinMaxValidator.MaxValue"/> ».
  /// Ces deux propriétés sont en <see cref="Nullable{Double}"/> mais pour que la validation soit applicable, l'une des deux doit être différente de <see langword="null"/>.
  /// Toutefois, il est possible de combiner les deux si nécessaire afin d'avoir un intervalle spécifique. La <see cref="ScalarMinMaxValidator.MaxValue"/> ne peut pas
  /// être inférieure à <see cref="ScalarMinMaxValidator.MinValue"/>.</para>
  /// <para>Lors de la validation d'un échantillion de donnée, la valeur de l'échantillon est comparée à la valeur de <see cref="ScalarMinMaxValidator.MaxValue"/> s'il y a un borne maximale spécifiée,
  /// et elle est comparée à <see cref="ScalarMinMaxValidator.MinValue"/> s'il y a une borne minimale spécifiée. Si les conditions de validation sont satisfaites, un résultat <see langword="true"/>
  /// est retourné. Dans les cas contraires, un résultat <see langword="false"/> est retourné.</para>
  /// </summary>
  /// <threadsafety static="true" instance="false"/>
  [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarMinMaxValidator ) ) ]
  [ DataContract( Namespace = Em2sConstants.Em2sXmlNamespace ) ]
  public class ScalarMinMaxValidator : ValidatorBase<Double>
  {
    #region Constructor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ScalarMinMaxValidator"/>.
    /// </summary>
    public ScalarMinMaxValidator()
    {}

    #endregion

    #region Properties

    /// <summary>
    /// Obtient ou définit la borne minimale du validateur d'amplitude absolue.
    /// </summary>
    /// <value><see cref="Nullable{Double}"/> contenant la borne minimale valide de l'intervalle de validation.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarMinMaxValidatorMinValue ) ) ]
    public Double? MinValue { get; set; }

    /// <summary>
    /// Obtient ou définit la borne maximale du validateur d'amplitude absolue, ne pouvant pas être inférieure.
    /// </summary>
    /// <value><see cref="Nullable{Double}"/> contenant la borne maximale valide de l'intervalle de validation.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ GreaterOrEqualThan( nameof( ScalarMinMaxValidator.MinValue ) ) ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarMinMaxValidatorMaxValue ) ) ]
    public Double? MaxValue { get; set; }

    /// <summary>
    /// Gets or sets the valid fixed value for this validator.
    /// </summary>
    /// <value>The <see cref="Nullable{Double}"/> containing the fixed valid value.</value>
    [ DataMember ]
    [ ConfigurationPersistable ]
    [ LocalizableDisplayName( typeof( TimeSeriesUIResources ), nameof( TimeSeriesUIResources.ScalarMinMaxValidatorValidConstantValue ) ) ]
    public Double? ValidConstantValue { get; set; }

    #endregion

    #region Validator methods

    /// <summary>
    /// Valide un échantillon de donnée selon comment l'amplitude absolue du validateur est configurée.
    /// </summary>
    /// <param name="inputs">Containe les valeurs des échantillons des données d'entrée. Ne doit pas être <see langword="null"/>.</param>
    /// <param name="dataSampleValidation">Échantillon de donnée à valider. Ne doit pas être <see langword="null"/>.</param>
    /// <param name="context">Contexte d'une validation d'échantillon de données. Ne doit pas être <see langword="null"/>.</param>
    /// <returns><see langword="True" /> si l'échantillon de donnée est valide; Sinon, <see langword="false"/>.
    /// <para>Un échantillon de donnée est valide si, et seulement si :</para>
    /// <para> - sa valeur est égale à <see cref="ScalarMinMaxValidator.ValidConstantValue"/>, ou</para>
    /// <para> - sa valeur n'est ni inférieure à <see cref="ScalarMinMaxValidator.MinValue"/> ni supérieure à <see cref="ScalarMinMaxValidator.MaxValue"/>.
    /// </para></returns>
    public override Boolean Validate(
      TimeSeriesInputsDataSamples inputs,
      DataSampleValidation< Double > dataSampleValidation,
      IValidationContext context )
    {
      // The constant shortcut applies only to a present sample; a missing one falls through to the
      // bound checks below.
      if ( !dataSampleValidation.DataSample.IsMissing )
      {
        // Read the property once so the HasValue test and the Value read see the same value even
        // if the property is reassigned in between.
        var validConstantValueCopy = this.ValidConstantValue;
        if ( validConstantValueCopy.HasValue )
        {
          // Equality uses a tolerance of 1e-09, so a sample of 5.0000000001 still matches a
          // constant of 5 and is accepted even when 5 lies outside the bounds.
          if ( dataSampleValidation.DataSample.HasValueEqualTo( validConstantValueCopy.Value, 1e-09 ) )
            return true;
        }
      }

      // Comparing with a null MinValue is lifted to false in C#, so an unset bound never rejects;
      // the same holds for NaN values.
      if ( dataSampleValidation.DataSample.Value < this.MinValue )
        return false;

      // As with the minimum, a null MaxValue makes this comparison false, so only a configured
      // upper bound can reject the sample.
      if ( dataSampleValidation.DataSample.Value > this.MaxValue )
        return false;

      // A sample equal to either bound is accepted, because both comparisons are strict.
      return true;
    }

    /// <inheritdoc />
    public override void Validate( IObjectValidationContext context )
    {
      // The base call runs first so errors from the legacy OnValidate hook are reported before
      // this class's own checks.
      base.Validate( context );

      // With both bounds null every sample would pass, so this configuration is reported as an
      // error on MinValue with both display names as message arguments.
      if( this.MinValue == null && this.MaxValue == null )
        context.AddPropertyError( () => this.MinValue, TimeSeriesUIResources.ScalarMinMaxValidatorNullValues, context.ModelMetadata.GetDisplayName< ScalarMinMaxValidator >( v => v.MinValue ), context.ModelMetadata.GetDisplayName< ScalarMinMaxValidator >( v => v.MaxValue ) );
    }

    #endregion
  }
}
