using System.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Reads the sections of the application's configuration file.
    /// </summary>
    public static class ConfigurationSettingsHelper
    {
        /// <summary>
        /// Gets a section of the configuration file, or the section's defaults when the file has no such section.
        /// </summary>
        /// <typeparam name="T">The type of the section.</typeparam>
        /// <param name="sectionName">The name of the section.</param>
        /// <returns>The section.</returns>
        public static T GetSection<T>(string sectionName)
            where T : ConfigurationSection, new()
        {
            ValidationHelper.IsNotNullOrWhiteSpace(sectionName, nameof(sectionName));
            return ConfigurationManager.GetSection(sectionName) as T ?? new T();
        }
    }
}
