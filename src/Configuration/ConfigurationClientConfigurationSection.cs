using System.Configuration;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Représente un élément <see cref="ConfigurationClientElement.DeploymentRepository"/>.
    /// </summary>
    public sealed class ConfigurationClientDeploymentRepositoryElement : ConfigurationElement
    {
        /// <summary>
        /// Obtient le nom de l'attribut permettant de spécifier le répertoire de base.
        /// </summary>
        public const string BaseDirectoryAttributeName = "baseDirectory";
        /// <summary>
        /// Obtient le nom de l'attribut permettant de spécifier l'application à passer en paramètre au serveur.
        /// </summary>
        public const string ApplicationNameAttributeName = "applicationName";

        /// <summary>
        /// Créer une instance de la classe <see cref="ConfigurationClientDeploymentRepositoryElement"/>.
        /// </summary>
        public ConfigurationClientDeploymentRepositoryElement()
        { }
        
        /// <summary>
        /// Obtient le répertoire de base.
        /// </summary>
        [ConfigurationProperty(BaseDirectoryAttributeName, IsRequired = true)]
        public string BaseDirectory
        {
            get
            {
                // The attribute is required, so loading a deploymentRepository element without
                // baseDirectory fails when the configuration is read.
                return (string)this[BaseDirectoryAttributeName];
            }
            set
            {
                this[BaseDirectoryAttributeName] = value;
            }
        }

        /// <summary>
        /// Obtient l'application à passer en argument au serveur de configuration.
        /// </summary>
        [ConfigurationProperty(ApplicationNameAttributeName, IsRequired = false, DefaultValue = "Configuration Client")]
        public string ApplicationName
        {
            get
            {
                return (string)this[ApplicationNameAttributeName];
            }
            set
            {
                this[ApplicationNameAttributeName] = value;
            }
        }
    }

    /// <summary>
    /// Représente la section Configuration Client.
    /// </summary>
    public sealed class ConfigurationClientElement : ConfigurationElement
    {
        /// <summary>
        /// Obtient le nom de la section contenant les informations du répertoire de déploiement.
        /// </summary>
        public const string DeploymentRepositoryElementName = "deploymentRepository";

        /// <summary>
        /// Créer une instance de la classe <see cref="ConfigurationClientElement"/>.
        /// </summary>
        public ConfigurationClientElement()
        { }

        /// <summary>
        /// Obtient un objet contenant les informations pour le client de déploiement.
        /// </summary>
        [ConfigurationProperty(DeploymentRepositoryElementName)]
        public ConfigurationClientDeploymentRepositoryElement DeploymentRepository
        {
            get
            {
                return (ConfigurationClientDeploymentRepositoryElement)this[DeploymentRepositoryElementName];
            }
        }
    }
}
