namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents various constants for the feature management.
    /// </summary>
    public static class FeatureManagementConstants
    {
        /// <summary>
        /// The default section key for EM2S feature flags.
        /// </summary>
        public static string FeaturesSectionKey
        {
            get
            {
                // Feature flags are read from the Features child of the Em2s section, e.g.
                // Em2s:Features:StatelessMode.
                return "Em2s:Features";
            }
        }
    }
}
