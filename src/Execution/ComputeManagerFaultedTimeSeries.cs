using System.Diagnostics.CodeAnalysis;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Gets information about faulted time series during a computation.
/// </summary>
public sealed class ComputeManagerFaultedTimeSeries
{
    private readonly TimeSeriesBase timeSeries;
    private readonly Guid id;
    private readonly string name;
    private readonly string mnemonic;
    private readonly Exception exception;

    /// <summary>
    /// The id, name and mnemonic are copied at construction, so they keep the values from the
    /// moment of failure even if the series changes later.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the ValidationHelper class.")]
    internal ComputeManagerFaultedTimeSeries(TimeSeriesBase timeSeries, Exception exception)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(exception, nameof(exception));

        this.timeSeries = timeSeries;
        this.id = timeSeries.Id;
        this.name = timeSeries.Name;
        this.mnemonic = timeSeries.Mnemonic;
        this.exception = exception;
    }

    /// <summary>
    /// Gets the identifier of the faulted timeseries.
    /// </summary>
    public Guid Id
    {
        get
        {
            return this.id;
        }
    }

    /// <summary>
    /// Gets the name of the faulted timeseries.
    /// </summary>
    public string Name
    {
        get
        {
            return this.name;
        }
    }

    /// <summary>
    /// Gets the mnemonic of the faulted timeseries.
    /// </summary>
    public string Mnemonic
    {
        get
        {
            return this.mnemonic;
        }
    }

    /// <summary>
    /// Gets the timeseries.
    /// </summary>
    public TimeSeriesBase TimeSeries
    {
        get
        {
            return this.timeSeries;
        }
    }

    /// <summary>
    /// Gets the eventual exception thrown during the computation.
    /// </summary>
    public Exception Exception
    {
        get
        {
            return this.exception;
        }
    }
}
