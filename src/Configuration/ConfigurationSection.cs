/*
 * Exposes the configuration section as one lazily loaded, process-wide instance through Current,
 * and its "client" child element through Client.
 */
using System.Configuration;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Binds the "fendaVia.em2s.configuration" section of the app configuration file; its only
    /// child element is "client".
    /// </summary>
    public class ConfigurationSection : System.Configuration.ConfigurationSection
    {
        public const string SectionName = "fendaVia.em2s.configuration";

        public const string ConfigurationClientElementName = "client";

        public ConfigurationSection()
            : base()
        {

        }

        /// <summary>
        /// Guards the first load of current so that concurrent first readers make a single
        /// GetSection call.
        /// </summary>
        static readonly object currentLock = new object();

        static ConfigurationSection current = null;

        public static ConfigurationSection Current
        {
            get
            {
                // The outer test skips the lock once the section is loaded. The inner test stops a
                // thread that waited on the lock from loading it again. If GetSection returns
                // null, current stays null and the next read tries again.
                if (current == null)
                {
                    lock (currentLock)
                    {
                        if (current == null)
                        {
                            current = ConfigurationSettingsHelper.GetSection<ConfigurationSection>(SectionName);
                        }
                    }
                }

                return current;
            }
        }

        [ConfigurationProperty(ConfigurationClientElementName)]
        public ConfigurationClientElement Client
        {
            get { return (ConfigurationClientElement)base[ConfigurationClientElementName]; }
        }
    }
}
