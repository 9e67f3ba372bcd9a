/*
 * Result of validating a configuration version: per-object results plus errors that belong to no
 * single object, serializable through DataContract. The arrays are the serialized state; the
 * read-only collections wrapped around them are what callers see, and they are rebuilt after
 * deserialization. HasErrors and HasWarnings check both sources, so one failing object or one
 * top-level entry of the matching type is enough to make them true.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public sealed class ConfigurationVersionValidationResults
    {
        [DataMember(Name = "ObjectsResults")]
        private ObjectValidationResults[] objectsResults;
        /// <summary>
        /// Not a data member, so it stays null after deserialization until OnDeserialized wraps the
        /// array again.
        /// </summary>
        private ReadOnlyCollection<ObjectValidationResults> objectsResultsCollection;

        [DataMember(Name = "Errors")]
        private ObjectValidationError[] errors;
        private ReadOnlyCollection<ObjectValidationError> errorsCollection;

        public ConfigurationVersionValidationResults(
            IEnumerable<ObjectValidationResults> objectsResults,
            IEnumerable<ObjectValidationError> errors)
        {
            ValidationHelper.AllItemsAreNotNull(objectsResults, nameof(objectsResults));
            ValidationHelper.AllItemsAreNotNull(errors, nameof(errors));

            // ToArray snapshots the input sequence, so later changes to the caller's collection do
            // not show through the read-only wrapper.
            this.objectsResults = objectsResults.ToArray();
            this.objectsResultsCollection = new ReadOnlyCollection<ObjectValidationResults>(this.objectsResults);

            this.errors = errors.ToArray();
            this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);

        }

        public bool HasErrors
        {
            get
            {
                if (this.objectsResults.Any(objectResults => objectResults.HasErrors))
                {
                    return true;
                }

                // Top-level entries count only when their Type is Error; an entry of type Warning
                // alone leaves HasErrors false.
                return this.errors.Any(error => error.Type == ObjectValidationErrorType.Error);
            }
        }

        public bool HasWarnings
        {
            get
            {
                if (this.objectsResults.Any(objectResults => objectResults.HasWarnings))
                {
                    return true;
                }

                return this.errors.Any(error => error.Type == ObjectValidationErrorType.Warning);
            }
        }

        public ReadOnlyCollection<ObjectValidationResults> ObjectsResults
        {
            get { return this.objectsResultsCollection; }
        }

        public ReadOnlyCollection<ObjectValidationError> Errors
        {
            get { return this.errorsCollection; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer does not run the constructor, so the wrappers built there are
            // recreated here from the deserialized arrays.
            this.objectsResultsCollection = new ReadOnlyCollection<ObjectValidationResults>(this.objectsResults);
            this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(this.errors);
        }
    }
}
