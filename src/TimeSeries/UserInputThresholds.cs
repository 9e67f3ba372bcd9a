/*
 * Holds four optional limits, a minimum and maximum for warnings and for errors, set only at
 * initialization; null means that limit is unset.
 */
namespace FendaVia.Em2s.TimeSeries;

#nullable disable

public record UserInputThresholds
{
    /// <summary>
    /// Nothing checks that the minimums lie below the maximums.
    /// </summary>
    private readonly double? minimumErrorValue;
    private readonly double? minimumWarningValue;
    private readonly double? maximumWarningValue;
    private readonly double? maximumErrorValue;

    /// <summary>
    /// All four limits are null, and since record equality compares fields, any instance with no
    /// limits set equals Empty.
    /// </summary>
    public static readonly UserInputThresholds Empty = new();

    public double? MinimumErrorValue
    {
        get => minimumErrorValue;
        init => minimumErrorValue = value;
    }

    public double? MinimumWarningValue
    {
        get => minimumWarningValue;
        init => minimumWarningValue = value;
    }

    public double? MaximumWarningValue
    {
        get => maximumWarningValue;
        init => maximumWarningValue = value;
    }

    public double? MaximumErrorValue
    {
        get => maximumErrorValue;
        init => maximumErrorValue = value;
    }
}
