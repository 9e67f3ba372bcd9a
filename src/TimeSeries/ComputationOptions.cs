namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a class that is used to configure optional parameters for the computations.
/// Configuration value is: `Em2s:ComputationOptions`.
/// </summary>
public class ComputationOptions
{
    /// <summary>
    /// Configuration section path that these options bind from.
    /// </summary>
    public static string Key => "Em2s:ComputationOptions";

    public PeriodicComputations PeriodicComputations { get; set; }

    public bool DefaultExtendPreviousValue { get; set; }

    public bool IntegralComputationInSeconds { get; set; }
}
