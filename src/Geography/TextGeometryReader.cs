namespace FendaVia.Em2s.Geography
{
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;

    /// <summary>
    /// Provides services to read textual geometry <see cref="NetTopologySuite.Geometries.Geometry"/> from its text representation.
    /// </summary>
    public class TextGeometryReader : ITextGeometryReader
    {
        private readonly WKTReader wKtReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextGeometryReader"/> class.
        /// </summary>
        /// <param name="wKtReader">See <see cref="WKTReader"/>.</param>
        public TextGeometryReader(WKTReader wKtReader)
        {
            // The reader is stored as given, so its settings decide how the text is parsed.
            this.wKtReader = wKtReader;
        }

        /// <summary>
        /// Creates geometry from textual representation.
        /// </summary>
        /// <param name="source">Text representing geometry in <see cref="string"/> type.</param>
        /// <returns>New geometry.</returns>
        public Geometry Read(string source) => this.wKtReader.Read(source);
    }
}
