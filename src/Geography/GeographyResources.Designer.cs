namespace FendaVia.Em2s.Geography
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class GeographyResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal GeographyResources()
        {
        }

        /// <summary>
        /// Gets the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("FendaVia.Em2s.Geography.GeographyResources", typeof(GeographyResources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Gets or sets the current thread's culture for all resource lookups using this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Gets the message used when no text geometry services are registered.
        /// </summary>
        internal static string NoTextGeometryServicesRegistered
        {
            get
            {
                return ResourceManager.GetString("NoTextGeometryServicesRegistered", resourceCulture);
            }
        }
    }
}
