using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Représente la configuration d'une <see cref="IConfigurationApplication"/>.
    /// </summary>
    public sealed class ConfigurationApplicationConfiguration : EntityApplicationConfigurationBase, IModularApplicationConfiguration
    {
        /// <summary>
        /// Each list is paired with a read-only wrapper created once in the constructor, so callers
        /// see later registrations through the same collection object but cannot add to it
        /// themselves.
        /// </summary>
        private readonly List<Type> configurationVersionValidators;
        private readonly ReadOnlyCollection<Type> configurationVersionValidatorsCollection;

        private readonly List<ApplicationModuleInfo> modules;
        private readonly ReadOnlyCollection<ApplicationModuleInfo> modulesCollection;

        private Type configurationRepositoryType;
        /// <summary>
        /// Registration order is kept: types are appended in the order the register methods are
        /// called, and duplicates are not rejected.
        /// </summary>
        private List<Type> autoConfigurators;
        private ReadOnlyCollection<Type> autoConfiguratorsCollection;

        /// <summary>
        /// Starts as a source created for this class and can be replaced until the instance becomes
        /// read-only; null is refused.
        /// </summary>
        private TraceSource traceSource;

        /// <summary>
        /// Créé une instance de la classe <see cref="ConfigurationApplicationConfiguration"/>
        /// </summary>
        /// <remarks>
        /// Sauf dans des cas très spécifiques, il est préférable d'utiliser la méthode <see cref="CreateDefaultConfiguration()"/>
        /// pour obtenir une nouvelle instance de configuration permettant de démarrer l'application.
        /// </remarks>
        internal ConfigurationApplicationConfiguration()
        {
            // The wrapper must be built over this exact list; replacing the list later would leave
            // the public collection showing stale contents.
            configurationVersionValidators = new List<Type>();
            configurationVersionValidatorsCollection = new ReadOnlyCollection<Type>(configurationVersionValidators);

            autoConfigurators = new List<Type>();
            autoConfiguratorsCollection = new ReadOnlyCollection<Type>(autoConfigurators);

            modules = new List<ApplicationModuleInfo>();
            modulesCollection = new ReadOnlyCollection<ApplicationModuleInfo>(modules);

            traceSource = TraceSourceExtensions.Create<ConfigurationApplicationConfiguration>();
        }

        /// <summary>
        /// Obtient la liste des types <see cref="IConfigurationVersionValidator"/> a utilisé pour
        /// valider les versions de configuration.
        /// </summary>
        public ReadOnlyCollection<Type> ConfigurationVersionValidators
        {
            get
            {
                return configurationVersionValidatorsCollection;
            }
        }

        /// <summary>
        /// Obtient le type de l'implémentation de l'interface <see cref="IConfigurationRepository"/> utiliser par
        /// l'application.
        /// </summary>
        public Type ConfigurationRepositoryType
        {
            get
            {
                return configurationRepositoryType;
            }
        }

        /// <summary>
        /// Obtient la liste des types <see cref="IConfigurationVersionAutoConfigurator"/> 
        /// utilisé pour auto-configurer les versions de configuration.
        /// </summary>
        public ReadOnlyCollection<Type> AutoConfigurators
        {
            get
            {
                return autoConfiguratorsCollection;
            }
        }

        /// <summary>
        /// Obtient les modules avec leur configuration associée de l'application.
        /// </summary>
        public ReadOnlyCollection<ApplicationModuleInfo> Modules
        {
            get
            {
                return modulesCollection;
            }
        }

        /// <summary>
        /// Obtient ou défini la <see cref="TraceSource"/> utilisée pour l'application.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// La valeur est <see langword="null"/>.
        /// </exception>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public TraceSource TraceSource
        {
            get
            {
                return traceSource;
            }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                // Null is checked before the read-only state, so a null value raises
                // ArgumentNullException even on a read-only instance.
                CheckObjectState();

                traceSource = value;
            }
        }

        /// <summary>
        /// Returns the same collection as Modules, for use by code in this assembly.
        /// </summary>
        internal ReadOnlyCollection<ApplicationModuleInfo> ModulesInternal
        {
            get
            {
                return modulesCollection;
            }
        }

        /// <summary>
        /// Créer une configuration par défaut suffisante pour démarrer une application.
        /// </summary>
        /// <remarks>
        /// Cette méthode utilise la configuration site par défaut retournée par <see cref="SiteApplication.Default"/>.
        /// </remarks>
        /// <returns>
        /// La configuration de l'application créé.
        /// </returns>
        public static ConfigurationApplicationConfiguration CreateDefaultConfiguration()
        {
            return CreateDefaultConfiguration(SiteApplication.Default);
        }

        /// <summary>
        /// Créer une configuration par défaut suffisante pour démarrer une application.
        /// </summary>
        /// <returns>
        /// La configuration de l'application créé.
        /// </returns>
        public static ConfigurationApplicationConfiguration CreateDefaultConfiguration(SiteApplication site)
        {
            ValidationHelper.IsNotNull(site, "site");
            // Only a site that is not new can back a default configuration; otherwise
            // ArgumentException is thrown.
            ValidationHelper.IsFalse<ArgumentException>(site.IsNew, "IsNew");

            var defaultConfiguration = new ConfigurationApplicationConfiguration();
            // These registrations make up the minimum service set the default configuration
            // provides; callers can register more before the instance becomes read-only.
            defaultConfiguration.RegisterService<IConfigurationVersionManager, ConfigurationVersionManager>();
            defaultConfiguration.RegisterService<IEntityExtensionService, EntityExtensionServiceConfiguration>();
            defaultConfiguration.RegisterService<Entities.IEntityAdditionalInformationProvider, Entities.EntityAdditionalInformationProvider>();
            defaultConfiguration.RegisterService<IConfigurationRepositoriesFactory, ConfigurationRepositoriesFactory>();
            defaultConfiguration.RegisterService<IEnvironment, DefaultEnvironment>();
            defaultConfiguration.RegisterService<ITimeService, TimeService>();
            defaultConfiguration.RegisterService<IAutoConfigurationEntitySavingContextFactory, AutoConfigurationEntitySavingContextFactory>();
            defaultConfiguration.RegisterService<IConfigurationRepositoryEntitySavingContextFactory, ConfigurationRepositoryEntitySavingContextFactory>();
            defaultConfiguration.RegisterService<IConfigurationRepositoryEntityCreationContextFactory, ConfigurationRepositoryEntityCreationContextFactory>();

            // Sets the repository type and adds the singleton entity validator, so a default
            // configuration always starts with exactly one version validator.
            defaultConfiguration.RegisterConfigurationRepository<ConfigurationRepository>();
            defaultConfiguration.RegisterConfigurationVersionValidator<SingletonEntityConfigurationVersionValidator>();
            return defaultConfiguration;
        }

        /// <summary>
        /// Enregistre un module de l'application.
        /// </summary>
        /// <param name="name">
        /// Le nom du module.
        /// </param>
        /// <param name="type">
        /// Le type du module. Sera instancié par l'injection de dépendance lors de l'exécution de l'application.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Une valeur est <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Une valeur n'est pas spécifiée correctement.
        /// </exception>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterModule(string name, Type type)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(type, "type");
            // Only class types are accepted, so interfaces and value types are rejected before the
            // interface check below.
            ContractReboot.Requires<ArgumentException>(type.IsClass, null);

            if (!typeof(IConfigurationApplicationModule).IsAssignableFrom(type))
            {
                throw new ArgumentException(StringHelper.FormatCurrentUICulture(ConfigurationResources.ModuleHaveToImplementsIConfigurationApplicationModuleInterface, type.Name), "type");
            }

            // Argument checks run before the read-only check, so bad arguments report
            // ArgumentException even on a read-only instance.
            CheckObjectState();

            // Module names must be unique; the comparison is ordinal and case-sensitive, so
            // "Sales" and "sales" both register. A duplicate raises InvalidOperationException, not
            // ArgumentException.
            if (modules.Any(module => module.Name == name))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(ConfigurationResources.ModuleAlreadyRegistered, name));
            }

            modules.Add(new ApplicationModuleInfo(name, type));
        }


        /// <summary>
        /// Enregistre un module de l'application.
        /// </summary>
        /// <param name="name">
        /// Le nom du module.
        /// </param>
        /// <param name="instance">
        /// Une instance du module.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Une valeur est <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Une valeur n'est pas spécifiée correctement.
        /// </exception>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterModule(string name, object instance)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(instance, "instance");

            // The instance is stored as given, rather than as a type to build through dependency
            // injection; it must already implement the module interface.
            if (!(instance is IConfigurationApplicationModule))
            {
                throw new ArgumentException(StringHelper.FormatCurrentUICulture(ConfigurationResources.ModuleHaveToImplementsIConfigurationApplicationModuleInterface, instance.GetType().Name), "instance");
            }

            CheckObjectState();

            // Type-based and instance-based modules share one name space, so a name used by either
            // overload blocks the other.
            if (modules.Any(module => module.Name == name))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(ConfigurationResources.ModuleAlreadyRegistered, name));
            }

            modules.Add(new ApplicationModuleInfo(name, (IConfigurationApplicationModule)instance));
        }

        /// <summary>
        /// Enregistre le type de l'implémentation de l'interface <see cref="IConfigurationRepository"/> a utiliser
        /// pour l'application.
        /// </summary>
        /// <typeparam name="TConfigurationRepository">
        /// Le type d'une implémentation de l'interface <see cref="IConfigurationRepository"/>.
        /// </typeparam>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterConfigurationRepository<TConfigurationRepository>() where TConfigurationRepository : IConfigurationRepository
        {
            CheckObjectState();

            // Each call replaces the previous repository type; only the last registration is kept.
            configurationRepositoryType = typeof(TConfigurationRepository);
        }

        /// <summary>
        /// Enregistre un validateur de version de configuration.
        /// </summary>
        /// <typeparam name="TConfigurationVersionValidator">
        /// Le type du validateur à enregistrer.
        /// </typeparam>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterConfigurationVersionValidator<TConfigurationVersionValidator>() where TConfigurationVersionValidator : IConfigurationVersionValidator
        {
            // The type overload checks the read-only state again; the generic constraint already
            // guarantees the interface.
            CheckObjectState();

            RegisterConfigurationVersionValidator(typeof(TConfigurationVersionValidator));
        }

        /// <summary>
        /// Enregistre un validateur de version de configuration.
        /// </summary>
        /// <param name="configurationVersionValidatorType">
        /// Le type du validateur à enregistrer.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Une valeur est <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Une valeur n'est pas spécifiée correctement.
        /// </exception>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterConfigurationVersionValidator(Type configurationVersionValidatorType)
        {
            ValidationHelper.IsNotNull(configurationVersionValidatorType, "configurationVersionValidatorType");
            // Any type assignable to the validator interface passes, including interfaces and
            // abstract types.
            ContractReboot.Requires<ArgumentException>(typeof(IConfigurationVersionValidator).IsAssignableFrom(configurationVersionValidatorType), null);
            CheckObjectState();

            configurationVersionValidators.Add(configurationVersionValidatorType);
        }

        /// <summary>
        /// Enregistrer un auto-configurateur.
        /// </summary>
        /// <typeparam name="TConfigurationVersionAutoConfigurator">
        /// Le type de l'auto-configurateur à enregistrer.
        /// </typeparam>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterAutoConfigurator<TConfigurationVersionAutoConfigurator>() where TConfigurationVersionAutoConfigurator : IConfigurationVersionAutoConfigurator
        {
            CheckObjectState();

            autoConfigurators.Add(typeof(TConfigurationVersionAutoConfigurator));
        }

        /// <summary>
        /// Enregistrer un auto-configurateur.
        /// </summary>
        /// <param name="type">
        /// Le type de l'auto-configurateur à enregistrer.
        /// </param>
        /// <exception cref="ObjectReadOnlyException">
        /// L'instance de l'objet est en lecture seule.
        /// </exception>
        public void RegisterAutoConfigurator(Type type)
        {
            CheckObjectState();

            // Unlike the validator overload, this adds the type without a null or interface check,
            // so a null or unrelated type can enter the list from here.
            autoConfigurators.Add(type);
        }
    }
}
