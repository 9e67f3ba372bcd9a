/*
 * Registration surface handed to modules: each method checks its arguments and then forwards to
 * the one EntityApplicationConfigurationBase given at construction. Every module configuration
 * built over the same configuration therefore writes into the same shared registries. Several
 * checks repeat those of the target method, so bad input fails here first. The generic service
 * overload adds a rule of its own by requiring an interface contract.
 */
using System.Diagnostics.Contracts;
using FendaVia.Em2s.TimeSeries;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Base class implementation for building types <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}"/> that are based on the entities metadata.
    /// </summary>
    public abstract class EntityApplicationModuleConfigurationBase : IServiceRegistration
    {
        /// <summary>
        /// The configuration that every call forwards to; it is set once and cannot be null after
        /// construction.
        /// </summary>
        private readonly EntityApplicationConfigurationBase configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityApplicationModuleConfigurationBase"/> class.
        /// </summary>
        protected EntityApplicationModuleConfigurationBase(EntityApplicationConfigurationBase configuration)
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.configuration = configuration;
        }

        /// <summary>
        /// See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterObject{TObject}"/>
        /// </summary>
        public void RegisterObject<TObject>()
        {
            // Repeats the check of the configuration's RegisterObject, so a non-class type fails
            // before reaching it.
            ValidationHelper.IsTrue<ArgumentException>(typeof(TObject).IsClass);

            configuration.RegisterObject<TObject>();
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterObject(Type)" />.
        /// </summary>
        public void RegisterObject(Type objectType)
        {
            ValidationHelper.IsNotNull(objectType, nameof(objectType));
            ValidationHelper.IsTrue<ArgumentException>(objectType.IsClass, nameof(objectType.IsClass));

            configuration.RegisterObject(objectType);
        }

        /// <summary>
        /// See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterService{TContract,TImplementation}()"/>.
        /// </summary>
        public void RegisterService<TContract, TImplementation>()
            where TImplementation : TContract
        {
            // The generic overload accepts only an interface contract. RegisterService<Foo, Foo>()
            // with a class Foo throws ArgumentException even though the where constraint allows
            // it.
            ValidationHelper.IsTrue<ArgumentException>(typeof(TContract).IsInterface);
            // Restates the where constraint at run time.
            Contract.Requires<ArgumentException>(typeof(TContract).IsAssignableFrom(typeof(TImplementation)));

            configuration.RegisterService<TContract, TImplementation>();
        }


        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterService(Type,Type)" />.
        /// </summary>
        public void RegisterService(Type contractType, Type implementationType)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));
            // Unlike the generic overload, the Type-based one does not require an interface
            // contract; it requires only that the implementation is assignable to the contract.
            Contract.Requires<ArgumentException>(contractType.IsAssignableFrom(implementationType));

            configuration.RegisterService(contractType, implementationType);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterService{TImplementation}()" />.
        /// </summary>
        public void RegisterService<TImplementation>()
        {
            // Adds no checks of its own; all validation is left to the configuration.
            configuration.RegisterService<TImplementation>();
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterService(Type,object)" />.
        /// </summary>
        public void RegisterService(Type contractType, object instance)
        {
            ValidationHelper.IsNotNull(contractType, nameof(contractType));
            ValidationHelper.IsNotNull(instance, nameof(instance));
            // The contract must be an interface or the instance's exact runtime type. Registering
            // a derived instance under its base class fails, while registering it under an
            // interface passes on to the next check.
            Contract.Requires<ArgumentException>(contractType == instance.GetType() || contractType.IsInterface);
            // The instance must actually be of the contract type, so an interface it does not
            // implement is rejected.
            Contract.Requires<ArgumentException>(contractType.IsInstanceOfType(instance));

            // This reaches the configuration's overridden RegisterService, so
            // delegate-configurable options are merged into an aggregator there.
            configuration.RegisterService(contractType, instance);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterService(Type)" />.
        /// </summary>
        public void RegisterService(Type implementationType)
        {
            ValidationHelper.IsNotNull(implementationType, nameof(implementationType));

            configuration.RegisterService(implementationType);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterWebService" />.
        /// </summary>
        public void RegisterWebService(IWebServiceFactory factory, IWebServiceHostFactory hostFactory)
        {
            ValidationHelper.IsNotNull(factory, nameof(factory));
            ValidationHelper.IsNotNull(hostFactory, nameof(hostFactory));

            // Both factories are forwarded as given, after the null checks.
            configuration.RegisterWebService(factory, hostFactory);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedProperty(Type,Type)" />.
        /// </summary>
        public void RegisterAttachedProperty(Type entityType, Type attachedPropertyType)
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(attachedPropertyType, nameof(attachedPropertyType));

            // The class and subclass rules for both types are enforced by the configuration's
            // method.
            configuration.RegisterAttachedProperty(entityType, attachedPropertyType);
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

            // The entity-type rule and the tag-uniqueness check are applied by the configuration's
            // method.
            configuration.RegisterAttachedEntity(entityType, tag, configurationAction);
        }


        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedEntity{TEntity,TAttachedEntity}" />.
        /// </summary>
        public void RegisterAttachedEntity<TEntity, TAttachedEntity>(AttachedEntityTag tag, Action<AttachedEntityConfigurationContext<TAttachedEntity>>? configurationAction = null)
            where TEntity : EntityBase where TAttachedEntity : EntityBase
        {
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // Resolves to the extension method on EntityApplicationConfigurationBase, which
            // forwards typeof(TEntity) to the Type-based registration.
            configuration.RegisterAttachedEntity<TEntity, TAttachedEntity>(tag, configurationAction);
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

            // A duplicate tag for the entity type throws InvalidOperationException from the
            // configuration.
            configuration.RegisterAttachedScalarTimeSeries(entityType, tag, defaultQuantity, configurationAction);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterAttachedScalarTimeSeries{TEntity}" />.
        /// </summary>
        public void RegisterAttachedScalarTimeSeries<TEntity>(AttachedEntityTag tag,
                                                              Enum? defaultQuantity = null,
                                                              Action<AttachedEntityConfigurationContext<ScalarTimeSeries>>? configurationAction = null)
            where TEntity : EntityBase
        {
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // Goes through the extension method, which checks the tag again and forwards
            // typeof(TEntity).
            configuration.RegisterAttachedScalarTimeSeries<TEntity>(tag, defaultQuantity, configurationAction);
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterSingletonEntity{TEntity}" />.
        /// </summary>
        public void RegisterSingletonEntity<TEntity>() where TEntity : EntityBase
        {
            // The EntityBase constraint makes typeof(TEntity) pass the configuration's
            // assignability check.
            configuration.RegisterSingletonEntity<TEntity>();
        }

        /// <summary>
        ///   See <see cref="IEntityApplicationModuleInitializationContext{TModuleConfiguration,TApplicationConfiguration}.RegisterSingletonEntity(Type)" />.
        /// </summary>
        public void RegisterSingletonEntity(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            Contract.Requires<ArgumentException>(typeof(EntityBase).IsAssignableFrom(type));

            // The type is also added to ObjectsType, because the configuration registers singleton
            // entities as objects too.
            configuration.RegisterSingletonEntity(type);
        }
    }
}
