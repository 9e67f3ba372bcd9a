/*
 * Tag strings used on aggregate types to group them as generic or time-based.
 */
namespace FendaVia.Em2s.TimeSeries;

public static class AggregationCategory
{
    public const string Generic = "ac:generic";
    public const string TimeBased = "ac:time-based";
}
