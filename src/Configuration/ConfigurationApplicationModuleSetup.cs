using System;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Exposes the version validator and auto-configurator registrations to modules by forwarding
    /// them to the shared application configuration.
    /// </summary>
    public sealed class ConfigurationApplicationModuleSetup : EntityApplicationModuleConfigurationBase
    {
        private readonly ConfigurationApplicationConfiguration configuration;

        public ConfigurationApplicationModuleSetup(ConfigurationApplicationConfiguration configuration) : base(configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");

            this.configuration = configuration;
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
            configuration.RegisterConfigurationVersionValidator<TConfigurationVersionValidator>();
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
            // Checks are repeated here so a bad type fails with the module setup as the call site
            // before the configuration is touched.
            ContractReboot.Requires<ArgumentException>(typeof(IConfigurationVersionValidator).IsAssignableFrom(configurationVersionValidatorType), null);

            configuration.RegisterConfigurationVersionValidator(configurationVersionValidatorType);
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
            configuration.RegisterAutoConfigurator<TConfigurationVersionAutoConfigurator>();
        }

        /// <summary>
        /// Enregistrer un auto-configurateur.
        /// </summary>
        /// <param name="autoConfiguratorType">
        /// Le type de l'auto-configurateur à enregistrer.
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
        public void RegisterAutoConfigurator(Type autoConfiguratorType)
        {
            ValidationHelper.IsNotNull(autoConfiguratorType, "autoConfiguratorType");
            // This interface check is the only one on the way to the unchecked Type overload of
            // the configuration.
            ContractReboot.Requires<ArgumentException>(typeof(IConfigurationVersionAutoConfigurator).IsAssignableFrom(autoConfiguratorType), null);

            configuration.RegisterAutoConfigurator(autoConfiguratorType);
        }
    }
}
