namespace FendaVia.Em2s;

using System.Runtime.Serialization;

/// <summary>
/// Represents errors in an object.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
[KnownType(typeof(CollectionValidationError))]
[KnownType(typeof(PropertyObjectValidationError))]
[KnownType(typeof(InnerObjectValidationError))]
public class ObjectValidationError
{
    [DataMember(Name = nameof(Type))]
    private ObjectValidationErrorType type;
    [DataMember(Name = nameof(Message))]
    private string message;
    
   /// <summary>
    /// Initializes a new instance of the <see cref="ObjectValidationError"/> class.
    /// </summary>
    /// <param name="type">Type of the error.</param>
    /// <param name="message">Localized error message.</param>
    public ObjectValidationError(ObjectValidationErrorType type, string message)
    {
        // Only defined enum values are accepted, so a cast integer that matches no member throws.
        ValidationHelper.IsDefined(type, nameof(type));
        ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

        this.type = type;
        this.message = message;
    }
    
    /// <summary>
    /// Gets the type of the error.
    /// </summary>
    /// <value>
    /// The type of the validation error.
    /// </value>
    public ObjectValidationErrorType Type => this.type;

    /// <summary>
    /// Gets the error message.
    /// </summary>
    /// <value>
    /// The localized error message.
    /// </value>
    public string Message => this.message;

    /// <summary>
    /// Gets the text representing the type of the error.
    /// </summary>
    public string TypeText => this.type == ObjectValidationErrorType.Error ? CoreUIResources.Error : CoreUIResources.Warning;

    /// <summary>
    /// Gets the total number of errors.
    /// </summary>
    public virtual int TotalNbError => 1;

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
        // Formats with the current culture, so the text changes with the caller's locale.
        return StringHelper.FormatCurrentCulture("{0} : {1}", this.TypeText, this.message);
    }

	/// <summary>
	/// Accepts the specified visitor.
	/// </summary>
	/// <typeparam name="TResult">Result type of the visitor.</typeparam>
	/// <param name="visitor">The visitor.</param>
	/// <returns>Result of the visit.</returns>
	public virtual TResult Accept<TResult>(IObjectValidationErrorVisitor<TResult> visitor)
    {
        return visitor.Visit(this);
    }
}
