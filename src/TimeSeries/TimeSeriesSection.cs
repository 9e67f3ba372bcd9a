using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a the FendaVia.Em2s.TimeSeries configuration section.
    /// </summary>
    public class TimeSeriesSection : ConfigurationSection
    {
        /// <summary>
        /// The name of the configuration section represented by this class.
        /// </summary>
        public const string SectionName = "fendaVia.em2s.timeSeries";

        /// <summary>
        /// The name of the CachedTimeSeriesRepository configuration element.
        /// </summary>
        public const string CachingTimeSeriesRepositoryElementName = "cachingTimeSeriesRepository";

        /// <summary>
        /// Kept private because it is only the XML attribute key; callers read the value through
        /// DefaultContainerName.
        /// </summary>
        private const string DefaultContainerNameAttributeName = "defaultContainerName";

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesSection"/> class.
        /// </summary>
        public TimeSeriesSection()
        {
        }

        /// <summary>
        /// Gets or sets the cachingTimeSeriesRepository configuration element child of the current instance.
        /// </summary>
        /// <returns>Returns an instance of the CachingTimeSeriesRepositoryElement type.</returns>
        [ConfigurationProperty(CachingTimeSeriesRepositoryElementName)]
        public CachingTimeSeriesRepositoryElement CachingTimeSeriesRepository
        {
            // The getter returns whatever the configuration system holds for this element name, so
            // renaming the constant changes the XML element the section reads.
            [SuppressMessage(category: "Microsoft.Design", checkId: "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "this property reflects the XSD schema and the DOM model")]
            get { return (CachingTimeSeriesRepositoryElement)base[CachingTimeSeriesRepositoryElementName]; }

            // Writing through the indexer marks the section as modified, so the new element is
            // only persisted when the configuration is saved.
            set { base[CachingTimeSeriesRepositoryElementName] = value; }
        }

        /// <summary>
        /// Gets the DefaultContainerName attribute of the current instance.
        /// </summary>
        [ConfigurationProperty(DefaultContainerNameAttributeName, DefaultValue = "Default")]
        public String DefaultContainerName
        {
            // Falls back to "Default" when the attribute is absent from the configuration file.
            get { return (String)base[DefaultContainerNameAttributeName]; }
        }

        /// <summary>
        /// Returns an instance of this class representing the FendaVia.Em2s.TimeSeries configuration section.
        /// </summary>
        /// <returns>Returns an instance of the FendaVia.Em2s.TimeSeries.TimeSeriesSection class.</returns>
        public static TimeSeriesSection GetSection()
        {
            // Each call goes through the shared helper with SectionName, so the section must be
            // registered under "fendaVia.em2s.timeSeries" for this to find it.
            return FendaVia.Em2s.ConfigurationSettingsHelper.GetSection<TimeSeriesSection>(SectionName);
        }
    }
}
