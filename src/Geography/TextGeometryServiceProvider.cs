namespace FendaVia.Em2s.Geography
{
    using System;

    /// <summary>
    /// Provides reader and writer services for text representation of geometry.
    /// </summary>
    public static class TextGeometryServiceProvider
    {
        private static ITextGeometryServices instance;

        /// <summary>
        /// Provides or sets the <see cref="ITextGeometryServices"/> instance.
        /// </summary>
        public static ITextGeometryServices Instance
        {
            get
            {
                // Reading the instance before one has been set throws rather than returning null,
                // so startup must set it first.
                if (instance == null)
                {
                    throw new InvalidOperationException(GeographyResources.NoTextGeometryServicesRegistered);
                }

                return instance;
            }

            set
            {
                // Null is rejected, so once an instance is set it can be replaced but never
                // cleared.
                ValidationHelper.IsNotNull(value, nameof(value));
                instance = value;
            }
        }
    }
}
