/*
 * Collects the types and attachments that entity-based modules register while the application is
 * configured. Object types and singleton entity types go into private lists, and each list is
 * exposed through a read-only wrapper built once in the constructor, so readers see later
 * additions but cannot change them. Attached properties, attached entities and attached scalar
 * time series are stored in per-entity-type registration maps that are exposed only internally.
 * RegisterObject and RegisterSingletonEntity call CheckObjectState before they change any state.
 * RegisterService is overridden so that delegate-configurable options registered under one
 * contract are merged into a single aggregator.
 */
using System.Diagnostics.Contracts;
using System.Collections.ObjectModel;
using FendaVia.Em2s.TimeSeries;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s
{
    /// <summary>
    ///     When derived in user code, stores information about the application configuration for modules that are based on the Em2s / entities metadata.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         This is the class that will be invoked by the framework (e.g. <see cref="ApplicationHostBase"/>) after deployment configuration has been performed.
    ///     </para>
    /// </remarks>
    public abstract class EntityApplicationConfigurationBase : ApplicationConfigurationBase, ISingletonEntityApplicationConfiguration
    {
        /// <summary>
        /// Keyed by entity type (an EntityBase subclass or an interface), each entry holding the
        /// attached property types registered for it; filled only by RegisterAttachedProperty.
        /// </summary>
        private readonly AttachedPropertyRegistrations attachedProperties = new();
        /// <summary>
        /// Keyed by entity type, each entry holding attached entity configurations whose tags are
        /// unique within that entry; filled by RegisterAttachedEntity.
        /// </summary>
        private readonly AttachedEntityRegistrations attachedEntities = new();
        /// <summary>
        /// Keyed by entity type, each entry holding scalar time series configurations whose tags
        /// are unique within that entry; filled by RegisterAttachedScalarTimeSeries.
        /// </summary>
        private readonly AttachedScalarTimeSeriesRegistrations attachedScalarTimeSeries = new();

        /// <summary>
        /// Backing list for SingletonEntityTypes; the Contains check keeps each type at most once,
        /// and every type in it has also gone through RegisterObject.
        /// </summary>
        private readonly List<Type> singletonEntityTypes;
        /// <summary>
        /// Wraps the list itself rather than a snapshot, so types added later show up through
        /// SingletonEntityTypes.
        /// </summary>
        private readonly ReadOnlyCollection<Type> singletonEntityTypesCollection;

        /// <summary>
        /// Backing list for ObjectsType, filled by RegisterObject (and so by
        /// RegisterSingletonEntity) and appended to directly by RegisterAttachedProperty.
        /// </summary>
        private readonly List<Type> objectsType;
        private readonly ReadOnlyCollection<Type> objectsTypeCollection;

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="EntityApplicationConfigurationBase"/> class.
        /// </summary>
        protected EntityApplicationConfigurationBase()
        {
            // Each list must exist before its wrapper, because ReadOnlyCollection keeps a
            // reference to the list it is given; the wrapper therefore stays a live view of that
            // list.
            objectsType = new List<Type>();
            objectsTypeCollection = new ReadOnlyCollection<Type>(objectsType);

            singletonEntityTypes = new List<Type>();
            singletonEntityTypesCollection = new ReadOnlyCollection<Type>(singletonEntityTypes);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the object types to which entity metadata is to be applied (may include configuration metadata supported by OCMS, e.g. <see cref="Application"/> and <see cref="Module"/> types).
        /// </summary>
        public ReadOnlyCollection<Type> ObjectsType => objectsTypeCollection;

        /// <summary>
        ///     Gets the singleton entity types.
        /// </summary>
        public ReadOnlyCollection<Type> SingletonEntityTypes => singletonEntityTypesCollection;

        /// <summary>
        ///     Gets the attached property registrations.
        /// </summary>
        internal AttachedPropertyRegistrations AttachedProperties => attachedProperties;

        /// <summary>
        ///     Gets the attached entity registrations.
        /// </summary>
        internal AttachedEntityRegistrations AttachedEntities => attachedEntities;

        /// <summary>
        ///     Gets the attached scalar time series registrations.
        /// </summary>
        internal AttachedScalarTimeSeriesRegistrations AttachedScalarTimeSeries => attachedScalarTimeSeries;

        #endregion

        #region Methods

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterObject(Type)" />.
        /// </summary>
        public void RegisterObject(Type objectType)
        {
            // Null is rejected, and IsClass must be true, so interfaces, structs and enums are
            // refused.
            ValidationHelper.IsNotNull(objectType, nameof(objectType));
            ValidationHelper.IsTrue<ArgumentException>(objectType.IsClass, nameof(objectType.IsClass));

            // The state check runs before any change, so a rejected call leaves objectsType as it
            // was.
            CheckObjectState();

            // A repeat registration is ignored; registering the same type twice leaves a single
            // entry.
            if (!objectsType.Contains(objectType))
            {
                objectsType.Add(objectType);
            }
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterObject{TObject}" />.
        /// </summary>
        public void RegisterObject<TObject>()
        {
            // The class check runs before the Type overload is reached; that overload then applies
            // the same checks again.
            ValidationHelper.IsTrue<ArgumentException>(typeof(TObject).IsClass);

            RegisterObject(typeof(TObject));
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterSingletonEntity{TEntity}" />.
        /// </summary>
        public void RegisterSingletonEntity<TEntity>() where TEntity : EntityBase
        {
            // The constraint guarantees the type derives from EntityBase, so the Type overload's
            // assignability check always passes here.
            RegisterSingletonEntity(typeof(TEntity));
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterSingletonEntity(Type)" />.
        /// </summary>
        public void RegisterSingletonEntity(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            // IsAssignableFrom accepts EntityBase itself as well as any subclass, including
            // abstract ones.
            Contract.Requires<ArgumentException>(typeof(EntityBase).IsAssignableFrom(type));

            CheckObjectState();

            // Singleton entities are registered as objects first, so they also appear in
            // ObjectsType. If RegisterObject throws (for example for a non-class type), the
            // singleton list is left unchanged.
            RegisterObject(type);

            // Duplicates are skipped, just as RegisterObject skips them.
            if (!singletonEntityTypes.Contains(type))
            {
                singletonEntityTypes.Add(type);
            }
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedProperty{TEntity,TAttachedProperty}" />.
        /// </summary>
        public void RegisterAttachedProperty(Type entityType, Type attachedPropertyType)
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(attachedPropertyType, nameof(attachedPropertyType));
            // The attached property type must be a class strictly derived from AttachedProperty;
            // AttachedProperty itself fails the IsSubclassOf test.
            ValidationHelper.IsTrue<ArgumentException>(attachedPropertyType.IsClass, nameof(attachedPropertyType.IsClass));
            ValidationHelper.IsTrue<ArgumentException>(attachedPropertyType.IsSubclassOf(typeof(AttachedProperty)));
            // A class entity type must strictly derive from EntityBase, while any interface is
            // accepted; structs fail both branches.
            ValidationHelper.IsTrue<ArgumentException>(entityType.IsClass ? entityType.IsSubclassOf(typeof(EntityBase)) : entityType.IsInterface);

            if (!attachedProperties.TryGetValue(entityType, out List<Type> types))
            {
                // The chained assignment stores the new list in the map and keeps it in types, so
                // the Add below reaches the stored list.
                attachedProperties[entityType] = types = new List<Type>();
            }

            // A type already attached to this entity type is ignored. A new one is also appended
            // straight to objectsType, without going through RegisterObject.
            if (!types.Any(t => t == attachedPropertyType))
            {
                types.Add(attachedPropertyType);
                objectsType.Add(attachedPropertyType);
            }
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedEntity{TEntity,TAttachedEntity}" />.
        /// </summary>
        public void RegisterAttachedEntity<TAttachedEntity>(Type entityType, AttachedEntityTag tag,
                                                            Action<AttachedEntityConfigurationContext<TAttachedEntity>>? configurationAction = null)
            where TAttachedEntity : EntityBase
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(tag, nameof(tag));
            // Same entity-type rule as RegisterAttachedProperty: a strict EntityBase subclass or
            // an interface.
            ValidationHelper.IsTrue<ArgumentException>(entityType.IsClass ? entityType.IsSubclassOf(typeof(EntityBase)) : entityType.IsInterface);

            if (!attachedEntities.TryGetValue(entityType, out List<BaseAttachedEntityRegistrationConfiguration> configurations))
            {
                // A list is created on the first attachment for this entity type and stored under
                // it.
                attachedEntities[entityType] = configurations = new List<BaseAttachedEntityRegistrationConfiguration>();
            }

            // Tags must be unique per entity type, compared with ==. Attaching tag A to one entity
            // type twice throws, but the same tag on a different entity type is allowed.
            if (configurations.Any(r => r.Tag == tag))
            {
                throw new InvalidOperationException($"An entity was already attached with the tag {tag} for the type {entityType.FullName}");
            }

            // Only the tag and the optional action are stored; the action is not invoked here.
            configurations.Add(new AttachedEntityRegistrationConfiguration<TAttachedEntity>(tag, configurationAction));
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedScalarTimeSeries{TEntity}" />.
        /// </summary>
        public void RegisterAttachedScalarTimeSeries(Type entityType, AttachedEntityTag tag,
                                                     Enum? defaultQuantity = null,
                                                     Action<AttachedEntityConfigurationContext<ScalarTimeSeries>>? configurationAction = null)
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(tag, nameof(tag));
            // Same entity-type rule as the other attached registrations.
            ValidationHelper.IsTrue<ArgumentException>(entityType.IsClass ? entityType.IsSubclassOf(typeof(EntityBase)) : entityType.IsInterface);

            if (!attachedScalarTimeSeries.TryGetValue(entityType, out List<AttachedScalarTimeSeriesRegistrationConfiguration> configurations))
            {
                attachedScalarTimeSeries[entityType] = configurations = new List<AttachedScalarTimeSeriesRegistrationConfiguration>();
            }

            // As with attached entities, a second time series with an equal tag on the same entity
            // type throws.
            if (configurations.Any(r => r.Tag == tag))
            {
                throw new InvalidOperationException($"A time series was already attached with the tag {tag} for the type {entityType.FullName}");
            }

            // The default quantity may be null and is stored as given, together with the tag and
            // the action.
            configurations.Add(new AttachedScalarTimeSeriesRegistrationConfiguration(tag, defaultQuantity, configurationAction));
        }

        /// <summary>
        /// See <see cref="IServiceRegistration.RegisterService"/>.
        /// </summary>
        public override void RegisterService(Type contractType, object instance)
        {
            // Only options that implement IDelegateConfigurableOptions are merged; any other
            // instance goes to the base registration unchanged.
            if (instance is IDelegateConfigurableOptions delegatesOptions)
            {
                // The index is null when no service has been registered yet under this contract
                // type.
                int? index = ServicesType.IndexOf(config => config.ContractType == contractType);
                if (index != null)
                {
                    // The existing instance is cast to the aggregator interface. If an instance
                    // registered earlier under this contract does not implement it, the explicit
                    // cast throws InvalidCastException.
                    IDelegateConfigurableOptionsAggregator aggregator =
                        (IDelegateConfigurableOptionsAggregator)ServicesType.ElementAt(index.Value).Instance;
                    aggregator.Add(delegatesOptions);
                }
                else
                {
                    // The first options object for a contract is registered as its aggregator
                    // rather than as itself, so later options for that contract can be added to
                    // it.
                    base.RegisterService(contractType, delegatesOptions.CreateAggregator());
                }
            }
            else
            {
                base.RegisterService(contractType, instance);
            }
        }

        #endregion
    }
}
