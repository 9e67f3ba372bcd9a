using System;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Représente le contexte fournit à un module de l'application de configuration lors de sont démarrage.
    /// </summary>
    internal sealed class ConfigurationApplicationModuleStartedContext : IConfigurationApplicationModuleStartedContext
    {
        private readonly IConfigurationApplication application;

        /// <summary>
        /// Créer une instance de la classe <see cref="ConfigurationApplicationModuleStartedContext"/>.
        /// </summary>
        /// <param name="application">
        /// L'application en cours d'exécution.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Une valeur est <see langword="null"/>.
        /// </exception>
        public ConfigurationApplicationModuleStartedContext(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <summary>
        /// Obtient l'application de configuration en cours d'exécution du module de l'application.
        /// </summary>
        public IConfigurationApplication Application
        {
            get
            {
                return application;
            }
        }

        /// <summary>
        /// Essayer d'obtenir le service spécifié.
        /// </summary>
        /// <param name="serviceType">
        /// Un objet spécifiant le type de service à obtenir.
        /// </param>
        /// <returns>
        /// Une référence à l'objet qui implémente le service spécifié ou <see langword="null"/>.
        /// </returns>
        public Object TryGetService(Type serviceType)
        {
            // Service lookup goes through the application, so a module sees the same services the
            // application resolves; a missing service gives null instead of an exception.
            return ((IServiceProvider)application).TryGetService(serviceType);
        }
    }
}
