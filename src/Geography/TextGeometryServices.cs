namespace FendaVia.Em2s.Geography
{
    using NetTopologySuite.IO;

    /// <summary>
    /// Reads and writes geometries as well-known text, through NetTopologySuite.
    /// </summary>
    public sealed class TextGeometryServices : ITextGeometryServices
    {
        /// <summary>
        /// Creates a writer of well-known text.
        /// </summary>
        /// <returns>The writer.</returns>
        public ITextGeometryWriter CreateWriter() => new TextGeometryWriter(new WKTWriter());

        /// <summary>
        /// Creates a reader of well-known text.
        /// </summary>
        /// <returns>The reader.</returns>
        public ITextGeometryReader CreateReader() => new TextGeometryReader(new WKTReader());
    }
}
