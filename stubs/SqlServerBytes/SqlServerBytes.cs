// Stand-in for NetTopologySuite.IO.SqlServerBytes (that package is not served here). The main
// project only writes these bytes and reads them back through the PostgreSQL stand-in of
// Microsoft.Data.SqlClient, so the format is NetTopologySuite's extended WKB (with the SRID and,
// where the geometry has them, Z and M values) rather than SQL Server's own serialization.
// Only the members the main project calls are here.
using NetTopologySuite.Geometries;

namespace NetTopologySuite.IO;

/// <summary>Reads a geometry written by <see cref="SqlServerBytesWriter"/>.</summary>
public class SqlServerBytesReader
{
    public Geometry Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        return new WKBReader().Read(stream);
    }
}

/// <summary>Writes a geometry as bytes that <see cref="SqlServerBytesReader"/> reads back.</summary>
public class SqlServerBytesWriter
{
    public byte[] Write(Geometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        bool emitZ = false, emitM = false;
        foreach (var c in geometry.Coordinates)
        {
            emitZ |= !double.IsNaN(c.Z);
            emitM |= !double.IsNaN(c.M);
        }
        return new WKBWriter(ByteOrder.LittleEndian, handleSRID: true, emitZ, emitM).Write(geometry);
    }
}
