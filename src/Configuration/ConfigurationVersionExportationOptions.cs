namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Specifies options for an exportation of changes to a configuration.
/// </summary>
public sealed class ConfigurationVersionExportationOptions
{
    private IProgress progress;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionExportationOptions"/>
    /// class with default values.
    /// </summary>
    public ConfigurationVersionExportationOptions()
    {
        // Defaults to the no-op progress so callers never have to check Progress for null.
        this.progress = FendaVia.Em2s.Progress.None;
    }

    /// <summary>
    /// Gets or sets an object to report progress of an exportation operation.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="value"/> is <see langword="null"/>.
    /// </exception>
    public IProgress Progress
    {
        get { return this.progress; }
        set
        {
            // Null is refused; the no-op progress is the way to turn off reporting.
            ValidationHelper.IsNotNull(value);

            this.progress = value;
        }
    }
}
