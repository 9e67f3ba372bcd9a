using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Describes the results of the validation of an <see cref="IObjectBase"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public sealed class ObjectValidationResults
    {
        #region Private Fields

        /// <summary>
        /// Kept only in memory; it is not a data member, so after deserialization Object is null
        /// and only ObjectId, ObjectName and ParentName remain.
        /// </summary>
        private readonly IObjectBase obj;
        [DataMember(Name = nameof(ParentName))]
        private readonly string parentName;
        /// <summary>
        /// Read-only wrapper over the errors array; it is not serialized and is rebuilt in
        /// OnDeserialized.
        /// </summary>
        private ReadOnlyCollection<ObjectValidationError> errorsCollection;

        [DataMember(Name = nameof(ObjectId))]
        private Guid objectId;
        [DataMember(Name = nameof(ObjectName))]
        private string objectName;
        [DataMember(Name = nameof(Errors))]
        private ObjectValidationError[] errors;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidationResults"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="errors">The errors.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="errors"/> is <see langword="null" />.
        /// -or-
        /// <paramref name="errors"/> contains one or more <see langword="null" /> items.
        /// -or-
        /// <paramref name="entity"/> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentException">The <see cref="IObjectBase.Id"/> of the
        /// <paramref name="entity"/> is equal to <see cref="Guid.Empty"/>.</exception>
        public ObjectValidationResults(IEntityBase entity, IEnumerable<ObjectValidationError> errors)
            : this(entity, entity.Name, errors)
        {
            // This check runs after the chained constructor, which already reads entity.Name, so a
            // null entity fails there with a NullReferenceException before this line is reached.
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidationResults"/> class.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="name">The name of the object.</param>
        /// <param name="errors">The errors.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="errors"/> is <see langword="null" />.
        /// -or-
        /// <paramref name="errors"/> contains one or more <see langword="null" /> items.
        /// -or-
        /// <paramref name="obj"/> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentException">The <see cref="IObjectBase.Id"/> of <paramref name="obj"/>
        /// is equal to <see cref="Guid.Empty"/>.</exception>
        public ObjectValidationResults(IObjectBase obj, string name, IEnumerable<ObjectValidationError> errors)
        {
            ValidationHelper.IsNotNull(obj, nameof(obj));
            ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));
            ValidationHelper.IsNotNull(name, nameof(name));

            // A Guid.Empty id is rejected because ObjectId is what identifies the object once
            // Object is gone after deserialization.
            ContractReboot.Requires<ArgumentException>(obj.Id != default(Guid));

            this.obj = obj;

            this.objectName = name;
            // The errors are copied into an array, so later changes to the caller's sequence do
            // not alter these results, and the sequence is enumerated only once.
            this.errors = errors.ToArray();
            this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);
            this.objectId = obj.Id;

            // ParentName is only set for EntityBase objects. For any other IObjectBase it stays
            // null, and for an entity with no parent it is an empty string.
            if (obj is EntityBase entity)
            {
                parentName = (entity.Parent == null) ? string.Empty : entity.Parent.Name;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the object.
        /// </summary>        
        public string ObjectName
        {
            get { return objectName; }
        }

        /// <summary>
        /// Gets the identifier of the object.
        /// </summary>
        public Guid ObjectId
        {
            get { return objectId; }
        }

        /// <summary>
        /// Gets the object containing the validation errors.
        /// </summary>
        [IgnoreDataMember]
        public IObjectBase Object
        {
            get { return obj; }
        }

        /// <summary>
        /// Gets the read-only collection of errors found as a result of the validation.
        /// </summary>
        public ReadOnlyCollection<ObjectValidationError> Errors
        {
            get { return errorsCollection; }
        }

        /// <summary>
        /// Gets a value indicating whether there are any validation errors.
        /// </summary>
        public bool HasErrors
        {
            // Type is checked per error, so results holding only warnings report HasErrors as
            // false. An empty error list gives false for both flags.
            get { return errors.Any(error => error.Type == ObjectValidationErrorType.Error); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any validation warnings.
        /// </summary>
        public bool HasWarnings
        {
            get { return errors.Any(error => error.Type == ObjectValidationErrorType.Warning); }
        }

        /// <summary>Specifies the name of the parent of the object.</summary>
        public string ParentName
        {
            get { return parentName; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Data contract deserialization does not run constructors, so the wrapper over the
        /// deserialized array has to be rebuilt here. Without it, Errors would return null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);
        }

        #endregion
    }
}
