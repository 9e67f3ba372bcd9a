using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Classe de base pour les méthodes de calcul qui se font instantanément.
/// </summary>
/// <typeparam name="TValue">Type de la valeur de sortie.</typeparam>
[DataContract(Name = "InstantaneousComputeMethodWithTimeWindowBase{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
public abstract class InstantaneousComputeMethodWithTimeWindowBase<TValue> : InstantaneousComputeMethodBase<TValue>, IMethodWithPreviousValueExtension
{
    /// <summary>
    /// Définit si, quand il n'y a pas de valeur pour un onglet de calcul donné, il faut reprendre la valeur de l'onglet précédent.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ExtendPreviousValue))]
    public bool ExtendPreviousValue
    {
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }

    /// <summary>
    /// Fenêtre de calcul.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(TimeWindow))]
    public TimePeriod TimeWindow { get; set; } = default!;

    /// <summary>
    /// Permet de définir si on doit récupérer l'échantillon à la date de fin de la période de calcul ou non. Par défaut
    /// on ne prend pas cet échantillon.
    /// </summary>
    protected virtual bool IncludeDataSampleAtEndTime => false;

    /// <summary>
    /// Permet de définir si on doit récupérer l'échantillon après la date de fin de la période de calcul ou non. Par défaut
    /// on ne prend pas cet échantillon.
    /// </summary>
    protected virtual bool IncludeDataSampleAfterThePeriod => false;
    
    /// <summary>
    /// Input window runs from compute time minus the window duration up to the compute time.
    /// </summary>
    protected override IComputeMethodContext PrepareComputeMethodContext(IInstantComputeContext context, DateTime time) =>
        new ComputeMethodContext(context.ServiceProvider, GetInputDataStartTime(time), time);

    protected override TimeSeriesInputDataFilter BuildTimeSeriesInputDataFilter(
        TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext) =>
        new TimeSeriesInputDataFilterBuilder(base.BuildTimeSeriesInputDataFilter(timeSeries, inputDataSamples, computeContext))
            .WithPreviousSampleQueryPolicy(ExtendPreviousValue ? PreviousSampleQueryPolicy.WhenNoSampleAtStartTime : PreviousSampleQueryPolicy.Never)
            .WithIncludeDataSampleAtEndTime(IncludeDataSampleAtEndTime)
            .WithIncludeDataSampleAfterThePeriod(IncludeDataSampleAfterThePeriod)
            .Build();

    /// <summary>
    /// Configure les entrées d'un Inputs pour un calcul instantané avec deux états. Le second état est automatiquement pris dans les données disponibles.
    /// </summary>
    /// <param name="configuration">Configuration des entrées sur laquelle l'ajouter</param>
    /// <param name="timeSeries">Série temporelle de l'état</param>
    protected void ConfigureInputData(IInstantComputeMethodConfiguration configuration, ScalarTimeSeries timeSeries)
    {
        var span = GetBeforeTimeSpanForInputWindow();
        // Extending the previous value reads back MaxGap further so an older sample is available;
        // a null MaxGap adds nothing.
        var maxGapSpan = ExtendPreviousValue ? MaxGap?.RoundToSeconds() ?? TimeSpan.Zero :  TimeSpan.Zero;

        configuration.SetupInputWindow<double>(timeSeries)
            .TakeBefore(span + maxGapSpan)
                .IncludeBeginningDataSample();
    }
    
    /// <returns>Retourne la date de début du calcul.</returns>
    private DateTime GetInputDataStartTime(DateTime computeTime) =>
        computeTime.Add(-TimeWindow.GetTimeSpanDuration(computeTime, TimeSpan.Zero, false));
    
    /// <returns>Retourne la fenêtre de lecture pour un calcul instantané.</returns>
    private TimeSpan GetBeforeTimeSpanForInputWindow()
    {
        var computeTime = new DateTime(2020, 1, 5).ToUniversalTime();
        var from = GetInputDataStartTime(computeTime);

        // A window ending at or before the compute time gives zero, never a negative span.
        return from.Ticks < computeTime.Ticks ? new TimeSpan(computeTime.Ticks - from.Ticks) : TimeSpan.Zero;
    }
}
