namespace FendaVia.Em2s.Geography
{
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;

    /// <summary>
    /// Provides writing service to <see cref="Geometry"/>.
    /// </summary>
    public class TextGeometryWriter : ITextGeometryWriter
    {
        private readonly WKTWriter wKtWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextGeometryWriter"/> class.
        /// </summary>
        /// <param name="wKtWriter">See <see cref="WKTWriter"/>.</param>
        public TextGeometryWriter(WKTWriter wKtWriter)
        {
            // The writer is stored as given, so its settings decide the text output, such as
            // precision and dimensions.
            this.wKtWriter = wKtWriter;
        }

        /// <summary>
        /// Creates textual representation from geometry.
        /// </summary>
        /// <param name="geometry"><see cref="Geometry"/>.</param>
        /// <returns>Text representing the geometry.</returns>
        public string Write(Geometry geometry) => this.wKtWriter.Write(geometry);
    }
}
