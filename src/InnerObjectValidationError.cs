namespace FendaVia.Em2s;

using System.Collections.ObjectModel;
using System.Runtime.Serialization;

/// <summary>
/// Represents errors in a inner object.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
public sealed class InnerObjectValidationError : ObjectValidationError
{
    [DataMember(Name = nameof(PropertyName))]
    private readonly string propertyName;
    [DataMember(Name = nameof(DisplayName))]
    private readonly string displayName;
    [DataMember(Name = nameof(ObjectName))]
    private readonly string objectName;
    
    /// <summary>
    /// Not a data member; it is rebuilt in OnDeserialized because the serializer does not run
    /// constructors.
    /// </summary>
    private ReadOnlyCollection<ObjectValidationError> errorsCollection;
    [DataMember(Name = nameof(Errors))]
    private ObjectValidationError[] errors;

    /// <summary>
    /// Initializes a new instance of the <see cref="InnerObjectValidationError"/> class.
    /// </summary>
    /// <param name="errors">Validation errors of the inner object.</param>
    /// <param name="obj">The inner object.</param>
    /// <param name="propertyName">The name of property containing the inner object.</param>
    public InnerObjectValidationError(IList<ObjectValidationError> errors, object obj, string propertyName)
        : base(GetErrorType(errors), GetMessage(errors, propertyName))
    {
        // The check runs after the base call, which has already read the errors, so a null list
        // fails there before this line is reached.
        ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));
        ValidationHelper.IsNotWhiteSpace(propertyName, nameof(propertyName));

        // Copies the list, so later changes to the caller's list do not show up here.
        this.errors = errors.ToArray();
        this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);
        
        this.propertyName = propertyName;
        // Falls back to the property name until the other constructor sets a display name.
        this.displayName = propertyName;

        // ObjectName stays null when the inner object has no name.
        if (obj is INameableObject nameableObject)
        {
            this.objectName = nameableObject.Name;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InnerObjectValidationError"/> class.
    /// </summary>
    /// <param name="errors">Validation errors of the inner object.</param>
    /// <param name="obj">The inner object.</param>
    /// <param name="propertyName">The name of property containing the inner object.</param>
    /// <param name="displayName">The display name of the property.</param>
    public InnerObjectValidationError(IList<ObjectValidationError> errors, object obj, string propertyName, string displayName)
        : this(errors, obj, propertyName)
    {
        // These checks repeat what the chained constructor already did; displayName is the only
        // new one.
        ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));
        ValidationHelper.IsNotWhiteSpace(propertyName, nameof(propertyName));
        ValidationHelper.IsNotWhiteSpace(displayName, nameof(displayName));

        this.displayName = displayName;
    }

    /// <summary>
    /// Gets validation errors of the inner object.
    /// </summary>
    /// <value>
    /// The validation errors of the inner object.
    /// </value>
    public ReadOnlyCollection<ObjectValidationError> Errors => this.errorsCollection;

    /// <summary>
    /// Gets the name of property containing the inner object.
    /// </summary>
    /// <value>
    /// The name of property containing the inner object.
    /// </value>
    public string PropertyName => this.propertyName;

    /// <summary>
    /// Gets the display name of the property.
    /// </summary>
    /// <value>
    /// The display name of the property.
    /// </value>
    public string DisplayName => this.displayName;
    
    /// <summary>
    /// Gets the name of the object containing the property causing error.
    /// </summary>
    /// <value>
    /// The name of the inner object.
    /// </value>
    public string ObjectName => this.objectName;

    /// <summary>
    /// Gets the total number of errors.
    /// </summary>
    public override int TotalNbError => this.Errors?.Sum(static ve => ve.TotalNbError) ?? 0;
	
    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <typeparam name="TResult">Result type of the visitor.</typeparam>
    /// <param name="visitor">The visitor.</param>
    /// <returns>Result of the visit.</returns>
    public override TResult Accept<TResult>(IObjectValidationErrorVisitor<TResult> visitor)
    {
        return visitor.Visit(this);
    }
    
    private static ObjectValidationErrorType GetErrorType(IList<ObjectValidationError> errors)
    {
        // An empty list counts as Warning, since only one child Error makes the whole group an
        // Error.
        return errors.Any(static error => error.Type == ObjectValidationErrorType.Error)
            ? ObjectValidationErrorType.Error
            : ObjectValidationErrorType.Warning;
    }

    private static string GetMessage(IList<ObjectValidationError> errors, string propertyName)
    {
        // The public constructors reject a blank property name, so the branch without a property
        // name is not reached from them.
        if (propertyName != null)
        {
            return errors.Any(static error => error.Type == ObjectValidationErrorType.Error)
                ? StringHelper.FormatCurrentCulture(CoreResources.InnerObjectWithoutPropertyContainsErrors, propertyName)
                : StringHelper.FormatCurrentCulture(CoreResources.InnerObjectWithoutPropertyContainsWarnings, propertyName);
        }

        return errors.Any(static error => error.Type == ObjectValidationErrorType.Error)
            ? CoreResources.InnerObjectContainsErrors
            : CoreResources.InnerObjectContainsWarnings;
    }
    
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // Rebuilds the read-only wrapper over the deserialized array so Errors is not null.
        this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);
    }
}
