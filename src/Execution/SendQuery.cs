namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a send query.
/// </summary>
public class SendQuery
{
    private DateTime startTime;
    private DateTime endTime;

    /// <summary>
    /// Initializes a new instance of the <see cref="SendQuery"/> class.
    /// </summary>
    public SendQuery() { }

    /// <summary>
    /// Represents the beginning of the simulation period.
    /// </summary>
    public DateTime StartTime
    {
        get => this.startTime;
        // Both times must be UTC with a zero millisecond part; a value that fails throws and the
        // old value stays. The start is not compared with the end.
        set
        {
            ValidationHelper.IsUtcDateTime(value, nameof(value));
            ValidationHelper.HasNoMillisecond(value, nameof(value));
            this.startTime = value;
        }
    }

    /// <summary>
    /// Represents the end of the simulation period.
    /// </summary>
    public DateTime EndTime
    {
        get => this.endTime;
        set
        {
            ValidationHelper.IsUtcDateTime(value, nameof(value));
            ValidationHelper.HasNoMillisecond(value, nameof(value));
            this.endTime = value;
        }
    }
}
