namespace FendaVia.Em2s;

using System;
using System.Configuration;
using System.Globalization;

/// <summary>
/// Represents a global models settings section.
/// </summary>
public sealed class GlobalModelsSettings : ConfigurationElement
{
    public const string DefaultFirstRunTimeName = "defaultFirstRunTime";
    /// <summary>
    /// The stored form is a UTC ISO 8601 string; this default parses to DateTime.MinValue in UTC.
    /// </summary>
    private const string DefaultFirstRunTimeValue = "0001-01-01T00:00:00Z";
    
    /// <summary>
    /// Gets or sets the default first run time of models.
    /// </summary>
    /// <value>
    /// The default first run time of models.
    /// </value>
    /// <remarks>
    /// Default value is 'January 1, 0001'.
    /// </remarks>
    public DateTime DefaultFirstRunTime
    {
        // RoundtripKind keeps the "Z" as UTC, and ToUniversalTime turns a value with an offset
        // into UTC, so the getter always returns UTC.
        get => DateTime.ParseExact(this.SerializedDefaultFirstRunTime, DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
        set
        {
            // Only UTC values are accepted, so the stored string always refers to UTC.
            ValidationHelper.IsUtcDateTime(value, nameof(value));

            this.SerializedDefaultFirstRunTime = value.ToString(DateTimeHelper.Iso8601Format, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Private so that configuration files hold a string while callers only see a DateTime.
    /// </summary>
    [ConfigurationProperty(DefaultFirstRunTimeName, DefaultValue = DefaultFirstRunTimeValue)]
    private string SerializedDefaultFirstRunTime
    {
        get => (string)this[DefaultFirstRunTimeName];
        set => this[DefaultFirstRunTimeName] = value;
    }
}
