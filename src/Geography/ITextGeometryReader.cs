/*
 * Parses a text string into a NetTopologySuite geometry.
 */
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Geography
{
    public interface ITextGeometryReader
    {
        Geometry Read(string source);
    }
}
