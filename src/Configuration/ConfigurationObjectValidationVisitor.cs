/*
 * Validates a configuration object graph by walking its data members and collecting errors into a
 * tree of contexts. A stack of validation contexts mirrors the walk: the root context receives
 * top-level errors, each inner object or collection pushes a child context, and on leaving it the
 * child's errors are wrapped into one composite error and added to the parent. A second stack
 * tracks the object that owns the members being checked. Member attributes are checked as members
 * are visited; object-level validation runs when an inner object ends and, last, for the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Each instance serves a single validation run; Validate and ValidateVersionContext create a
    /// fresh one because both stacks hold per-run state.
    /// </summary>
    internal sealed class ConfigurationObjectValidationVisitor : ObjectVisitor
    {
        /// <summary>
        /// The top of this stack is where errors go; the root ObjectValidationContext stays at the
        /// bottom for the whole run.
        /// </summary>
        private readonly Stack<IValidationContext> validationContexts;
        /// <summary>
        /// The object passed as instance to DataAnnotations checks; it is pushed for the root and
        /// for inner objects, not for collections.
        /// </summary>
        private readonly Stack<Object> currentInstance;
        /// <summary>
        /// Null when the run starts through Validate, which turns off the version-context checks in
        /// ValidateObject.
        /// </summary>
        private readonly ReadOnlyEntitySet entities;

        private ConfigurationObjectValidationVisitor(ReadOnlyEntitySet entities)
        {
            validationContexts = new Stack<IValidationContext>();
            currentInstance = new Stack<Object>();
            this.entities = entities;
        }

        /// <summary>
        /// Peek relies on the root context pushed in ValidateVersionContext; start and end handlers
        /// must stay paired to keep the top correct.
        /// </summary>
        private IValidationContext CurrentValidationContext
        {
            get
            {
                return validationContexts.Peek();
            }
        }

        /// <summary>
        /// Passes null entities, so the root context has no EntityStore and only member attributes,
        /// IValidatableObject and IContextualValidatableObject checks run.
        /// </summary>
        public static ObjectValidationResults Validate(IObjectBase obj, String name, IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(obj, "obj");

            return ValidateVersionContext(obj, name, null, application);
        }

        public static ObjectValidationResults ValidateVersionContext(IObjectBase obj, String name, ReadOnlyEntitySet entities, IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(obj, "obj");

            var visitor = new ConfigurationObjectValidationVisitor(entities);
            var context = new ObjectValidationContext(application, entities);

            // Both stacks are seeded before visiting so every handler finds a current instance and
            // a current context.
            visitor.currentInstance.Push(obj);
            visitor.validationContexts.Push(context);

            // Members are selected by DataMemberObjectVisitorContext; the base ObjectVisitor calls
            // the overrides below during this walk.
            visitor.Visit(obj, DataMemberObjectVisitorContext.Instance);

            // The root's own object-level validation runs after the walk, so its errors follow the
            // member and nested errors in the result.
            visitor.ValidateObject(obj);

            // The root context's errors already include the wrapped errors of each nested object
            // and collection that failed.
            return new ObjectValidationResults(obj, name, context.Errors);
        }

        protected override bool OnVisitMember(MemberInfo member, Object value)
        {
            // Validation attributes, inherited ones included, are checked against the member
            // value; the owning object is only supplied as the context instance.
            var validationAttributes = AttributesCache.GetAll<ValidationAttribute>(member, true);
            var validationContext = new ValidationContext(currentInstance.Peek(), null, null);
            validationContext.MemberName = member.Name;
            validationContext.DisplayName = (String)AttributeHelper.GetDisplayName(member);

            var validationResults = new List<ValidationResult>();

            // The boolean result is not needed: any failure appears as an entry in
            // validationResults.
            Validator.TryValidateValue(value, validationContext, validationResults, validationAttributes);

            // Each result becomes a property error with the member's display name and goes to
            // whatever context is current, so while a collection context is current it is tagged
            // with the element index.
            foreach (var validationError in from r in validationResults select ConvertToObjectValidationError(r, validationContext.DisplayName))
            {
                CurrentValidationContext.AddError(validationError);
            }

            // Whether visiting continues is left to the base implementation.
            return base.OnVisitMember(member, value);
        }

        /// <summary>
        /// Embedded entities are validated like inner objects, with their own context and
        /// object-level validation.
        /// </summary>
        protected override void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
        {
            OnVisitInnerObjectStart(member, entity);
        }

        protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
        {
            OnVisitInnerObjectEnd(member, entity);
        }

        protected override void OnVisitInnerObjectStart(MemberInfo member, object obj)
        {
            // The new context chains to the current one so Application, ModelMetadata and
            // EntityStore resolve from the root.
            validationContexts.Push(new InnerObjectValidationContext(validationContexts.Peek()));
            currentInstance.Push(obj);
        }

        protected override void OnVisitInnerObjectEnd(MemberInfo member, object obj)
        {
            // Runs before the pops, so the object's own validation errors land in its inner
            // context together with its member errors.
            ValidateObject(obj);

            currentInstance.Pop();
            var validationContext = (InnerObjectValidationContext)validationContexts.Pop();

            // An inner object without errors adds nothing to the parent.
            if (validationContext.Errors.Count > 0)
            {
                String memberName;
                String displayName;

                // Inside a collection the element is identified by the index that the parent
                // CollectionValidationContext adds when it stores this error, so member and
                // display names stay null; a failing third element is reported under index 2.
                if (validationContext.PreviousContext is CollectionValidationContext)
                {
                    memberName = null;
                    displayName = null;
                }
                else
                {
                    memberName = GetPropertyName(member);
                    displayName = (String)AttributeHelper.GetDisplayName(member);
                }

                CurrentValidationContext.AddError(new InnerObjectValidationError(validationContext.Errors, obj, memberName, displayName));
            }
        }

        protected override void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
        {
            // Only a context is pushed; currentInstance still holds the object that owns the
            // collection.
            validationContexts.Push(new CollectionValidationContext(validationContexts.Peek()));
        }

        /// <summary>
        /// Records the element index before the base visits the element, so errors raised for it
        /// carry this index; the setter rejects negative values.
        /// </summary>
        protected override bool OnVisitCollectionElement(MemberInfo member, IEnumerable collection, int index, Object element)
        {
            ((CollectionValidationContext)CurrentValidationContext).CurrentIndex = index;

            return base.OnVisitCollectionElement(member, collection, index, element);
        }

        protected override void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
        {
            // Pop returns the context pushed in OnVisitCollectionStart; the cast holds only while
            // starts and ends are paired.
            var validationContext = (CollectionValidationContext)validationContexts.Pop();

            if (validationContext.Errors.Count > 0)
            {
                String memberName;

                // A collection directly inside another collection is identified by its index, so
                // its member name stays null; the display name is still read from the member.
                if (validationContext.PreviousContext is CollectionValidationContext)
                {
                    memberName = null;
                }
                else
                {
                    memberName = GetPropertyName(member);
                }

                var displayName = AttributeHelper.GetDisplayName(member);
                CurrentValidationContext.AddError(new CollectionValidationError(validationContext.Errors, memberName, (String)displayName));
            }
        }

        /// <summary>
        /// Prefers the DataMemberAttribute name: a property Code marked [DataMember(Name = "code")]
        /// yields "code", and one without Name yields "Code".
        /// </summary>
        private static String GetPropertyName(MemberInfo member)
        {
            var att = AttributesCache.Get<DataMemberAttribute>(member, true);
            if (att.Name != null)
            {
                return att.Name;
            }
            return member.Name;
        }

        /// <summary>
        /// Each DataAnnotations result becomes an error-level PropertyObjectValidationError named
        /// after the first member name the result carries.
        /// </summary>
        private static ObjectValidationError ConvertToObjectValidationError(ValidationResult validationResult, String displayName)
        {
            return new PropertyObjectValidationError(
                ObjectValidationErrorType.Error,
                validationResult.ErrorMessage,
                validationResult.MemberNames.ElementAt(0),
                displayName);
        }

        /// <summary>
        /// Object-level checks, all reported to the current context: IValidatableObject errors,
        /// then IContextualValidatableObject, then, only with a version entity set,
        /// IVersionContextValidatableObject against its entities and
        /// IConfigurationVersionValidatableObject.
        /// </summary>
        private void ValidateObject(Object @object)
        {
            var validatableObject = @object as IValidatableObject;

            if (validatableObject != null)
            {
                foreach (var error in validatableObject.Validate())
                {
                    CurrentValidationContext.AddError(error);
                }
            }

            var contextualValidatableObject = @object as IContextualValidatableObject;

            if (contextualValidatableObject != null)
            {
                contextualValidatableObject.Validate(CurrentValidationContext);
            }

            // Version-context checks need the other entities of the version, so they are skipped
            // when the run started through Validate.
            if (entities != null)
            {
                var versionContextValidatableObject = @object as IVersionContextValidatableObject;

                if (versionContextValidatableObject != null)
                {
                    foreach (var error in versionContextValidatableObject.ValidateVersionContext(entities.Entities))
                    {
                        CurrentValidationContext.AddError(error);
                    }
                }

                var configurationVersionValidatableObject = @object as IConfigurationVersionValidatableObject;

                if (configurationVersionValidatableObject != null)
                {
                    configurationVersionValidatableObject.Validate(CurrentValidationContext);
                }
            }
        }

        /// <summary>
        /// Child context for an inner object or embedded entity: it keeps its errors locally and
        /// forwards application, metadata, entity store and service lookups to its parent.
        /// </summary>
        private sealed class InnerObjectValidationContext : IValidationContext
        {
            private readonly IValidationContext previousContext;
            private readonly IList<ObjectValidationError> errors;
            private readonly ReadOnlyCollection<ObjectValidationError> errorsCollection;

            public InnerObjectValidationContext(IValidationContext previousContext)
            {
                this.previousContext = previousContext;
                this.errors = new List<ObjectValidationError>();
                this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(errors);
            }

            public ReadOnlyCollection<ObjectValidationError> Errors
            {
                get
                {
                    return errorsCollection;
                }
            }

            public IValidationContext PreviousContext
            {
                get
                {
                    return previousContext;
                }
            }

            public IConfigurationApplication Application
            {
                get
                {
                    return previousContext.Application;
                }
            }

            public IModelMetadata ModelMetadata
            {
                get
                {
                    return previousContext.ModelMetadata;
                }
            }

            public ReadOnlyEntitySet EntityStore
            {
                get
                {
                    return previousContext.EntityStore;
                }
            }

            public void AddError(ObjectValidationError error)
            {
                ValidationHelper.IsNotNull(error, "error");
                errors.Add(error);
            }

            public Object TryGetService(Type serviceType)
            {
                return ((IServiceProvider)Application).TryGetService(serviceType);
            }
        }

        /// <summary>
        /// Child context for a collection: every error added while it is current is wrapped with
        /// the element index set by OnVisitCollectionElement.
        /// </summary>
        private sealed class CollectionValidationContext : IValidationContext
        {
            private readonly IValidationContext previousContext;
            private readonly IList<CollectionElementValidationError> errors;
            private readonly ReadOnlyCollection<CollectionElementValidationError> errorsCollection;

            private Int32 currentIndex;

            public CollectionValidationContext(IValidationContext previousContext)
            {
                ValidationHelper.IsNotNull(previousContext, "previousContext");

                this.previousContext = previousContext;
                this.errors = new List<CollectionElementValidationError>();
                this.errorsCollection = new ReadOnlyCollection<CollectionElementValidationError>(errors);
            }

            public Int32 CurrentIndex
            {
                get
                {
                    return currentIndex;
                }
                set
                {
                    ValidationHelper.IsGreaterOrEqualThan(value, 0);
                    currentIndex = value;
                }
            }

            public ReadOnlyCollection<CollectionElementValidationError> Errors
            {
                get
                {
                    return errorsCollection;
                }
            }

            public IValidationContext PreviousContext
            {
                get
                {
                    return previousContext;
                }
            }

            public IConfigurationApplication Application
            {
                get
                {
                    return previousContext.Application;
                }
            }

            public IModelMetadata ModelMetadata
            {
                get
                {
                    return previousContext.ModelMetadata;
                }
            }

            public ReadOnlyEntitySet EntityStore
            {
                get
                {
                    return previousContext.EntityStore;
                }
            }

            /// <summary>
            /// An error raised while CurrentIndex is 4 is stored as a
            /// CollectionElementValidationError for index 4.
            /// </summary>
            public void AddError(ObjectValidationError error)
            {
                ValidationHelper.IsNotNull(error, "error");
                errors.Add(new CollectionElementValidationError(CurrentIndex, error));
            }

            public Object TryGetService(Type serviceType)
            {
                return ((IServiceProvider)Application).TryGetService(serviceType);
            }
        }

        /// <summary>
        /// Root context of a run: it owns the final error list, requires an application, takes
        /// model metadata from Application.Model and accepts a null EntityStore.
        /// </summary>
        private sealed class ObjectValidationContext : IValidationContext
        {
            private readonly IList<ObjectValidationError> errors;
            private readonly ReadOnlyCollection<ObjectValidationError> errorsCollection;

            public ObjectValidationContext(IConfigurationApplication application, ReadOnlyEntitySet entityStore)
            {
                ValidationHelper.IsNotNull(application, "application");

                this.Application = application;
                this.EntityStore = entityStore;
                this.errors = new List<ObjectValidationError>();
                this.errorsCollection = new ReadOnlyCollection<ObjectValidationError>(errors);
            }

            public ReadOnlyCollection<ObjectValidationError> Errors
            {
                get
                {
                    return errorsCollection;
                }
            }

            public IConfigurationApplication Application
            {
                get;
            }

            public IModelMetadata ModelMetadata
            {
                get
                {
                    return Application.Model;
                }
            }

            public ReadOnlyEntitySet EntityStore
            {
                get;
            }

            /// <summary>
            /// The root has no parent; the visitor reads PreviousContext only on popped child
            /// contexts, never on the root.
            /// </summary>
            [ExcludeFromCodeCoverage]
            IValidationContext IValidationContext.PreviousContext
            {
                get
                {
                    throw new NotSupportedException();
                }
            }

            public void AddError(ObjectValidationError error)
            {
                ValidationHelper.IsNotNull(error, "error");
                errors.Add(error);
            }

            public Object TryGetService(Type serviceType)
            {
                return ((IServiceProvider)Application).TryGetService(serviceType);
            }
        }

        /// <summary>
        /// Adds PreviousContext to the two public context interfaces so the end handlers can tell
        /// whether a child sits directly in a collection.
        /// </summary>
        private interface IValidationContext : IObjectValidationContext, IConfigurationVersionObjectValidationContext
        {
            IValidationContext PreviousContext
            {
                get;
            }
        }
    }
}
