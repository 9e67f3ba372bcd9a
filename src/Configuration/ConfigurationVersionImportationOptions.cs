namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Specifies options for an importation of changes into a configuration.
/// </summary>
public sealed class ConfigurationVersionImportationOptions
{
    private IProgress progress;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationOptions"/>
    /// class with default values.
    /// </summary>
    public ConfigurationVersionImportationOptions()
    {
        // No-op progress by default, so Progress is never null.
        this.progress = FendaVia.Em2s.Progress.None;
        // Changes are applied unless the caller turns this off.
        this.ApplyChanges = true;
    }

    /// <summary>
    /// Gets or sets an object to report progress of an importation operation.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="value"/> is <see langword="null"/>.
    /// </exception>
    public IProgress Progress
    {
        get { return this.progress; }
        set
        {
            ValidationHelper.IsNotNull(value);

            this.progress = value;
        }
    }

    /// <summary>
    /// Gets or sets a <see cref="bool"/> value that specifies a value indicating
    /// whether the changes should be applied to the configuration version.
    /// </summary>
    public bool ApplyChanges { get; set; }
}
