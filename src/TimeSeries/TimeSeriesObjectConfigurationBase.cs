using System;
using System.Collections.Generic;
using System.Linq;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Base class for the time series computing method.
/// </summary>
internal abstract class TimeSeriesObjectConfigurationBase
{
    /// <summary>
    /// This is the computed series that owns these input windows, and the name used in error
    /// messages.
    /// </summary>
    private readonly TimeSeriesBase timeSeries;

    /// <summary>
    /// The keys are the ids of the registered inputs, and a null value means the input is
    /// registered but its window is not built yet. Any id outside these keys is rejected.
    /// </summary>
    private readonly IDictionary<Guid, InputTimeSeriesWindowConfigurationBase> inputsWindow;

    /// <summary>
    /// Once this is set, CheckIsEditable blocks any further window setup.
    /// </summary>
    private bool frozen;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesObjectConfigurationBase"/> class.
    /// </summary>
    /// <param name="timeSeries">The time series.</param>
    /// <param name="inputTimeSeries">The inputs time series.</param>
    /// <exception cref="ArgumentNullException">
    ///     <paramref name="timeSeries"/> is <see langword="null"/>.
    ///     -or-
    ///     <paramref name="inputTimeSeries"/> is <see langword="null"/>.
    /// </exception>
    protected TimeSeriesObjectConfigurationBase(TimeSeriesBase timeSeries, IReadOnlyList<TimeSeriesBase> inputTimeSeries)
    {
        // Both arguments must be non-null, since the loop below walks inputTimeSeries.
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(inputTimeSeries, nameof(inputTimeSeries));

        this.timeSeries = timeSeries;
        // The capacity is sized to the input count, because there is one entry per input.
        inputsWindow = new Dictionary<Guid, InputTimeSeriesWindowConfigurationBase>(inputTimeSeries.Count);

        foreach (var input in inputTimeSeries)
        {
            // Dictionary.Add throws on a duplicate key, so two inputs with the same Id fail
            // construction.
            inputsWindow.Add(input.Id, null);
        }
    }

    /// <summary>
    /// Gets the time series.
    /// </summary>
    /// <value>
    /// The time series.
    /// </value>
    public TimeSeriesBase TimeSeries => timeSeries;

    /// <summary>
    /// Gets the input window for the specified time series.
    /// </summary>
    /// <param name="input">The input time series.</param>
    /// <returns>
    /// The period compute method of the specified time series window.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// The specified time series is not registered in this compute method.
    /// </exception>
    public InputTimeSeriesWindowConfigurationBase GetInputWindow(TimeSeriesBase input)
    {
        // input is not null-checked, so a null input throws on input.Id rather than reaching this
        // ArgumentException.
        if (!inputsWindow.TryGetValue(input.Id, out var configuration))
        {
            throw new ArgumentException(StringHelper.FormatCurrentUICulture
                (
                    TimeSeriesResources.NotRegisteredInputTimeSeries,
                    input.Name,
                    timeSeries.Name,
                    input.Id,
                    timeSeries.Id
                ),
                nameof(input));
        }

        // An input that has no window set up yet gets a default one, created lazily the first time
        // it is read.
        if (configuration == null)
        {
            // fluentApi is false for this default window, so a later fluent SetupInputWindow for
            // this input throws InvalidOperationException.
            configuration = CreateConfigurationInputWindow(TimeSeries, input, false);
            // The default window is frozen right away, so callers cannot change it even before the
            // whole configuration is frozen.
            configuration.Freeze();

            // The window is cached so that later calls return the same instance.
            inputsWindow[input.Id] = configuration;
        }

        return configuration;
    }

    /// <summary>
    /// Checks this instance.
    /// </summary>
    public virtual void Check()
    {
        // Inputs whose window was never set up or read are skipped.
        foreach (var input in inputsWindow.Values.Where(input => input != null))
        {
            input.Check();
        }
    }

    /// <summary>
    /// Freeze this instance.
    /// </summary>
    public virtual void Freeze()
    {
        // Only windows that exist now get frozen; any created later by GetInputWindow are frozen
        // on creation.
        foreach (var input in inputsWindow.Values.Where(input => input != null))
        {
            input.Freeze();
        }

        // The flag is set after the windows are frozen, and from then on both SetupInputWindow
        // overloads throw.
        frozen = true;
    }

