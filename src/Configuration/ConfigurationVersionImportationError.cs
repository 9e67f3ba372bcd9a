using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Represents an error that occurs during an importation of changes into a configuration.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public sealed class ConfigurationVersionImportationError
{
    /// <summary>
    /// A required message; the constructors reject null or whitespace.
    /// </summary>
    [DataMember(Name = "Message")]
    private string message;

    /// <summary>
    /// Omitted from the serialized form when no line number was given.
    /// </summary>
    [DataMember(Name = "LineNumber", EmitDefaultValue = false)]
    private int? lineNumber;

    [DataMember(Name = "Type")]
    private ConfigurationVersionImportationErrorType type;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationError"/>
    /// class with the specified message that describes the error.
    /// </summary>
    /// <remarks>
    /// The error type is specified as <see cref="ConfigurationVersionImportationErrorType.Error"/>.
    /// </remarks>
    /// <param name="message">
    /// A message that describes the current error.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="message"/> is <see langword="null"/>.
    /// </exception>
    public ConfigurationVersionImportationError(string message)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(message);

        this.message = message;
        // Constructors without a type argument always record the Error type.
        this.type = ConfigurationVersionImportationErrorType.Error;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationError"/> class
    /// with the specified message that describes the error and error type.
    /// </summary>
    /// <param name="message">
    /// A message that describes the current error.
    /// </param>
    /// <param name="type">
    /// A <see cref="ConfigurationVersionImportationErrorType"/> that specifies the type of error.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="message"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="type"/> is not a member of <see cref="ConfigurationVersionImportationErrorType"/>.
    /// </exception>
    public ConfigurationVersionImportationError(string message, ConfigurationVersionImportationErrorType type)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(message);
        // Rejects numeric values that are not named members of the enumeration.
        ValidationHelper.IsDefined(type);

        this.message = message;
        this.type = type;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationError"/>
    /// class with the specified message that describes the error and line number
    /// of the item or node in the data source where the error occurred.
    /// </summary>
    /// <remarks>
    /// The error type is specified as <see cref="ConfigurationVersionImportationErrorType.Error"/>.
    /// </remarks>
    /// <param name="message">
    /// A message that describes the current error.
    /// </param>
    /// <param name="lineNumber">
    /// A line number in the data source where the current error occurred.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="message"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="lineNumber"/> is less than or equal to zero.
    /// </exception>
    public ConfigurationVersionImportationError(string message, int lineNumber)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(message);
        // Line numbers start at one; zero or negative values are rejected.
        ValidationHelper.IsGreaterThan(lineNumber, 0);

        this.message = message;
        this.lineNumber = lineNumber;
        this.type = ConfigurationVersionImportationErrorType.Error;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationError"/>
    /// class with the specified message that describes the error, line number
    /// of the item or node in the data source where the error occurred, and error type.
    /// </summary>
    /// <param name="message">
    /// A message that describes the current error.
    /// </param>
    /// <param name="lineNumber">
    /// A line number in the data source where the current error occurred.
    /// </param>
    /// <param name="type">
    /// A <see cref="ConfigurationVersionImportationErrorType"/> that specifies the type of error.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="message"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <para><paramref name="lineNumber"/> is less than or equal to zero.</para>
    /// <para>-or-</para>
    /// <para><paramref name="type"/> is not a member of <see cref="ConfigurationVersionImportationErrorType"/>.</para>
    /// </exception>
    public ConfigurationVersionImportationError(
        string message,
        int lineNumber,
        ConfigurationVersionImportationErrorType type)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(message);
        ValidationHelper.IsGreaterThan(lineNumber, 0);
        ValidationHelper.IsDefined(type);

        this.message = message;
        this.lineNumber = lineNumber;
        this.type = type;
    }

    /// <summary>
    /// Gets a message that describes the current error.
    /// </summary>
    public string Message
    {
        get { return this.message; }
    }

    /// <summary>
    /// Gets the line number of the item or node in the importation data source
    /// where the current error occurred.
    /// </summary>
    public int? LineNumber
    {
        // Null when the error was created without a line number.
        get { return this.lineNumber; }
    }

    /// <summary>
    /// Gets the type of error that occurred.
    /// </summary>
    public ConfigurationVersionImportationErrorType Type
    {
        get { return this.type; }
    }
}
