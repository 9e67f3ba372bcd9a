using System;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Classe de base pour les méthodes de calcul qui se font instantanément.
/// </summary>
/// <typeparam name="TValue">Type de la valeur de sortie.</typeparam>
[DataContract(Name = "InstantaneousComputeMethodBase{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
public abstract class InstantaneousComputeMethodBase<TValue> : InstantComputeMethodBase<TValue>,
    IMethodWithInvalidAndMissingFiltering
{
    /// <summary>
    /// Définit si on doit ignorer les valeurs explicitement invalides pour le calcul.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(IgnoreInvalidValues))]
    public bool IgnoreInvalidValues { get; set; }

    /// <summary>
    /// Définit si on doit ignorer les valeurs explicitement manquantes pour le calcul.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(IgnoreMissingValues))]
    public bool IgnoreMissingValues { get; set; }
    
    /// <summary>
    /// Écart maximum entre deux données.
    /// </summary>
    /// <remarks>
    /// En dessous de cet écart, on fait une interpolation linéaire entre les valeurs disponibles.
    /// Autrement, on applique comme résultat soit la valeur existante plus ancienne dans la limite de l'écart maximum
    /// soit, si on ignore les valeurs manquantes, on applique la valeur existante plus récente dans la limite de l'écart
    /// maximum.
    /// </remarks>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveTimeSpan(AllowZero = false)]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(MaxGap))]
    public virtual TimeSpan? MaxGap { get; set; }

    /// <summary>
    /// Définit si, quand il n'y a pas de valeur, on peut aller récupérer la valeur soit précédente soit postérieure à la période de calcul.
    /// </summary>
    [Obsolete("Please use BaseExtendPreviousValue property instead.")]
    public bool ExtendLatestValueForEmptyTimeSeries
    {
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }

    /// <summary>
    /// Définit si, quand il n'y a pas de valeur, on peut aller récupérer la valeur soit précédente soit postérieure à la période de calcul.
    /// </summary>
    public bool BaseExtendPreviousValue { get; set; }

    /// <summary>
    /// Sealed so every subclass gets the same order: build the context first, since its start and
    /// end times drive the input filtering.
    /// </summary>
    public sealed override DataSample<TValue> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
    {
        var context = PrepareComputeMethodContext(computeContext, time);
        var dataSamples = PrepareInputsDataSamples(inputDataSamples, context);
        return OnCompute(dataSamples, time, context);
    }

    protected abstract DataSample<TValue> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext);
    
    /// <summary>
    /// The previous sample is asked only when the beginning sample is missing; the time-window
    /// subclass replaces this policy.
    /// </summary>
    protected virtual TimeSeriesInputDataFilter BuildTimeSeriesInputDataFilter(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext) =>
        new TimeSeriesInputDataFilterBuilder(timeSeries, inputDataSamples,
                computeContext.InputDataStartTime, computeContext.InputDataEndTime)
        .WithIncludeDataSampleAtEndTime(true)
        .WithIgnoreInvalidValues(IgnoreInvalidValues)
        .WithIgnoreMissingValues(IgnoreMissingValues)
        .WithPreviousSampleQueryPolicy(BaseExtendPreviousValue ? PreviousSampleQueryPolicy.OnlyWhenBeginSampleIsMissing : PreviousSampleQueryPolicy.Never)
        .Build();

    /// <summary>
    /// Without a window, input start and end both equal the compute time.
    /// </summary>
    protected virtual IComputeMethodContext PrepareComputeMethodContext(IInstantComputeContext context, DateTime time) =>
        new ComputeMethodContext(context.ServiceProvider, time, time);

    protected virtual ITimeSeriesDataSamples PrepareInputDataSamples(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext)
    {
        var query = BuildTimeSeriesInputDataFilter(timeSeries, inputDataSamples, computeContext);
        var legacyFiltering = UseLegacyMissingAndInvalidManagementRule(computeContext);
        // Cast assumes every series here holds values of TValue; a series of another type throws
        // when enumerated.
        var dataSamples = query.FilterInputDataSamples(legacyFiltering).Cast<DataSample<TValue>>();
        return new TimeSeriesDataSamples<TValue>((ITimeSeries<TValue>)timeSeries, dataSamples);
    }
    
    private TimeSeriesInputsDataSamples PrepareInputsDataSamples(TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext) =>
        new(inputDataSamples.DataSamples.Select(ds => PrepareInputDataSamples(ds.Key, inputDataSamples, computeContext)));
}
