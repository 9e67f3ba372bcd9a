using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an error element in a collection.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public class CollectionElementValidationError
    {
        #region Fields

        /// <summary>
        /// Serialized under the fixed name "Index", so renaming the field does not change the wire
        /// format.
        /// </summary>
        [DataMember(Name = "Index")]
        private int index;

        [DataMember(Name = "Error")]
        private ObjectValidationError error;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionElementValidationError" /> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="error">The error.</param>
        public CollectionElementValidationError(int index, ObjectValidationError error)
        {
            // An element entry without an error is rejected, so Error can be dereferenced by
            // callers without a null check.
            ValidationHelper.IsNotNull(error);
            // Index is a zero-based position in the owning collection; negative values are
            // rejected.
            ValidationHelper.IsGreaterOrEqualThan(index, 0);

            this.index = index;
            this.error = error;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the element position in the collection.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets the error description.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public ObjectValidationError Error
        {
            get { return error; }
        }

        #endregion
    }

    /// <summary>
    /// Represents an error in a collection.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public class CollectionValidationError : ObjectValidationError
    {
        #region Fields

        [DataMember(Name = "PropertyName")] 
        private string propertyName;

        [DataMember(Name = "Errors")]
        private ReadOnlyCollection<CollectionElementValidationError> errors;

        [DataMember(Name = "DisplayName")]
        private string displayName;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionValidationError" /> class.
        /// </summary>
        /// <param name="errors">The list of errors.</param>
        /// <param name="propertyName">The name of the property that contains this list of errors.</param>
        /// <param name="displayName">Is the display name aimed to be read by the user.</param>
        /// <exception cref="System.ArgumentNullException">errors</exception>
        public CollectionValidationError(IEnumerable<CollectionElementValidationError> errors, string propertyName, string displayName)
            : base(GetErrorType(errors), GetErrorMessage(errors))
        {
            // The base constructor has already enumerated errors twice by this point, so these
            // checks run after the message and type are computed.
            ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));
            ValidationHelper.IsNotEmpty(propertyName);
            ValidationHelper.IsNotNullOrWhiteSpace(displayName);

            this.propertyName = propertyName;
            this.displayName = displayName;
            // The sequence is copied into an array, so later changes to the caller's collection do
            // not alter this error.
            this.errors = new ReadOnlyCollection<CollectionElementValidationError>(errors.ToArray());  
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string PropertyName 
        { 
            get { return propertyName; } 
        }

        /// <summary>
        /// Gets the list of errors.
        /// </summary>
        /// <value>
        /// The errors.
        /// </value>
        public ReadOnlyCollection<CollectionElementValidationError> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Gets the name of the entity collection.
        /// </summary>
        /// <value>
        /// The name of the entity collection.
        /// </value>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <inheritdoc />
        public override int TotalNbError 
        { 
            // Sums the nested counts rather than counting elements, so one element holding three
            // errors contributes 3. The null guards cover an instance rebuilt by the serializer
            // without Errors.
            get { return Errors?.Sum(e => e.Error?.TotalNbError ?? 0) ?? 0; } 
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override TResult Accept<TResult>(IObjectValidationErrorVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion

        #region Private Methods

        private static string GetErrorMessage(IEnumerable<CollectionElementValidationError> errors)
        {
            string message;
            // Count() enumerates the sequence, so a lazy source is evaluated here and again by
            // GetErrorType and the constructor.
            int count = errors.Count();
            // Zero or one element picks the singular resource, two or more the plural one. The
            // count is passed as the {0} argument, so the message shows a number.
            if (count < 2)
            {
                message = StringHelper.FormatCurrentCulture(EntitiesResources.CollectionErrorDefaultMessage, count);
            }
            else
            {
                message = StringHelper.FormatCurrentCulture(EntitiesResources.CollectionErrorsDefaultMessage, count);
            }

            return message;
        }

        private static ObjectValidationErrorType GetErrorType(IEnumerable<CollectionElementValidationError> errors)
        {
            // Runs before the base constructor, so a null errors argument or a null element fails
            // here before Any dereferences e.Error.
            ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));

            ObjectValidationErrorType type = ObjectValidationErrorType.Warning;
            // One element of type Error makes the whole collection an Error. Otherwise, including
            // an empty collection, it is a Warning.
            if (errors.Any(e => e.Error.Type == ObjectValidationErrorType.Error))
            {
                type = ObjectValidationErrorType.Error;
            }
            else
            {
                type = ObjectValidationErrorType.Warning;
            }

            return type;
        }

        #endregion
    }
}
