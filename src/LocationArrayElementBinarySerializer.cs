namespace FendaVia.Em2s;

using System.IO;
using FendaVia.Em2s.Collections;

/// <summary>
/// Writes a location as two doubles, latitude then longitude, 16 bytes per element; Deserialize has
/// to read them in the same order.
/// </summary>
internal sealed class LocationArrayElementBinarySerializer : IArrayElementBinarySerializer<Location>
{
    private static readonly LocationArrayElementBinarySerializer instance = new LocationArrayElementBinarySerializer();
    
    private LocationArrayElementBinarySerializer()
    {
    }

    public static LocationArrayElementBinarySerializer Instance => instance;

    /// <summary>
    /// Gets the zero value for this element type.
    /// </summary>
    public Location Zero => null;

    /// <summary>
    /// Serializes a specified element into a <see cref="BinaryWriter"/>.
    /// </summary>
    /// <param name="writer">The <see cref="BinaryWriter"/> receiving serialized element.</param>
    /// <param name="element">The element.</param>
    public void Serialize(BinaryWriter writer, Location element)
    {
        ValidationHelper.IsNotNull(writer, nameof(writer));
        
        // Altitude of a Location3D is not written and reads back as a plain Location.
        writer.Write(element.Latitude);
        writer.Write(element.Longitude);
    }

    public Location Deserialize(BinaryReader reader)
    {
        ValidationHelper.IsNotNull(reader, nameof(reader));

        return new Location
        {
            Latitude = reader.ReadDouble(),
            Longitude = reader.ReadDouble()
        };
    }
}
