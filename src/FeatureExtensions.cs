using Microsoft.Extensions.Configuration;
using Microsoft.FeatureManagement;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extensions for the feature management library.
    /// </summary>
    public static class FeatureExtensions
    {
        /// <summary>
        /// Executes a provided method if the feature is enabled.
        /// </summary>
        /// <param name="featureManager">IFeatureManager instance.</param>
        /// <param name="feature">Feature to verify.</param>
        /// <param name="ifEnabled">Methods to execute.</param>
        [ExcludeFromCodeCoverage]
        public static async Task IfFeatureIsEnabledAsync(this IFeatureManager featureManager, string feature, Action ifEnabled, Action ifNotEnabled = null)
        {
            ValidationHelper.IsNotNull(featureManager, nameof(featureManager));
            ValidationHelper.IsNotNullOrWhiteSpace(feature, nameof(feature));
            bool value = await featureManager.IsEnabledAsync(feature);
            if (value)
            {
                // Throws when ifEnabled is null and the feature is on; ifNotEnabled may be null.
                ifEnabled();
            }
            else
            {
                ifNotEnabled?.Invoke();
            }
        }

        /// <summary>
        /// Executes a provided method if the feature is enabled.
        /// </summary>
        /// <param name="featureManager">IFeatureManager instance.</param>
        /// <param name="feature">Feature to verify.</param>
        /// <param name="ifEnabled">Methods to execute.</param>
        public static Task IfFeatureIsEnabledAsync(this IFeatureManager featureManager, Enum feature, Action ifEnabled, Action ifNotEnabled = null)
        {
            ValidationHelper.IsNotNull(featureManager, nameof(featureManager));
            // The enum member name is used as the feature name, so renaming a member changes which
            // setting it reads.
            return IfFeatureIsEnabledAsync(featureManager, feature.ToString(), ifEnabled, ifNotEnabled);
        }

        /// <summary>
        /// Executes a provided method if the feature is enabled.
        /// </summary>
        /// <param name="featureManager">IFeatureManager instance.</param>
        /// <param name="feature">Feature to verify.</param>
        /// <param name="ifEnabled">Methods to execute.</param>
        public static void IfFeatureIsEnabled(this IFeatureManager featureManager, Enum feature, Action ifEnabled, Action ifNotEnabled = null)
        {
            ValidationHelper.IsNotNull(featureManager, nameof(featureManager));
            // Blocks the calling thread until the feature check finishes.
            AsyncHelper.RunSynchronously(() => IfFeatureIsEnabledAsync(featureManager, feature.ToString(), ifEnabled, ifNotEnabled));
        }

        /// <summary>
        /// Executes a provided method if the feature is enabled.
        /// </summary>
        /// <param name="configuration">IFeatureManager instance.</param>
        /// <param name="feature">Feature to verify.</param>
        /// <param name="ifEnabled">Methods to execute.</param>
        public static void IfFeatureIsEnabled(this IConfiguration configuration, string feature, Action ifEnabled, Action ifNotEnabled = null)
        {
            // A missing or empty setting counts as disabled; the key takes the form
            // "Em2s:Features:" followed by the feature name.
            bool value = configuration.GetValue<bool?>(FeatureManagementConstants.FeaturesSectionKey + ':' + feature) ?? false;
            if (value)
            {
                ifEnabled();
            }
            else
            {
                ifNotEnabled?.Invoke();
            }
        }

        /// <summary>
        /// Method to read a feature from config.
        /// </summary>
        public static bool IsFeatureEnabled(this IConfiguration configuration, string feature)
        {
            var section = configuration.GetSection(FeatureManagementConstants.FeaturesSectionKey + ':' + feature);
            // GetSection never returns null, but an absent key or a section holding only children
            // has a null value.
            if (section == null || section.Value == null)
            {
                return false;
            }

            try
            {
                // Parsed with the invariant culture, so "True" and "false" work in any case; any
                // other text is caught below and read as disabled.
                return (bool)TypeDescriptor.GetConverter(typeof(bool)).ConvertFromInvariantString(section.Value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets whether the StatelessMode feature is enabled.
        /// </summary>
        /// <param name="featureManager">feature manager to check for StatelessMode.</param>
        public static Task<bool> IsStatelessFeatureEnabledAsync(this IFeatureManager featureManager)
        {
            return featureManager.IsEnabledAsync("StatelessMode");
        }

        /// <summary>
        /// Gets whether the StatelessMode feature is enabled.
        /// </summary>
        /// <param name="featureManager">feature manager to check for StatelessMode.</param>
        public static bool IsStatelessFeatureEnabled(this IFeatureManager featureManager)
        {
            return AsyncHelper.RunSynchronously(() => featureManager.IsEnabledAsync("StatelessMode"));
        }


        /// <summary>
        /// Gets whether the StatelessMode feature is enabled in the configuration.
        /// </summary>
        /// <param name="configuration">configuration to check for StatelessMode.</param>
        public static bool IsStateless(this IConfiguration configuration)
        {
            return configuration.IsFeatureEnabled("StatelessMode");
        }
    }
}
