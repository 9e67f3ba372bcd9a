/*
 * Writes a NetTopologySuite geometry out as a text string.
 */
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Geography
{
    public interface ITextGeometryWriter
    {
        string Write(Geometry geometry);
    }
}