    /// <summary>
    /// Sets up the input window.
    /// </summary>
    /// <typeparam name="TValue">The type of the values of the input time series.</typeparam>
    /// <param name="input">The input to configure.</param>
    /// <param name="timeWindow">The time window for the input.</param>
    /// <param name="includeBeginningDataSample">if set to <see langword="true"/> the beginning data sample should be included.</param>
    /// <param name="includeEndingDataSample">if set to <see langword="true"/> the ending data sample should be included.</param>
    /// <exception cref="ArgumentNullException"><paramref name="input" /> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="input"/> is not registered.</exception>
    /// <exception cref="InvalidOperationException">A time series window for <paramref name="input"/> is already configured.</exception>
    [Obsolete("Use the SetupInputWindow(TimeSeriesBase<TValue>) method instead with the fluent configuration.")]
    protected void SetupInputWindow<TValue>(TimeSeriesBase<TValue> input, TimeSpan timeWindow, bool includeBeginningDataSample, bool includeEndingDataSample)
    {
        ValidationHelper.IsNotNull(input, nameof(input));
        // The window must be strictly positive, so a zero or negative TimeSpan fails with
        // ArgumentException.
        Contract.Requires<ArgumentException>(timeWindow > TimeSpan.Zero);

        // Setting up a window after Freeze throws InvalidOperationException.
        CheckIsEditable();

        if (!inputsWindow.TryGetValue(input.Id, out var inputWindow))
        {
            throw new ArgumentException(StringHelper.FormatCurrentUICulture
                (
                    TimeSeriesResources.NotRegisteredInputTimeSeries,
                    input.Name,
                    timeSeries.Name,
                    input.Id,
                    timeSeries.Id
                ),
                nameof(input));
        }

        // Each input can be configured only once, so a second call for the same input throws,
        // whichever API made the first one.
        if (inputWindow == null)
        {
            // fluentApi is false, which marks this window as made by the old API so the fluent
            // overload will refuse it.
            IPeriodicComputeMethodConfigurationInputWindow configuration = new PeriodicComputeMethodConfigurationInputWindow(TimeSeries, input, false);
            configuration.TakeBefore(timeWindow);

            if (includeBeginningDataSample)
            {
                configuration.IncludeBeginningDataSample();
            }

            if (includeEndingDataSample)
            {
                configuration.IncludeEndingDataSample();
            }

            // The interface variable is cast back to the concrete class so it can be stored as an
            // InputTimeSeriesWindowConfigurationBase.
            inputsWindow[input.Id] = (PeriodicComputeMethodConfigurationInputWindow)configuration;
        }
        else
        {
            throw new InvalidOperationException(TimeSeriesResources.TimeSeriesWindowAlreadyConfigured);
        }
    }

    /// <summary>
    /// Sets up the input window.
    /// </summary>
    /// <typeparam name="TValue">The type of the values of the input time series.</typeparam>
    /// <param name="input">The input to configure.</param>
    /// <exception cref="ArgumentException"><paramref name="input"/> is not registered.</exception>
    /// <exception cref="InvalidOperationException">A time series window for <paramref name="input"/> is already configured with the old API.</exception>
    protected InputTimeSeriesWindowConfigurationBase SetupInputWindow<TValue>(TimeSeriesBase<TValue> input)
    {
        // input is not null-checked; a null input throws when input.Id is read.
        CheckIsEditable();

        if (!inputsWindow.TryGetValue(input.Id, out var configuration))
        {
            throw new ArgumentException(StringHelper.FormatCurrentUICulture
                (
                    TimeSeriesResources.NotRegisteredInputTimeSeries,
                    input.Name,
                    timeSeries.Name,
                    input.Id,
                    timeSeries.Id
                ),
                nameof(input));
        }

        if (configuration == null)
        {
            // The window is built with fluentApi true and is left unfrozen, so the caller can keep
            // configuring the returned object.
            configuration = CreateConfigurationInputWindow(TimeSeries, input, true);

            // Repeated fluent calls for the same input return this same stored window.
            inputsWindow[input.Id] = configuration;
        }
        else if (!configuration.FluentApi)
        {
            // A window that the old API or GetInputWindow already created cannot be taken over by
            // the fluent API.
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                TimeSeriesResources.InputWindowAlreadyConfiguredWithOldApi,
                TimeSeries.Id,
                TimeSeries.Name,
                input.Id,
                input.Name
            ));
        }

        return configuration;
    }

    /// <summary>
    /// Method to check if the object is editable.
    /// </summary>
    /// <exception cref="InvalidOperationException"> The object is frozen and can not be modified.</exception>
    protected void CheckIsEditable()
    {
        // Every mutating setup call goes through this guard first.
        if (frozen)
        {
            throw new InvalidOperationException(TimeSeriesResources.UnableChangeConfigurationTimeSeriesComputeMethod);
        }
    }

    /// <summary>
    /// Creates the configuration input window.
    /// </summary>
    /// <param name="timeSeries">The time series.</param>
    /// <param name="input">The input time series.</param>
    /// <param name="fluentApi">Indicates whether the fluent API is to be used.</param>
    /// <returns>
    /// The configuration for the input windows.
    /// </returns>
    protected abstract InputTimeSeriesWindowConfigurationBase CreateConfigurationInputWindow(TimeSeriesBase timeSeries, TimeSeriesBase input, bool fluentApi);
}
