using System;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Event arguments for a time series notification event.
/// </summary>
/// <seealso cref="EventArgs" />
public class TimeSeriesNotificationEventArgs : EventArgs
{
    /// <summary>
    /// This field is set once in the constructor and is never null afterwards.
    /// </summary>
    private readonly TimeSeriesInputsDataSamples dataSamples;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesNotificationEventArgs"/> class.
    /// </summary>
    /// <param name="dataSamples">The data samples.</param>
    /// <exception cref="ArgumentNullException"><paramref name="dataSamples"/> is <see langword="null"/>.</exception>
    public TimeSeriesNotificationEventArgs(TimeSeriesInputsDataSamples dataSamples)
    {
        // The null check keeps DataSamples non-null for every event handler.
        ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

        this.dataSamples = dataSamples;
    }

    /// <summary>
    /// Gets the data samples.
    /// </summary>
    /// <value>
    /// The data samples.
    /// </value>
    public TimeSeriesInputsDataSamples DataSamples => dataSamples;
}
