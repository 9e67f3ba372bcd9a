using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Describes an error found during the validation of an <see cref="IObjectBase"/>. This class cannot be inherited.
    /// </summary>    
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public sealed class PropertyObjectValidationError : ObjectValidationError
    {
        #region Private Fields

        [DataMember(Name = nameof(PropertyName))]
        private string propertyName;
        [DataMember(Name = nameof(DisplayName))]
        private string displayName;
        [DataMember(Name = nameof(SuggestedValue))]
        private object suggestedValue;

        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the PropertyObjectValidationError.
        /// </summary>
        /// <param name="type">The type of the <see cref="ObjectValidationError"/></param>
        /// <param name="message">The message of the <see cref="ObjectValidationError"/>.</param>
        /// <param name="propertyName">The name of the property of the object.</param>
        public PropertyObjectValidationError(ObjectValidationErrorType type, string message, string propertyName) : this(type, message, propertyName, propertyName, null)
        {
            // These checks run only after the chained constructor, which already stored the
            // fields.
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            ValidationHelper.IsNotNullOrWhiteSpace(propertyName, nameof(propertyName));
        }

        /// <summary>
        /// Initializes a new instance of the PropertyObjectValidationError.
        /// </summary>
        /// <param name="type">The type of the <see cref="ObjectValidationError"/></param>
        /// <param name="message">The message of the <see cref="ObjectValidationError"/>.</param>
        /// <param name="propertyName">The name of the property of the object.</param>
        /// <param name="displayName">The display name of the property of the object.</param>
        public PropertyObjectValidationError(ObjectValidationErrorType type, string message, string propertyName, string displayName) : this(type, message, propertyName, displayName, null)
        {
            // displayName is not checked here, but the chained five-argument constructor already
            // rejects a null or blank displayName.
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            ValidationHelper.IsNotNullOrWhiteSpace(propertyName, nameof(propertyName));
        }

        /// <summary>
        /// Initializes a new instance of the PropertyObjectValidationError.
        /// </summary>
        /// <param name="type">The type of the <see cref="ObjectValidationError"/></param>
        /// <param name="message">The message of the <see cref="ObjectValidationError"/>.</param>
        /// <param name="propertyName">The name of the property of the object.</param> 
        /// <param name="suggestedValue">The suggested value of the property.</param>
        public PropertyObjectValidationError(ObjectValidationErrorType type, string message, string propertyName, object suggestedValue) : base(type, message)
        {
            // This overload does not chain, so it sets displayName to propertyName itself. Errors
            // created this way show the raw property name as their display name.
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            ValidationHelper.IsNotNullOrWhiteSpace(propertyName, nameof(propertyName));

            this.propertyName = propertyName;
            displayName = propertyName;
            this.suggestedValue = suggestedValue;
        }

        /// <summary>
        /// Initializes a new instance of the PropertyObjectValidationError.
        /// </summary>
        /// <param name="type">The type of the <see cref="ObjectValidationError"/></param>
        /// <param name="message">The message of the <see cref="ObjectValidationError"/>.</param>
        /// <param name="propertyName">The name of the property of the object.</param>    
        /// <param name="displayName">The display name of the property of the object.</param>     
        /// <param name="suggestedValue">The suggested value of the property.</param>
        public PropertyObjectValidationError(ObjectValidationErrorType type, string message, string propertyName, string displayName, object suggestedValue) : base(type, message)
        {
            // displayName is validated only in this overload. The three-argument overload reaches
            // it with propertyName passed as displayName.
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));
            ValidationHelper.IsNotNullOrWhiteSpace(propertyName, nameof(propertyName));
            ValidationHelper.IsNotNullOrWhiteSpace(displayName, nameof(displayName));

            this.propertyName = propertyName;
            // suggestedValue may be null; the overloads without it pass null.
            this.suggestedValue = suggestedValue;
            this.displayName = displayName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the property of the <see cref="ObjectValidationError.Object"/>.
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
        }

        /// <summary>
        /// Gets the suggested value of the <see cref="PropertyName"/>.
        /// </summary>
        public object SuggestedValue
        {
            get { return suggestedValue; }
        }

        /// <summary>
        /// Gets the display name of the <see cref="PropertyName"/>.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// When overriden in a derived class, it allows the deriving classes to take appropriate actions when the
        /// <see cref="ObjectValidationError"/> needs to be consumed.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the consumption of the
        /// <see cref="ObjectValidationError"/>.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>The result of the consumption of the <see cref="ObjectValidationError"/> by
        /// the <paramref name="visitor"/>.</returns>
        public override TResult Accept<TResult>(IObjectValidationErrorVisitor<TResult> visitor)
        {
            // Double dispatch: the visitor's overload for PropertyObjectValidationError is chosen,
            // not the one for the base error type.
            return visitor.Visit(this);
        }

        #endregion
    }
}
