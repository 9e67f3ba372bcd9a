namespace FendaVia.Em2s
{
    /// <summary>
    /// The settings of the data contracts of entities.
    /// </summary>
    public static class EntitiesSerializationSettings
    {
        /// <summary>
        /// The XML namespace of the data contracts of entities.
        /// </summary>
        public const string DefaultNamespace = Em2sConstants.Em2sXmlNamespace;
    }
}
